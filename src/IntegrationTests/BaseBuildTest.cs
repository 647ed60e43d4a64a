/*
 * Grid-level helpers for build integration tests. They drive GameGrid through the same cell
 * mouse-up entry points that player clicks use. They then assert on cell content, track ends,
 * semaphore destinations and the board's node count. Semaphore placement keeps a running
 * nodesCount that derived tests set up, and the node-count checks run only while it is above zero.
 */
using Game.Board.Build;
using Game.Railroad;
using NUnit.Framework;

namespace IntegrationTests
{
    public abstract class BaseBuildTest : BaseIntegrationTest
    {
        protected const int InitialNodesCount = 25;

        /// <summary>
        /// Expected node count, raised by 2 for each semaphore the helpers below place. While it
        /// stays at 0, those count assertions are skipped.
        /// </summary>
        protected int nodesCount;

        protected void LeftClick(int row, int column)
        {
            GameController.GameGrid.CellMouseUpAsButton(GameController.GameGrid.GetGridCell(row, column));
        }

        protected void RightClick(int row = 0, int column = 0)
        {
            GameController.GameGrid.CellMouseUpRightButton(GameController.GameGrid.GetGridCell(row, column));
        }

        protected void TestCellContent(int row, int column, GridCell.ContentType type)
        {
            Assert.AreEqual(type, GameController.GameGrid.GetGridCell(row, column).Content);
        }

        protected void TestEndOfTrack(int row, int column, RailroadDirection? direction)
        {
            Assert.AreEqual(direction, GameController.GameGrid.GetGridCell(row, column).EndOfTrack);
            // Only West and East ends are checked against the track, and the track's link on that
            // side must be null. A null direction only checks that the cell reports no end of
            // track.
            if (direction == RailroadDirection.West && direction.HasValue)
            {
                Assert.IsNull(GetBoardTrackFromGrid(row, column).Track.West);
            }
            else if (direction == RailroadDirection.East && direction.HasValue)
            {
                Assert.IsNull(GetBoardTrackFromGrid(row, column).Track.East);
            }
        }
         
        protected void SelectSemaphoreAndTestDestinations(int row, int column, int expectedDestinationCount)
        {
            GameController.NodeSelected(this.GetBoardSemaphore(row, column).Semaphore);
            // The destinations are read from RoutingController right after NodeSelected on the
            // semaphore, so the count reflects that selection.
            Assert.AreEqual(expectedDestinationCount, GameController.RoutingController.GetPossibleDestinations().Count);
        }

        protected void RouteToTrackAt(int row, int column)
        {
            this.GameController.NodeSelected(this.GetBoardTrackFromGrid(row, column).Track);
        }

        protected Game.Board.BoardTrack GetBoardTrackFromGrid(int row, int column)
        {
            return this.GameController.GameGrid.GetGridCell(row, column).GetBoardTrack();
        }

        protected void PlaceAndTestSemaphoreEast(int row, int column)
        {
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            GameController.GameGrid.CellMouseUpAsButton(GameController.GameGrid.GetGridCell(row, column));
            Assert.AreEqual(GridCell.ContentType.SemaphoreEast, GameController.GameGrid.GetGridCell(row, column).Content);
            // Example: with nodesCount at 30, placing a semaphore expects GameBoard.Nodes.Count to
            // be 32.
            if (this.nodesCount > 0)
            {
                this.nodesCount += 2;
                Assert.AreEqual(this.nodesCount, GameController.GameBoard.Nodes.Count);
            }
        }

        protected void PlaceAndTestSemaphoreWest(int row, int column)
        {
            GameController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            GameController.GameGrid.CellMouseUpAsButton(GameController.GameGrid.GetGridCell(row, column));
            // The assertion expects SemaphoreWest only after a second click on the same cell.
            // After a single click, PlaceAndTestSemaphoreEast expects SemaphoreEast.
            GameController.GameGrid.CellMouseUpAsButton(GameController.GameGrid.GetGridCell(row, column));
            Assert.AreEqual(GridCell.ContentType.SemaphoreWest, GameController.GameGrid.GetGridCell(row, column).Content);
            if (this.nodesCount > 0)
            {
                this.nodesCount += 2;
                Assert.AreEqual(this.nodesCount, GameController.GameBoard.Nodes.Count);
            }
        }
        
        protected void TestDestinationNotPresent(int row, int column)
        {
            CollectionAssert.DoesNotContain(GameController.GameGrid.GetBuildDestinations(), GameController.GameGrid.GetGridCell(row, column));
        }
    }
}
