/*
 * Moves the board camera so that it frames either the whole board or a given set of nodes, by
 * merging the bounds of what it finds.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game
{
	public class CameraController : MonoBehaviour
	{
		public BoardCamera BoardCamera;
		public GameBoard GameBoard;

		public void ResetCamera()
		{
			var bounds = new Bounds();
			var first = true;
			foreach (var r in GameBoard.GetComponentsInChildren<Renderer>())
			{
				if (first)
				{
					// The first bounds seeds the union. Merging into a default Bounds would also
					// pull in the world origin.
					bounds = r.bounds;
					first = false;
					continue;
				}

				bounds.Encapsulate(r.bounds);
			}

			if (Camera.main != null)
			{
				BoardCamera.ZoomToDisplayWhole(3532);
				BoardCamera.ZoomToBound(bounds);
			}
		}

		public void FocusCameraToObjects(List<Node> objs)
		{

			var bounds = new Bounds();
			var first = true;

			foreach (var obj in objs)
			{
				if (obj.GetBoardNode() == null) continue;

				if (first)
				{
					bounds = obj.GetBoardNode().GetBounds();
					first = false;
					continue;
				}

				bounds.Encapsulate(obj.GetBoardNode().GetBounds());
			}

			// The camera zooms only when at least one node had a board node. Otherwise it stays
			// where it is.
			if (!first)
			{
				BoardCamera.ZoomToBound(bounds);
			}
		}
	}
}
