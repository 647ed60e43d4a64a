/*
 * Declares what a board element offers so it can be shown in various highlight states, report its
 * position and bounds, and take a name. VisualState lists the seven display states, from Normal to
 * Hidden.
 */
using UnityEngine;

namespace Game.Board
{
    public interface Highlightable
    {
        void Hide();
        void PossibleToBuy();
        void PossibleToRoute();
        void HighlightForRoute();
        void HighlightForBuild();
        void Deselect();
        void Select();
        void Refresh();
        bool IsHighlighted();
        Vector3 GetPosition();
        void Clear();
        void SetName(string nodeName);
        Bounds GetBounds();
    }
    
    public enum VisualState
    {
        Normal, Selected, PossibleRouteDestination, PossibleToBuy, HighlightedForRouteDestination, HighlightedForBuy, Hidden
    }
}
