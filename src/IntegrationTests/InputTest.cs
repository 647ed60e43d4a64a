/*
 * Tests that drive the game through the engine's input, as a player would. Click moves the pointer
 * to a world point's screen position, then presses and releases a mouse button over three frames.
 * Scroll sets the scroll-wheel axis for one frame. Each test sets up the scene first, then checks
 * the effect on the build grid, the routing event or the camera zoom.
 */
using System.Collections;
using System.Linq;
using Game.Board;
using Game.Hud.Menu;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    /// <summary>
    /// Clicks go through the engine's input, camera and raycast, as a player's do.
    /// </summary>
    public class InputTest : BaseIntegrationTest
    {
        /// <summary>
        /// Build mode shows the grid, and three clicks on cells give cell (3,14) a board track.
        /// Leaving build mode hides the grid, and the new track then appears in a possible
        /// interlocking path.
        /// </summary>
        [UnityTest]
        public IEnumerator BuildModeTakesGridClicks()
        {
            SetupScene();
            yield return null;
            GameController.LevelController.LoadLevel("debug");
            var gameButtons = Object.FindObjectOfType<GameButtons>();
            var grid = GameController.GameGrid;

            gameButtons.BuildClicked();
            Assert.IsTrue(grid.gameObject.activeInHierarchy);
            yield return Click(grid.GetGridCell(4, 12).transform.position, 0);
            yield return Click(grid.GetGridCell(3, 13).transform.position, 0);
            yield return Click(grid.GetGridCell(3, 16).transform.position, 0);
            var newTrack = grid.GetGridCell(3, 14).GetBoardTrack();
            Assert.IsNotNull(newTrack);

            gameButtons.BuildClicked();
            Assert.IsFalse(grid.gameObject.activeInHierarchy);
            Assert.IsTrue(GameController.Interlocking.PossiblePaths.Any(path => path.Route.Contains(newTrack.Track)));
        }

        /// <summary>
        /// A left click on the semaphore at (3,4) comes first. A right click at the board's origin,
        /// scaled to world space, must then raise the routingDisabled event.
        /// </summary>
        [UnityTest]
        public IEnumerator RightClickOnBlankSpaceExitsRouting()
        {
            SetupScene();
            yield return null;
            var routingDisabled = false;
            EventManager.StartListening("routingDisabled", args => routingDisabled = true);

            yield return Click(GetBoardSemaphore(3, 4).GetComponentInChildren<Collider>().bounds.center, 0);
            yield return Click(GameBoard.ScalePoint(new Vector2(0, 0)), 1);
            Assert.IsTrue(routingDisabled);
        }

        /// <summary>
        /// Loading a level sets the zoom that shows the whole board; a scroll after it steps from
        /// that zoom, not from the one an earlier scroll left.
        /// </summary>
        [UnityTest]
        public IEnumerator ScrollStepsFromZoomOfLoadedLevel()
        {
            SetupScene();
            yield return null;
            GameController.LevelController.LoadLevel("debug");
            // The zoom right after loading, compared again after the reload.
            float levelZoom = Camera.main.orthographicSize;
            yield return Scroll(0.1f);
            float zoomedIn = Camera.main.orthographicSize;
            Assert.Less(zoomedIn, levelZoom);

            GameController.LevelController.LoadLevel("debug");
            Assert.AreEqual(levelZoom, Camera.main.orthographicSize);
            yield return Scroll(0.1f);
            // Equal to zoomedIn only if the second scroll started from the reloaded level's zoom.
            // Starting from zoomedIn would give a smaller size.
            Assert.AreEqual(zoomedIn, Camera.main.orthographicSize);
        }

        private static IEnumerator Scroll(float delta)
        {
            // The axis value is read during the single frame that follows.
            Input.SetAxis("Mouse ScrollWheel", delta);
            yield return null;
        }

        private static IEnumerator Click(Vector3 worldPoint, int button)
        {
            // The pointer is placed a frame before the press, and the button stays down for
            // exactly one frame.
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(worldPoint));
            yield return null;
            Input.PressMouseButton(button);
            yield return null;
            Input.ReleaseMouseButton(button);
            yield return null;
        }
    }
}
