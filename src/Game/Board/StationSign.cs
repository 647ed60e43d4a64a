/*
 * Shows a station's name on a child TextMeshPro and dims it when the sign is disabled, using the
 * game's shared colors.
 */
using TMPro;
using UnityEngine;

namespace Game.Board
{
    public class StationSign : MonoBehaviour
    {
        private TextMeshPro textMesh;

        private Colors colors;

        private bool signEnabled;

        /// <summary>
        /// Setting it recolors the text at once, so Awake must have run first to fetch textMesh and
        /// colors.
        /// </summary>
        public bool SignEnabled
        {
            get => signEnabled;
            set
            {
                if (value)
                {
                    textMesh.color = colors.DefaultColor;
                }
                else
                {
                    textMesh.color = colors.NonActiveColor;
                }

                signEnabled = value;
            }
        }

        public void Awake()
        {
            textMesh = GetComponentInChildren<TextMeshPro>();
            colors = GameController.Current.Colors;
        }

        public void SetName(string name)
        {
            if (textMesh != null) textMesh.text = name;
        }

        /// <summary>
        /// Destroys only the text component; the sign object itself stays.
        /// </summary>
        public void Clear()
        {
            Destroy(textMesh);
        }
    }
}
