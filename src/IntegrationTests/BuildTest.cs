/*
 * Integration tests that load a level, enter build mode and lay track, switches and signals
 * through simulated left and right clicks on grid cells. Each test then checks the result in
 * several ways: the game board's node count, the content type of chosen cells, the object links
 * between board pieces, or, after leaving build mode, how many destinations a selected signal
 * offers. Each test is a Unity coroutine that calls SetupScene first and resets the inherited
 * running expectation nodesCount to InitialNodesCount. It raises that expectation by the nodes
 * each click group should add and compares it with GameBoard.Nodes.Count. The tests yield
 * WaitForEndOfFrame between click groups, so each group is sent in a later frame than the one
 * before.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Board.Build;
using Game.Railroad;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Track = Game.Railroad.Track;

namespace IntegrationTests
{
    /// <summary>
    /// Holds only [UnityTest] coroutines. The click, cell-check, signal and destination helpers and
    /// the nodesCount field they use are inherited from BaseBuildTest, since nothing here defines
    /// them.
    /// </summary>
    public class BuildTest : BaseBuildTest
    {
        
        /// <summary>
        /// Does no work; the scene is rebuilt by SetupScene at the start of every test, so no state
        /// is set up here.
        /// </summary>
        public BuildTest()
        {
        }

        [UnityTest]
        public IEnumerator TestSwitch1Switch5()
        {
            SetupScene();
            
            // The board must hold exactly InitialNodesCount nodes before building, so each later
            // expectation is measured from a known base.
            nodesCount = InitialNodesCount;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            GameController.LevelController.SwitchToBuildMode();
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            // Lets the frame in which build mode and the Track tool were chosen finish before the
            // first click is sent.
            yield return new WaitForEndOfFrame();
            
            // Three clicks lay one route from (3, 5) up to row 2 and along it to (2, 20). The
            // checks below expect a Switch1 at the start, horizontal track on row 2 between the
            // ends, and a Switch5 at the far end.
            LeftClick(3, 5); // Switch 1 East - West
            LeftClick(2, 6);
            LeftClick(2, 20);
            // The whole route counts as five new nodes, so the expectation becomes
            // InitialNodesCount + 5.
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 5, GridCell.ContentType.Switch1);
            TestCellContent(2, 6, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 7, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 19, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 20, GridCell.ContentType.Switch5);
            
            yield return new WaitForEndOfFrame();

            // A second crossover with no cell between its ends, (3, 12) to (2, 13); both ends
            // become switches and five more nodes are expected, giving InitialNodesCount + 10.
            LeftClick(3, 12); // Switch 1 1st Alternative
            LeftClick(2, 13);
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 12, GridCell.ContentType.Switch1);
            TestCellContent(2, 13, GridCell.ContentType.Switch5);
            
            yield return new WaitForEndOfFrame();
            
            // East-facing signals go one cell west of the switches at (3, 12) and (2, 20). The
            // west-facing ones below go one cell east of the switches at (3, 5) and (3, 12).
            PlaceAndTestSemaphoreEast(3, 11);
            PlaceAndTestSemaphoreEast(2, 19);
            
            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreWest(3, 6);
            PlaceAndTestSemaphoreWest(3, 13);
            
            // Destinations are checked only after leaving build mode.
            GameController.LevelController.SwitchFromBuildMode();

            yield return new WaitForEndOfFrame();
            
            // None of these three cells was built on in this test, so they come from the loaded
            // level. The expected counts are 2, 3 and 1, and they reflect the crossovers built
            // above.
            SelectSemaphoreAndTestDestinations(3, 4, 2);
            SelectSemaphoreAndTestDestinations(2, 21, 3);
            SelectSemaphoreAndTestDestinations(3, 21, 1);
            
            // Waits one more frame and ends the coroutine.
            yield return null;
        }
        
        [UnityTest]
        public IEnumerator TestSwitch2Switch3Switch4Switch6()
        {
            SetupScene();
            
            nodesCount = InitialNodesCount;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            GameController.LevelController.SwitchToBuildMode();
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            yield return new WaitForEndOfFrame();
            
            // The route climbs two rows to row 1, runs along it and comes back down to (3, 18);
            // only its end cells are checked, as Switch1 and Switch6.
            LeftClick(3, 5); // Switch 1 1st Alternative
            LeftClick(1, 7);
            LeftClick(1, 16);
            LeftClick(3, 18); // Switch 6 
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 5, GridCell.ContentType.Switch1);
            TestCellContent(3, 18, GridCell.ContentType.Switch6);

            yield return new WaitForEndOfFrame();

            // (2, 6) and (2, 17) lie on the two diagonals of the route above. A row-2 track
            // between them is expected to turn the first into Switch2 and the second into Switch4,
            // with five more nodes.
            LeftClick(2, 6); // Switch 2
            LeftClick(2, 17); // Switch 4
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(2, 6, GridCell.ContentType.Switch2);
            TestCellContent(2, 17, GridCell.ContentType.Switch4);

            yield return new WaitForEndOfFrame();

            // A mirror of the first route below row 3, dipping to row 5, with five more nodes.
            // After this group the expectation stands at InitialNodesCount + 15.
            LeftClick(3, 17);
            LeftClick(5, 15);
            LeftClick(5, 8);
            LeftClick(3, 6); // Switch 3
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(3, 6, GridCell.ContentType.Switch3);
            // (3, 17), plain track beside the Switch 6 at (3, 18), becomes Switch 5 when the track
            // above starts there.
            TestCellContent(3, 17, GridCell.ContentType.Switch5);

            yield return new WaitForEndOfFrame();

            // (4, 16) and (4, 7) lie on the lower route's diagonals, so joining them mirrors the
            // row-2 pair. This time the east cell is Switch2 and the west one Switch4; the
            // expectation reaches InitialNodesCount + 20.
            LeftClick(4, 16); // Switch 2
            LeftClick(4, 7); // Switch 4
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 7, GridCell.ContentType.Switch4);
            TestCellContent(4, 16, GridCell.ContentType.Switch2);

            yield return new WaitForEndOfFrame();

            // From here no node counts are checked. Two parallel diagonals are laid, (3, 30) to
            // (5, 28) and (3, 29) to (5, 27), each group closed by RightClick(0, 0).
            LeftClick(3, 30);
            LeftClick(5, 28);
            RightClick(0, 0);

            yield return new WaitForEndOfFrame();

            LeftClick(3, 29);
            LeftClick(5, 27);
            RightClick(0, 0);

            yield return new WaitForEndOfFrame();

            // (4, 29) and (4, 28) sit on those two parallel diagonals. Joining them makes both
            // cells Switch2, unlike the earlier pair on opposite diagonals, which gave Switch2 and
            // Switch4.
            LeftClick(4, 29); // Switch 2
            LeftClick(4, 28); // Switch 2
            RightClick(0, 0);
            TestCellContent(4, 29, GridCell.ContentType.Switch2);
            TestCellContent(4, 28, GridCell.ContentType.Switch2);

            yield return null;
        }

        [UnityTest]
        public IEnumerator TestSwitch8Switch9()
        {
            SetupScene();
            
            nodesCount = InitialNodesCount;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            GameController.LevelController.SwitchToBuildMode();
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            yield return new WaitForEndOfFrame();
            
            // The route drops one row, from (3, 9) to row 4 and back up at (3, 14); five nodes,
            // giving InitialNodesCount + 5.
            LeftClick(3, 9);
            LeftClick(4, 10);
            LeftClick(4, 13); // Switch 8
            LeftClick(3, 14);
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            // A second route climbs from row 5 and ends on (4, 13), a cell of the first route.
            // That cell is expected to become Switch8; the expectation reaches InitialNodesCount +
            // 10.
            LeftClick(3, 17);
            LeftClick(5, 15);
            LeftClick(5, 14);
            LeftClick(4, 13); // Switch 8
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 13, GridCell.ContentType.Switch8);
            
            yield return new WaitForEndOfFrame();
            
            // The same join from the west side, ending on (4, 10), is expected to give a Switch9.
            // The expectation becomes InitialNodesCount + 15.
            LeftClick(3, 6);
            LeftClick(5, 8);
            LeftClick(5, 9);
            LeftClick(4, 10); // Switch 9
            nodesCount += 5;
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            TestCellContent(4, 10, GridCell.ContentType.Switch9);
            
            yield return new WaitForEndOfFrame();

            // Signals are placed on row 4 between the two switches and on row 3 next to the lower
            // routes' ends, each in its own frame.
            PlaceAndTestSemaphoreEast(4, 12);

            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreWest(4, 11);

            yield return new WaitForEndOfFrame();

            PlaceAndTestSemaphoreWest(3, 7);

            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreEast(3, 16);
            
            GameController.LevelController.SwitchFromBuildMode();

            yield return new WaitForEndOfFrame();
            
            // The west-facing signal at (4, 11) should offer 2 destinations and the east-facing
            // one at (4, 12) should offer 3.
            SelectSemaphoreAndTestDestinations(4, 11, 2);
            SelectSemaphoreAndTestDestinations(4, 12, 3);
            
            yield return null;
        }

        [UnityTest]
        public IEnumerator TestJoiningUnfinishedTracks()
        {
            SetupScene();
            
            // Unlike the tests above, no node count is asserted before building; the reset on the
            // next line is the only base.
            GameController.LevelController.SwitchToBuildMode();

            nodesCount = InitialNodesCount;
            
            yield return new WaitForEndOfFrame();
            
            // Build an unfinished track
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            // The right click on the last cell leaves the track open. The checks expect a Switch3
            // at (3, 5) but plain diagonal track, not a switch, at (4, 6), and three nodes are
            // added: InitialNodesCount + 3.
            LeftClick(3, 5);
            LeftClick(4, 6);
            RightClick(4, 6);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 5, GridCell.ContentType.Switch3);
            TestCellContent(4, 6, GridCell.ContentType.TrackDiagonalEast);
            
            yield return new WaitForEndOfFrame();

            // Now create an unfinished track and join it to a finished one. 
            // Check that all the tracks are correct.
            LeftClick(3, 9);
            // The new track reaches the open end at (4, 6) from the east and adds only two nodes,
            // giving InitialNodesCount + 5. Three plus two is the same five a finished route costs
            // when laid in one go. (4, 6) turns from diagonal into horizontal track.
            LeftClick(4, 8);
            LeftClick(4, 6);
            nodesCount += 2;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 9, GridCell.ContentType.Switch5);
            TestCellContent(4, 8, GridCell.ContentType.TrackDiagonalWest);
            TestCellContent(4, 7, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 6, GridCell.ContentType.TrackHorizontal);
            
            yield return new WaitForEndOfFrame();

            // Now create a longer unfinished track and join it to a finished one.
            LeftClick(3, 10);
            // A second open track, from (3, 10) up to (2, 11), adds three nodes: InitialNodesCount
            // + 8.
            LeftClick(2, 11);
            RightClick(2, 11);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            yield return new WaitForEndOfFrame();

            // This join runs through (2, 12) before reaching the open end at (2, 11). It again
            // adds two nodes, giving InitialNodesCount + 10.
            LeftClick(3, 13);
            LeftClick(2, 12);
            LeftClick(2, 11);
            nodesCount += 2;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 13, GridCell.ContentType.Switch6);
            TestCellContent(2, 12, GridCell.ContentType.TrackDiagonalEast);
            TestCellContent(2, 11, GridCell.ContentType.TrackHorizontal);
            
            yield return new WaitForEndOfFrame();
            
            // One more test with 2 joining tracks.
            LeftClick(3, 14);
            // Two open tracks are laid toward each other, ending at (2, 15) and (2, 16). Each adds
            // three nodes, so the expectation becomes InitialNodesCount + 16.
            LeftClick(2, 15);
            RightClick(2, 15);
            LeftClick(3, 17);
            LeftClick(2, 16);
            RightClick(2, 16);
            nodesCount += 6;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            yield return new WaitForEndOfFrame();

            // Linking the two adjacent open ends removes one node net, giving InitialNodesCount +
            // 15. Two open tracks of three nodes each become one finished route of five.
            LeftClick(2, 16);
            LeftClick(2, 15);
            nodesCount--;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 14, GridCell.ContentType.Switch1);
            TestCellContent(2, 15, GridCell.ContentType.TrackHorizontal);
            TestCellContent(2, 16, GridCell.ContentType.TrackDiagonalEast);
            TestCellContent(3, 17, GridCell.ContentType.Switch6);
            
            yield return new WaitForEndOfFrame();
            
            // Another open track below row 3, ending at (4, 12), adds three nodes:
            // InitialNodesCount + 18.
            LeftClick(3, 11); // Switch 3
            LeftClick(4, 12);
            RightClick(4, 12);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            // Its partner ends at (4, 14), leaving (4, 13) empty between them; three more nodes
            // give InitialNodesCount + 21.
            LeftClick(3, 15);
            LeftClick(4, 14);
            RightClick(4, 14);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            // Filling the gap cell (4, 13) joins both ends and removes one node net, giving
            // InitialNodesCount + 20. The checks then expect horizontal track on (4, 12) and (4,
            // 13) and a diagonal on (4, 14).
            LeftClick(4, 12);
            LeftClick(4, 13);
            LeftClick(4, 14);
            nodesCount--;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 11, GridCell.ContentType.Switch3);
            TestCellContent(4, 12, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 13, GridCell.ContentType.TrackHorizontal);
            TestCellContent(4, 14, GridCell.ContentType.TrackDiagonalWest);
            TestCellContent(3, 15, GridCell.ContentType.Switch5);
            
            yield return null;
        }

        [UnityTest]
        public IEnumerator TestUnfinishedTracksSameDirection()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            yield return new WaitForEndOfFrame();
            
            // An open track from (3, 7) down to (4, 8). TestEndOfTrack expects its loose end at
            // (4, 8) to face East.
            LeftClick(3, 7); // Switch 3
            LeftClick(4, 8);
            RightClick(0, 0);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestEndOfTrack(4, 8, RailroadDirection.East);
            
            yield return new WaitForEndOfFrame();
            
            // A second open track with the same slope ends at (4, 10), so both loose ends lie on
            // row 4 and it adds three more nodes: InitialNodesCount + 6.
            LeftClick(3, 9);
            LeftClick(4, 10);
            RightClick(0, 0);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            // Starting a track at one loose end, the test expects the other loose end at (4, 10)
            // not to be offered as a destination. The right click closes the attempt without a
            // node-count check.
            LeftClick(4, 8);
            TestDestinationNotPresent(4, 10);
            RightClick(0, 0);

            yield return new WaitForEndOfFrame();

            // The second track is extended to (4, 12). A new track from (4, 8) then runs along row
            // 5, and (4, 12) is again expected not to be a destination.
            LeftClick(4, 10);
            LeftClick(4, 12);
            RightClick(0, 0);
            LeftClick(4, 8);
            LeftClick(5, 9);
            LeftClick(5, 11);
            TestDestinationNotPresent(4, 12);
            RightClick(0, 0);
            
            yield return new WaitForEndOfFrame();

            // A signal placed on the row-5 track at (5, 11) is expected to face East.
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            LeftClick(5, 11);
            TestCellContent(5, 11, GridCell.ContentType.SemaphoreEast);

            yield return null;
        }
        
        [UnityTest]
        public IEnumerator TestJoiningTrackFromWest()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            #region First building

            yield return new WaitForEndOfFrame();
            
            // Two open stubs are laid on row 2, one from each side, ending at (2, 8) and (2, 18).
            // Each adds three nodes, so the expectation becomes InitialNodesCount + 6.
            LeftClick(3, 5); // Switch 1 East - West
            LeftClick(2, 6);
            LeftClick(2, 8);
            RightClick(0, 0);
            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            LeftClick(2, 20); // Switch 5 East - West
            LeftClick(2, 18);
            RightClick(0, 0);
            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            // A signal goes on each stub before they are joined.
            PlaceAndTestSemaphoreWest(2, 7);

            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreEast(2, 19);
            #endregion
            #region Second building
            
            // Signals have been placed since Track was last chosen, so the type is chosen again
            // before the joining clicks.
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // The join starts at the west stub's end and finishes at the east stub's end; node
            // counts are no longer checked.
            LeftClick(2, 8);
            LeftClick(2, 18);
            #endregion
            GameController.LevelController.SwitchFromBuildMode();

            yield return new WaitForEndOfFrame();
            
            // The same counts, 3 and 2, are expected in TestJoiningTrackFromEast, where the join
            // is clicked in the opposite order.
            SelectSemaphoreAndTestDestinations(3, 4, 3);
            SelectSemaphoreAndTestDestinations(2, 21, 2);
        }

        [UnityTest]
        public IEnumerator TestJoiningTrackFromEast()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            #region First building

            yield return new WaitForEndOfFrame();
            
            LeftClick(3, 5); // Switch 1 East - West
            LeftClick(2, 6);
            LeftClick(2, 8);
            RightClick(0, 0);
            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            LeftClick(2, 20); // Switch 5 East - West
            LeftClick(2, 18);
            RightClick(0, 0);
            nodesCount += 3;

            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreWest(2, 7);

            yield return new WaitForEndOfFrame();
            
            PlaceAndTestSemaphoreEast(2, 19);
            #endregion
            #region Second building
            
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Same layout as TestJoiningTrackFromWest, but the join starts at the east stub's end.
            LeftClick(2, 18);
            LeftClick(2, 8);
            #endregion
            GameController.LevelController.SwitchFromBuildMode();

            yield return new WaitForEndOfFrame();
            
            SelectSemaphoreAndTestDestinations(3, 4, 3);
            SelectSemaphoreAndTestDestinations(2, 21, 2);
        }
        
        /// <summary>
        /// Clicking the signal tool on the level's locked signals at (3, 21), (3, 26) and (3, 31)
        /// leaves them as they are: West, East, West.
        /// </summary>
        [UnityTest]
        public IEnumerator TestLockedSemaphores()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();

            // The counter is reset, but this test asserts no node count.
            nodesCount = InitialNodesCount;
            
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);

            // All three clicks are sent before any cell is checked.
            LeftClick(3, 21);
            LeftClick(3, 26);
            LeftClick(3, 31);
            TestCellContent(3, 31, GridCell.ContentType.SemaphoreWest);
            TestCellContent(3, 21, GridCell.ContentType.SemaphoreWest);
            TestCellContent(3, 26, GridCell.ContentType.SemaphoreEast);
            
            yield return null;
        }

        [UnityTest]
        public IEnumerator TestTrackFromLockedSemaphore()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            
            // No build type is chosen in this test, so the clicks use whatever type is active
            // after SetupScene and SwitchToBuildMode.
            nodesCount = InitialNodesCount;
            // Starting on the level's signal at (4, 21) and ending at (4, 20) adds a single node.
            // The signal cell is expected to stay SemaphoreWest.
            LeftClick(4, 21);
            LeftClick(4, 20);
            RightClick(0, 0);
            nodesCount++;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(4, 21, GridCell.ContentType.SemaphoreWest);
            TestCellContent(4, 20, GridCell.ContentType.TrackHorizontal);

            yield return null;
        }

        /// <summary>
        /// A track laid east from the signal at (4, 26) joins it on the signal's east side, and one
        /// laid west from the signal at (4, 21) on its west side; the platforms stay linked.
        /// </summary>
        [UnityTest]
        public IEnumerator TestTracksFromSemaphoreSides()
        {
            SetupScene();

            GameController.LevelController.SwitchToBuildMode();
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);

            // Both signals and the object west of the east signal are read before building, so the
            // links can be compared by reference afterwards.
            var eastSemaphore = GetBoardSemaphore(4, 26).Semaphore;
            var westSemaphore = GetBoardSemaphore(4, 21).Semaphore;
            var platform = eastSemaphore.West;
            LeftClick(4, 26);
            LeftClick(4, 29);
            RightClick();
            LeftClick(4, 21);
            LeftClick(4, 18);
            RightClick();

            // Tracks are read from cells inside the new runs, (4, 28) and (4, 19). Assert.AreSame
            // checks reference identity in both directions of each link, and that both signals
            // still point at the same platform.
            var eastTrack = GetBoardTrackFromGrid(4, 28).Track;
            Assert.AreSame(eastTrack, eastSemaphore.East);
            Assert.AreSame(eastSemaphore, eastTrack.West);
            Assert.AreSame(platform, eastSemaphore.West);

            var westTrack = GetBoardTrackFromGrid(4, 19).Track;
            Assert.AreSame(westTrack, westSemaphore.West);
            Assert.AreSame(westSemaphore, westTrack.East);
            Assert.AreSame(platform, westSemaphore.East);

            yield return null;
        }

        [UnityTest]
        public IEnumerator TestShuntingSemaphore()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.ShuntingSemaphore);
            
            // Create a shunting semaphore; it faces East first, a second click turns it West.
            LeftClick(3, 10);
            // A first click creates the shunting signal facing East; the second click on the same
            // cell turns it West.
            TestCellContent(3, 10, GridCell.ContentType.ShuntingSemaphoreEast);
            LeftClick(3, 10);
            TestCellContent(3, 10, GridCell.ContentType.ShuntingSemaphoreWest);
            
            // Switch to normal semaphore, and make it shunting again
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            LeftClick(3, 10);
            // The plain Semaphore tool on a west-facing shunting signal keeps the West facing.
            TestCellContent(3, 10, GridCell.ContentType.SemaphoreWest);
            
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.ShuntingSemaphore);
            LeftClick(3, 10);
            // Choosing the shunting tool again turns the plain west signal back into a shunting
            // one, still facing West.
            TestCellContent(3, 10, GridCell.ContentType.ShuntingSemaphoreWest);

            // Now build an east shunting semaphore and turn it back.
            LeftClick(3, 11);
            TestCellContent(3, 11, GridCell.ContentType.ShuntingSemaphoreEast);
            
            // Again switch to normal semaphore, and make it shunting again
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            LeftClick(3, 11);
            // Same round trip for an east-facing signal: the facing stays East through both tool
            // changes.
            TestCellContent(3, 11, GridCell.ContentType.SemaphoreEast);
            
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.ShuntingSemaphore);
            LeftClick(3, 11);
            TestCellContent(3, 11, GridCell.ContentType.ShuntingSemaphoreEast);

            yield return null;
        }
        
        [UnityTest]
        public IEnumerator UnfinishedTrackToSwitch1()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            
            // An open track climbs from (3, 11) to row 2 and ends at (2, 8), adding three nodes:
            // InitialNodesCount + 3.
            LeftClick(3, 11); // Switch 6
            LeftClick(2, 10);
            LeftClick(2, 8);
            RightClick(0, 0);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            yield return new WaitForEndOfFrame();
            
            // Continuing from the open end down to row 3 adds two nodes, giving InitialNodesCount
            // + 5, and makes (3, 7) a Switch1.
            LeftClick(2, 8);
            LeftClick(3, 7);
            nodesCount += 2;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 7, GridCell.ContentType.Switch1);

            yield return null;
        }

        [UnityTest]
        public IEnumerator UnfinishedTrackToSwitch3()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            
            // The mirror of UnfinishedTrackToSwitch1 below row 3. Its end at (3, 7) is expected to
            // become a Switch3.
            LeftClick(3, 11); // Switch 5
            LeftClick(4, 10);
            LeftClick(4, 8);
            RightClick(0, 0);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            yield return new WaitForEndOfFrame();
            
            LeftClick(4, 8);
            LeftClick(3, 7);
            nodesCount += 2;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);

            TestCellContent(3, 7, GridCell.ContentType.Switch3);

            yield return null;
        }

        [UnityTest]
        public IEnumerator ConflictingTracks()
        {
            SetupScene();
            
            GameController.LevelController.SwitchToBuildMode();
            nodesCount = InitialNodesCount;

            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // The start, the bend and the end of this track are clicked in separate frames.
            LeftClick(3, 20); // Switch 6
            
            yield return new WaitForEndOfFrame();
            
            LeftClick(2, 19);
            
            yield return new WaitForEndOfFrame();
            
            // The track ends at (2, 15) and is closed by the right click, adding three nodes.
            LeftClick(2, 15);
            RightClick(0, 0);
            nodesCount += 3;
            
            Assert.AreEqual(nodesCount, GameController.GameBoard.Nodes.Count);
            
            PlaceAndTestSemaphoreWest(2, 16);
            
            GameController.LevelController.SwitchFromBuildMode();

            yield return new WaitForEndOfFrame();
            
            // The level's signal at (3, 21) should offer 2 destinations once the new track and its
            // signal are in place.
            SelectSemaphoreAndTestDestinations(3, 21, 2);
            
            // After a route to the track at (2, 17) is set, the signal at (2, 21) is expected to
            // offer no destinations.
            RouteToTrackAt(2, 17);
            
            yield return new WaitForEndOfFrame();
            
            SelectSemaphoreAndTestDestinations(2, 21, 0);

            yield return null;
        }
    }
}
