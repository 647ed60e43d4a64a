using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Seperate colors gameobject for editor time. We tried to save colors in scriptable object, but it seemed a lot
/// harder to have to setup and in practice it didn't save more time. 
/// </summary>
namespace Game.Board {
    /// <summary>
    /// Colours set in the editor on a scene object, kept separate from the build grid's colours.
    /// </summary>
    public class Colors : MonoBehaviour {
        public Color DefaultColor;
        public Color PossibleColor;
        public Color HighlightedColor;
        public Color OccupiedColor;
        public Color AllocatedColor;
        public Color ShuntingColor;
        public Color SemaphoreSelectedColor;
        public Color NonActiveColor;
        public Color PossibleBuildColor;
        public Color LocomotiveColor;
        public Color PassangerCarColor;
        public Color CargoCarColor;
        public Sprite SelectedMenuButton;
        public Sprite NormalMenuButton;
    }
}
