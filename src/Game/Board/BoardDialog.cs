/*
 * Fits a board speech bubble to its text and moves it to the given point, keeping its own height.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board {
    public class BoardDialog : MonoBehaviour {


        public TextMeshPro DialogText;
        public SpriteRenderer SpriteRenderer;
        
        public void UpdateContent(Vector3 pointsTo, string displayedText) {
            DialogText.SetText(displayedText);
            // Forces a mesh rebuild so the renderer bounds read next match the new text.
            DialogText.ForceMeshUpdate();
            
            // Size of text depends on targeted message - override it
            var actualSize = DialogText.GetComponent<Renderer>().bounds.size;
            var downCorner = new Vector3(pointsTo.x, transform.position.y, pointsTo.z);
            // The background sprite gets 120 units of padding on each axis beyond the text's x and
            // z extent.
            SpriteRenderer.size = new Vector2(actualSize.x + 120, actualSize.z + 120);
            transform.position = downCorner;
        }
    }
}
