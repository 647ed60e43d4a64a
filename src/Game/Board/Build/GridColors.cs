/*
 * Inspector-set palette; GridCell reads DefaultColor, WallColor and TrackColor from it through its
 * GameGrid.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board.Build
{
    public class GridColors : MonoBehaviour
    {
        public Color DefaultColor;
        public Color WallColor;
        public Color TrackColor;
        public Color HighlighColor;
        public Color PossibleBuildColor;
        public Color SelectedColor;
    }
}
