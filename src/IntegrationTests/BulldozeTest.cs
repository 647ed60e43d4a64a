/*
 * Play-mode tests of the bulldoze tool: each test loads the board with SetupScene, switches the
 * level to build mode, picks a build type through GameGrid.SetTypeToBuild and drives the grid with
 * left and right clicks at (row, column) cells. The tests expect a bulldoze to run from a first
 * left click to a second one, clearing the cells between and leaving the clicked end cells as
 * track. They also expect a single left click, or a right click with the semaphore tool, to remove
 * a semaphore the test placed. The shared nodesCount field carries the expected size of
 * GameBoard.Nodes through each test; it is reset from InitialNodesCount and adjusted after every
 * change before it is asserted. Cell contents are checked at once, while track ends are checked
 * only after a WaitForEndOfFrame yield.
 */
using System.Collections;
using Game.Board.Build;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Game.Railroad;

namespace IntegrationTests
{
    /// <summary>
    /// Gets SetupScene, the click helpers, the cell, track-end and destination checks,
    /// GetBoardSemaphore and the nodesCount field from BaseBuildTest.
    /// </summary>
    public class BulldozeTest : BaseBuildTest
    {
        public BulldozeTest() { }

        [UnityTest]
        public IEnumerator BulldozeSemaphoreWithRightClick()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            // NUnit runs all tests of a fixture on one instance by default, so nodesCount must be
            // reset here or the running total of an earlier test would carry into this one.
            nodesCount = InitialNodesCount;

            PlaceAndTestSemaphoreEast(3, 11);

            // With the semaphore tool selected, a right click on the semaphore cell is expected to
            // remove the semaphore instead of placing one.
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            RightClick(3, 11);

            // Taking the semaphore off a through track is expected to drop two nodes, and the cell
            // must fall back to plain horizontal track.
            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 11, GridCell.ContentType.TrackHorizontal);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            PlaceAndTestSemaphoreEast(3, 11);

            // With the bulldoze tool, one left click on the placed semaphore removes it; unlike a
            // track cut, no second click is needed.
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(3, 11);

            // Same two-node drop as the right-click route, so both ways of removing a semaphore
            // must leave the board in the same state.
            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 11, GridCell.ContentType.TrackHorizontal);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeLockedSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // (3, 4) holds a semaphore that comes with the scene; the test expects the bulldoze
            // click to leave it as SemaphoreEast with the node count unchanged.
            LeftClick(3, 4);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 4, GridCell.ContentType.SemaphoreEast);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeStraightTrack()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The two left clicks mark the ends of the cut: (3, 11) and (3, 15) stay as track,
            // while (3, 12) to (3, 14) are cleared.
            LeftClick(3, 11);
            LeftClick(3, 15);

            // Splitting one track into two pieces is expected to add exactly one node, so the
            // count becomes InitialNodesCount + 1.
            nodesCount++;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 11, GridCell.ContentType.TrackHorizontal);
            TestCellContent(3, 12, GridCell.ContentType.Null);
            TestCellContent(3, 13, GridCell.ContentType.Null);
            TestCellContent(3, 14, GridCell.ContentType.Null);
            TestCellContent(3, 15, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            // Each remaining piece ends toward the gap: the western piece faces East at (3, 11)
            // and the eastern piece faces West at (3, 15).
            TestEndOfTrack(3, 11, RailroadDirection.East);
            TestEndOfTrack(3, 15, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeStraightTrackOpposite()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The same kind of cut, clicked from east to west across a single cell; only (3, 10)
            // is cleared, and the result must match the west-to-east order, one extra node
            // included.
            LeftClick(3, 11);
            LeftClick(3, 9);

            nodesCount++;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 11, GridCell.ContentType.TrackHorizontal);
            TestCellContent(3, 10, GridCell.ContentType.Null);
            TestCellContent(3, 9, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            // Here (3, 9) is the western piece, so its end faces East even though it was the
            // second click.
            TestEndOfTrack(3, 9, RailroadDirection.East);
            TestEndOfTrack(3, 11, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeSemaphoreAtTheEastEnd()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Draws a branch from the main line at (3, 5) over (4, 6) to a dead end at (4, 7); the
            // right click ends the drawing, and the three new nodes are counted only after it.
            LeftClick(3, 5);
            LeftClick(4, 6);
            LeftClick(4, 7);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            LeftClick(4, 7);

            // A semaphore on the free end of the branch adds a single node.
            nodesCount++;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(4, 7);

            // Removing it takes away only that one node, against the two-node drop for the
            // through-track semaphore in BulldozeSemaphore.
            nodesCount--;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(4, 7, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            // The branch end survives the removal and still faces East.
            TestEndOfTrack(4, 7, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeSemaphoreAtTheWestEnd()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Mirror of the east-end case: the branch runs west from (3, 7) to a dead end at (4,
            // 5), so the remaining end there faces West.
            LeftClick(3, 7);
            LeftClick(4, 6);
            LeftClick(4, 5);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            LeftClick(4, 5);

            nodesCount++;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(4, 5);

            nodesCount--;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 5, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(4, 5, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackFromTheEnd()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // The branch leaves the main line at (3, 7) and runs east along row 4 to a dead end at
            // (4, 10).
            LeftClick(3, 7);
            LeftClick(4, 8);
            LeftClick(4, 10);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            //Bulldoze from the end of the track
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The cut runs from inside the branch at (4, 8) to its dead end at (4, 10), so no
            // piece is split off and the count stays the same.
            LeftClick(4, 8);
            LeftClick(4, 10);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 8, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 9, GridCell.ContentType.Null);
            TestCellContent(4, 10, GridCell.ContentType.Null);

            yield return new WaitForEndOfFrame();

            // Passing null expects no track end at (4, 10), because that cell is now empty.
            TestEndOfTrack(4, 10, null);
            TestEndOfTrack(4, 8, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackFromTheEndReversed()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            LeftClick(3, 7);
            LeftClick(4, 8);
            LeftClick(4, 10);

            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            //Bulldoze from the end of the track
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Clicking the dead end first must give the same board as BulldozeTrackFromTheEnd, so
            // the cut must not depend on click order.
            LeftClick(4, 10);
            LeftClick(4, 8);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 8, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 9, GridCell.ContentType.Null);
            TestCellContent(4, 10, GridCell.ContentType.Null);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(4, 10, null);
            TestEndOfTrack(4, 8, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackFromTheEndOpposite()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // A westward branch from (3, 10) to a dead end at (4, 7); cutting from that dead end
            // back to (4, 9) must leave (4, 9) ending toward West.
            LeftClick(3, 10);
            LeftClick(4, 9);
            LeftClick(4, 7);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            //Bulldoze from the end of the track
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(4, 7);
            LeftClick(4, 9);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 9, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 8, GridCell.ContentType.Null);
            TestCellContent(4, 7, GridCell.ContentType.Null);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(4, 9, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // (3, 5) lies right beside the scene semaphore at (3, 4), so there is no cell between
            // them to clear; the count stays, and (3, 5) must become a track end facing West.
            LeftClick(3, 5);
            LeftClick(3, 4);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 4, GridCell.ContentType.SemaphoreEast);
            TestCellContent(3, 5, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 5, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToSemaphoreOpposite()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Mirror on the east side: the scene semaphore at (3, 21) faces West, and the cut must
            // leave (3, 20) ending toward East.
            LeftClick(3, 20);
            LeftClick(3, 21);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 21, GridCell.ContentType.SemaphoreWest);
            TestCellContent(3, 20, GridCell.ContentType.TrackHorizontal);


            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 20, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeDestinationUnconnectedTracks()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The cut between the neighbouring cells (3, 15) and (3, 14) is still expected to
            // split the track and add one node.
            LeftClick(3, 15);
            LeftClick(3, 14);

            nodesCount++;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            // Still in bulldoze mode, this click starts a new cut at (3, 14); (3, 15) lies across
            // the new gap and must not be offered as its end.
            LeftClick(3, 14);
            TestDestinationNotPresent(3, 15);

            // The right click comes before the check is repeated from the other side, starting at
            // (3, 15).
            RightClick(0, 0);
            LeftClick(3, 15);

            TestDestinationNotPresent(3, 14);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToUserSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            PlaceAndTestSemaphoreEast(3, 13);

            yield return new WaitForEndOfFrame();

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(3, 11);
            // The cut ends on the semaphore placed by the test: (3, 12) is cleared, but the
            // semaphore stays and the count is unchanged, unlike the single bulldoze click on a
            // placed semaphore in BulldozeSemaphore.
            LeftClick(3, 13);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 13, GridCell.ContentType.SemaphoreEast);
            TestCellContent(3, 12, GridCell.ContentType.Null);
            TestCellContent(3, 11, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 11, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeNotStraightTrack()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            //Building a track from the west end
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Draws a bent line from the main track at (3, 6) diagonally to row 4, along row 4, up
            // to row 5, along row 5 to (5, 18) and back down to the main line at (3, 20), for five
            // new nodes.
            LeftClick(3, 6);
            LeftClick(4, 7);
            LeftClick(4, 9);
            LeftClick(5, 10);
            LeftClick(5, 18);
            LeftClick(3, 20);

            nodesCount += 5;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            //Bulldoze from the west end
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The cut starts at (4, 7) and ends at (5, 17), following the bends between them, so
            // cells on both row 4 and row 5 must be cleared.
            LeftClick(4, 7);
            LeftClick(5, 17);

            // The bent line is split into two pieces, adding one node just as a straight cut does.
            nodesCount++;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);


            TestCellContent(4, 8, GridCell.ContentType.Null);
            TestCellContent(5, 10, GridCell.ContentType.Null);
            TestCellContent(5, 16, GridCell.ContentType.Null);
            TestCellContent(5, 17, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(5, 17, RailroadDirection.West);
            TestEndOfTrack(4, 7, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToSwitch()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // (3, 28) is where the scene's branch meets the main line, and (2, 27) lies on that
            // branch; cutting between them is expected to remove the junction, drop two nodes and
            // leave both cells as plain horizontal track.
            LeftClick(2, 27);
            LeftClick(3, 28);

            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 28, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 27, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(2, 27, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToSwitchToSouth()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            // The branch from (3, 7) to the south row 2 creates a switch at (3, 7). Cutting the
            // main line east of it must turn (3, 7) into a plain diagonal (TrackDiagonalWest), so
            // the junction disappears, which removes two nodes.
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            LeftClick(3, 7);
            LeftClick(2, 8);
            LeftClick(2, 10);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The cut starts east of the switch at (3, 9) and ends on the switch cell itself,
            // clearing (3, 8).
            LeftClick(3, 9);
            LeftClick(3, 7);

            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 9, GridCell.ContentType.TrackHorizontal);
            TestCellContent(3, 8, GridCell.ContentType.Null);
            TestCellContent(3, 7, GridCell.ContentType.TrackDiagonalWest);
            TestCellContent(2, 8, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 9, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackToSwitchToNorth()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            // Same layout as BulldozeTrackToSwitchToSouth but with the branch on row 4, so the
            // switch cell must become TrackDiagonalEast instead of TrackDiagonalWest.
            LeftClick(3, 7);
            LeftClick(4, 8);
            LeftClick(4, 10);
            RightClick(0, 0);

            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(3, 9);
            LeftClick(3, 7);

            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 9, GridCell.ContentType.TrackHorizontal);
            TestCellContent(3, 8, GridCell.ContentType.Null);
            TestCellContent(3, 7, GridCell.ContentType.TrackDiagonalEast);
            TestCellContent(4, 8, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();


            TestEndOfTrack(3, 9, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackFromLockedSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Starting the cut on the scene semaphore at (3, 4) keeps the semaphore but clears (3,
            // 5), so its East neighbour must become null.
            LeftClick(3, 4);
            LeftClick(3, 6);

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 4, GridCell.ContentType.SemaphoreEast);
            Assert.IsNull(GetBoardSemaphore(3, 4).Semaphore.East);
            TestCellContent(3, 5, GridCell.ContentType.Null);
            TestCellContent(3, 6, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 6, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeTrackFromLockedSemaphoreOpposite()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Mirror case: the cut starts on the scene semaphore at (3, 31), which faces West, and
            // ends at the adjacent cell (3, 30), which stays as track; only the semaphore's West
            // link must be cleared.
            LeftClick(3, 31);
            LeftClick(3, 30);
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 31, GridCell.ContentType.SemaphoreWest);
            Assert.IsNull(GetBoardSemaphore(3, 31).Semaphore.West);
            TestCellContent(3, 30, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 30, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeFromSwitchAlongMainLine()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Cutting west from the switch at (3, 28) along the main line clears (3, 27) and turns
            // the switch cell back into plain track, three nodes in all, while the semaphore at
            // (3, 26) stays.
            LeftClick(3, 28);
            LeftClick(3, 26);

            nodesCount -= 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 28, GridCell.ContentType.TrackHorizontal);
            TestCellContent(3, 27, GridCell.ContentType.Null);
            TestCellContent(3, 26, GridCell.ContentType.SemaphoreEast);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeFromSwitchAlongBranch()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The same cut taken along the branch instead ends at the semaphore at (2, 26); the
            // expected drop is also three nodes.
            LeftClick(3, 28);
            LeftClick(2, 26);

            nodesCount -= 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 28, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 27, GridCell.ContentType.Null);
            TestCellContent(2, 26, GridCell.ContentType.SemaphoreEast);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeFromSwitchToSwitch()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // A new branch from (3, 10) up to row 2 and along it to (2, 20) joins existing track
            // at both ends, adding five nodes.
            LeftClick(3, 10);
            LeftClick(2, 11);
            LeftClick(2, 20);

            nodesCount += 5;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Cutting this branch from end to end must remove every node it added, which brings
            // the count back to InitialNodesCount.
            LeftClick(3, 10);
            LeftClick(2, 20);

            nodesCount -= 5;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 10, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 20, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 11, GridCell.ContentType.Null);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeToInvalidSwitch()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // The cut runs east from the scene semaphore at (3, 4) to (3, 19); everything after
            // the semaphore up to and including (3, 19) must be cleared, while (3, 20) and (2, 20)
            // stay as separate track ends facing West.
            LeftClick(3, 4);
            LeftClick(3, 19);

            // The node count is checked only after a frame has passed in this test.
            yield return new WaitForEndOfFrame();

            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 4, GridCell.ContentType.SemaphoreEast);
            TestCellContent(3, 5, GridCell.ContentType.Null);

            TestCellContent(3, 18, GridCell.ContentType.Null);
            TestCellContent(3, 19, GridCell.ContentType.Null);

            TestCellContent(3, 20, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 20, GridCell.ContentType.TrackHorizontal);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 20, RailroadDirection.West);
            TestEndOfTrack(2, 20, RailroadDirection.West);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeToInvalidSwitchOpposite()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Cutting west from the scene semaphore at (3, 31) to (3, 28) is expected to clear the
            // switch cell itself. The two lines that met there, (3, 27) and the diagonal (2, 27),
            // must remain as separate ends facing East.
            LeftClick(3, 31);
            LeftClick(3, 28);

            yield return new WaitForEndOfFrame();

            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 28, GridCell.ContentType.Null);

            TestCellContent(3, 27, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 27, GridCell.ContentType.TrackDiagonalEast);

            yield return new WaitForEndOfFrame();

            TestEndOfTrack(3, 27, RailroadDirection.East);
            TestEndOfTrack(2, 27, RailroadDirection.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator BulldozeToInvalidSwitchWithNearSemaphore()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            PlaceAndTestSemaphoreWest(3, 20);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            LeftClick(3, 4);
            LeftClick(3, 19);

            // With the test's own semaphore at (3, 20) next to the cut, the same bulldoze as in
            // BulldozeToInvalidSwitch is expected to drop three nodes instead of two.
            nodesCount -= 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 4, GridCell.ContentType.SemaphoreEast);
            TestCellContent(3, 5, GridCell.ContentType.Null);

            TestCellContent(3, 18, GridCell.ContentType.Null);
            TestCellContent(3, 19, GridCell.ContentType.Null);

            TestCellContent(3, 20, GridCell.ContentType.SemaphoreWest);

            // The removed switch no longer stands west of the semaphore.
            Assert.IsNull(GetBoardSemaphore(3, 20).Semaphore.West);

            yield return null;
        }

        /// <summary>
        /// Once the tracks beyond the autoblock's signals are cut, a right click removes each
        /// signal and leaves the autoblock with no neighbour.
        /// </summary>
        [UnityTest]
        public IEnumerator BulldozeSemaphoresBesideAutoBlock()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // Two cuts, each starting on one of the autoblock's signal cells and running outward:
            // one from (3, 34) to (3, 35) and one from (3, 31) to (3, 30).
            LeftClick(3, 34);
            LeftClick(3, 35);
            LeftClick(3, 31);
            LeftClick(3, 30);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            RightClick(3, 31);
            RightClick(3, 34);

            // The test expects the four cut clicks and the two right clicks together to lower the
            // count by two.
            nodesCount -= 2;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            // The direct cast throws if the named node is not an AutoBlock, so a wrong node fails
            // the test instead of passing the null checks below.
            var autoBlock = (AutoBlock)Game.GameController.NodeRepository.GetNodeByName("Node:AutoBlock:31:3");
            Assert.IsNull(autoBlock.West);
            Assert.IsNull(autoBlock.East);

            yield return null;
        }

        /// <summary>
        /// Taking the track tool ends a bulldoze in progress, so its highlighted cells are no
        /// destinations of a new track.
        /// </summary>
        [UnityTest]
        public IEnumerator TrackToolEndsBulldoze()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
            // This bulldoze click starts a cut that is never finished before the tool changes.
            LeftClick(3, 10);

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Drawing from (4, 21) to (3, 12) and right-clicking must not be affected by the
            // bulldoze started at (3, 10): the count stays unchanged and (3, 12) is still plain
            // track.
            LeftClick(4, 21);
            LeftClick(3, 12);
            RightClick();

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 12, GridCell.ContentType.TrackHorizontal);

            yield return null;
        }
    }
}
