/*
 * A Unity component that builds a grid of cell objects from a level's symbol rows and turns mouse
 * clicks on those cells into construction on the railroad board: laying track in straight segments
 * with bends, placing, flipping and converting signals, and bulldozing track between two cells.
 * The active tool is held in typeToBuild. A track being laid lives in currentlyBuiltTrack and a
 * bulldoze in progress in bulldozeOrigin, while destinations holds the highlighted cells a
 * following left click may target. A left click starts an operation and highlights reachable
 * cells, a click on a highlighted cell carries it out, and a right click or a tool change ends it.
 * LoadLevel or UpdateLevel must run before any grid query, because cells is null until then and
 * again after Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board.Build
{
    /// <summary>
    /// Grid-side controller for the build tools; each cell reports mouse events back through the
    /// public CellMouse* methods.
    /// </summary>
    public class GameGrid : MonoBehaviour
    {
        /// <summary>
        /// Collects the grid points of a track while it is being laid and redraws its board track
        /// after every added point. TracksForBendpoints maps the click points where the track
        /// started and where it finished to the board track that was clicked there, which may be
        /// null. CreateEndpoint treats a point stored as a key there as a place for a switch.
        /// </summary>
        private class NewTrack
        {
            public NewTrack(GridCell origin, int origRow, int origColumn, BoardTrack newBoardTrack, [CanBeNull] BoardTrack trackClicked)
            {
                Origin = origin;
                OrigRow = origRow;
                OrigColumn = origColumn;
                NewBoardTrack = newBoardTrack;
                // Points are stored as (column, row), so x is the column and y is the row, the
                // same order GetGridCell(Vector2) reads back.
                var point = new Vector2(origColumn, origRow);
                AddPoint(point);
                TracksForBendpoints.Add(point, trackClicked);
            }

            public int OrigRow { get; private set; }
            public int OrigColumn { get; private set; }
            public GridCell Origin { get; private set; }
            public BoardTrack NewBoardTrack { get; private set; }
            /// <summary>
            /// Null until the first segment has been built. CanBuildNewTrackTo passes the null test
            /// on as a first-segment flag, and UpdatePossibleBuildDestination filters out backwards
            /// directions only once a value is set.
            /// </summary>
            public RailroadDirection? Direction;

            public readonly List<Vector2> Bendpoints = new List<Vector2>();
            public readonly Dictionary<Vector2, BoardTrack> TracksForBendpoints = new Dictionary<Vector2, BoardTrack>();

            private void RefreshBoardTrack()
            {
                NewBoardTrack.InitTrack(Bendpoints);
                NewBoardTrack.Refresh();
            }

            /// <summary>
            /// Moves the working origin to the empty cell where a segment ended, so the next
            /// segment starts there. Unlike the constructor it records no clicked track, so this
            /// bend point is not a key in TracksForBendpoints.
            /// </summary>
            public void ContinueTrack(GridCell cell, int row, int column, RailroadDirection direction)
            {
                Origin = cell;
                OrigRow = row;
                OrigColumn = column;
                Direction = direction;
                AddPoint(new Vector2(column, row));
            }

            public void FinishTrack(Vector2 point, [CanBeNull] BoardTrack trackClicked)
            {
                AddPoint(point);
                TracksForBendpoints.Add(point, trackClicked);
            }

            private void AddPoint(Vector2 point)
            {
                Bendpoints.Add(point);
                // Orders by column, then by row, so Bendpoints.First() is the westmost point and
                // Last() the eastmost, which FinishTrack relies on. Example: (5,2), (2,2), (3,1)
                // sort to (2,2), (3,1), (5,2).
                Bendpoints.Sort((v1, v2) => v1.x.CompareTo(v2.x) != 0 ? v1.x.CompareTo(v2.x) : v1.y.CompareTo(v2.y));
                RefreshBoardTrack();
            }
        }

        /// <summary>
        /// Tool selected through SetTypeToBuild; every Can* check and every click handler below
        /// branches on it.
        /// </summary>
        public enum TypeToBuild
        {
            Track,
            Semaphore,
            ShuntingSemaphore,
            Bulldoze
        }

        public GridColors GridColors;
        public GridCell GridCellPrefab;
        public BoardTrack BoardTrackPrefab;
        public GameBoard GameBoard;

        /// <summary>
        /// Jagged array indexed [row][column]; null before loading and after Clear.
        /// </summary>
        private GridCell[][] cells;

        [CanBeNull]
        private NewTrack currentlyBuiltTrack;
        /// <summary>
        /// Cell where the current bulldoze started; null when no bulldoze is in progress.
        /// </summary>
        private GridCell bulldozeOrigin;
        /// <summary>
        /// Cells highlighted as valid targets for the next click, shared by track building and
        /// bulldozing. Highlight adds to it and ClearDestinations restores the colors and empties
        /// it.
        /// </summary>
        private readonly HashSet<GridCell> destinations = new HashSet<GridCell>();
        /// <summary>
        /// Inactive cell returned by GetGridCell for coordinates outside the grid, so neighbor
        /// lookups at the edge get a cell instead of an index error.
        /// </summary>
        private GridCell voidCell;
        private TypeToBuild typeToBuild;

        private void Awake()
        {
            // The grid starts hidden and is made visible only through Show.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Creates LevelRows by MaxColumns cells as children of this object. Each cell sits at
        /// column * ScaleRatioX on local x and row * ScaleRatioY on local z, so with ratios 1.5 and
        /// 1 the cell at row 2, column 3 lands at (4.5, 0, 2). Contents are then applied by
        /// UpdateLevel.
        /// </summary>
        public void LoadLevel(LevelData levelData)
        {
            cells = new GridCell[levelData.LevelRows][];
            for (var i = 0; i < levelData.LevelRows; i++)
            {
                cells[i] = new GridCell[levelData.MaxColumns];
                for (var j = 0; j < levelData.MaxColumns; j++)
                {
                    var gridCell = Instantiate(GridCellPrefab, transform);
                    gridCell.InitCell(i, j, this);
                    gridCell.name = string.Format("Cell {0},{1}", i, j);
                    gridCell.transform.localPosition = new Vector3(j * GameBoard.ScaleRatioX, 0, i * GameBoard.ScaleRatioY);
                    cells[i][j] = gridCell;
                }
            }

            // The out-of-range cell is initialised like a real cell at 0,0 but stays inactive, so
            // it is never shown or clicked.
            voidCell = Instantiate(GridCellPrefab, transform);
            voidCell.InitCell(0, 0, this);
            voidCell.gameObject.SetActive(false);

            UpdateLevel(levelData);
        }

        /// <summary>
        /// Applies symbols to cells that already exist; on a first call it builds them through
        /// LoadLevel. The level's row and column counts must not exceed the existing array, because
        /// cells[i][j] is indexed with levelData's sizes.
        /// </summary>
        public void UpdateLevel(LevelData levelData)
        {
            if (cells == null)
            {
                LoadLevel(levelData);
            }
            for (var i = 0; i < levelData.LevelRows; i++)
            {
                for (var j = 0; j < levelData.MaxColumns; j++)
                {
                    var content = DetermineContent(levelData.Level[i][j]);
                    var gridCell = cells[i][j];
                    // The raw symbol is stored alongside the derived content, so GetLevelSymbols
                    // can read the symbols back.
                    gridCell.SetOrigSymbol(levelData.Level[i][j]);
                    gridCell.SetContent(content);
                }
            }
        }

        /// <summary>
        /// Returns the symbols in the same row and column shape as the grid; the grid must be
        /// loaded first.
        /// </summary>
        public char[][] GetLevelSymbols()
        {
            var result = new char[cells.Length][];
            for (var i = 0; i < cells.Length; i++)
            {
                result[i] = new char[cells[i].Length];
                for (var j = 0; j < cells[i].Length; j++)
                {
                    result[i][j] = cells[i][j].GetSymbol();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps one level symbol to cell content. Whitespace and the NUL character become Null (an
        /// empty cell), and any character not listed becomes Symbol. Example: '-' gives
        /// TrackHorizontal and 'A' gives Symbol.
        /// </summary>
        private static GridCell.ContentType DetermineContent(char c)
        {
            switch (c)
            {
                case '#':
                    return GridCell.ContentType.Wall;
                case '<':
                    return GridCell.ContentType.SemaphoreWest;
                case '>':
                    return GridCell.ContentType.SemaphoreEast;
                case '(':
                    return GridCell.ContentType.ShuntingSemaphoreWest;
                case ')':
                    return GridCell.ContentType.ShuntingSemaphoreEast;
                case '-':
                    return GridCell.ContentType.TrackHorizontal;
                case '/':
                    return GridCell.ContentType.TrackDiagonalEast;
                case '\\':
                    return GridCell.ContentType.TrackDiagonalWest;
                case '_':
                    return GridCell.ContentType.TrackStation;
                case 'δ':
                    return GridCell.ContentType.Switch1;
                case 'ε':
                    return GridCell.ContentType.Switch2;
                case 'γ':
                    return GridCell.ContentType.Switch3;
                case 'θ':
                    return GridCell.ContentType.Switch4;
                case 'β':
                    return GridCell.ContentType.Switch5;
                case 'α':
                    return GridCell.ContentType.Switch6;
                case '×':
                    return GridCell.ContentType.Switch7;
                case '↢':
                    return GridCell.ContentType.Switch8;
                case '↣':
                    return GridCell.ContentType.Switch9;
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                case '\0':
                    return GridCell.ContentType.Null;

                default:
                    return GridCell.ContentType.Symbol;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Does nothing if no level is loaded, so calling it twice is harmless. It destroys every
        /// cell's component and GameObject, then the void cell, and resets cells to null so
        /// UpdateLevel will rebuild.
        /// </summary>
        public void Clear()
        {
            if (cells == null)
            {
                return;
            }

            for (var i = 0; i < cells.Length; i++)
            {
                for (var j = 0; j < cells[i].Length; j++)
                {
                    Destroy(cells[i][j]);
                    Destroy(cells[i][j].gameObject);
                }
            }
            Destroy(voidCell.gameObject);
            cells = null;
        }

        /// <summary>
        /// Chooses whether the hovered cell gets the highlight color. While a track is in progress,
        /// only cells in destinations qualify. Otherwise the tool start checks are tried; each one
        /// tests typeToBuild itself, so only the check for the active tool can succeed.
        /// </summary>
        public void CellMouseEnter(GridCell gridCell)
        {
            var doColor = false;
            if (currentlyBuiltTrack != null)
            {
                if (destinations.Contains(gridCell))
                {
                    doColor = true;
                }
            }
            else if (CanBuildTrackFrom(gridCell))
            {
                doColor = true;
            }
            else if (CanBuildSemaphoreThere(gridCell))
            {
                doColor = true;
            }
            else if (CanBulldozeFrom(gridCell))
            {
                doColor = true;
            }
            if (doColor)
            {
                gridCell.SetColor(GridColors.HighlighColor);
            }
        }

        /// <summary>
        /// Undoes the hover color. Destination cells go back to the possible-build color; Highlight
        /// re-adding them is harmless because destinations is a set. The current track origin and
        /// the bulldoze origin keep their selected color because they are excluded from the
        /// refresh.
        /// </summary>
        public void CellMouseExit(GridCell gridCell)
        {
            if (destinations.Contains(gridCell))
            {
                Highlight(gridCell);
            }
            else if (typeToBuild == TypeToBuild.Track && (currentlyBuiltTrack == null || currentlyBuiltTrack.Origin != gridCell))
            {
                gridCell.RefreshColor();
            }
            else if (typeToBuild == TypeToBuild.Bulldoze && gridCell != bulldozeOrigin)
            {
                gridCell.RefreshColor();
            }
            else if (typeToBuild == TypeToBuild.Semaphore || typeToBuild == TypeToBuild.ShuntingSemaphore)
            {
                gridCell.RefreshColor();
            }
        }

        /// <summary>
        /// Left-click dispatch for the active tool. Clicks that fit none of the branches are
        /// ignored.
        /// </summary>
        public void CellMouseUpAsButton(GridCell gridCell)
        {
            // Building track
            if (typeToBuild == TypeToBuild.Track)
            {
                // The first click starts a track; later clicks act only on highlighted cells, so
                // clicks elsewhere during a track are ignored.
                if (currentlyBuiltTrack == null && CanBuildTrackFrom(gridCell))
                {
                    StartTrack(gridCell);
                }
                else if (currentlyBuiltTrack != null && destinations.Contains(gridCell))
                {
                    BuildTrack(gridCell);
                }
            }
            // Building/changing semaphore
            else if ((typeToBuild == TypeToBuild.Semaphore || typeToBuild == TypeToBuild.ShuntingSemaphore) && CanBuildSemaphoreThere(gridCell))
            {
                PlaceSemaphore(gridCell);
            }
            // Bulldozing track
            else if (typeToBuild == TypeToBuild.Bulldoze)
            {
                // Order matters here: a click on a highlighted cell completes a bulldoze before an
                // unlocked signal is considered for removal, and a new bulldoze can start only
                // when none is in progress.
                if (bulldozeOrigin != null && destinations.Contains(gridCell))
                {
                    BulldozeTrack(gridCell);
                }
                else if (gridCell.IsSemaphore() && !gridCell.IsSemaphoreLocked())
                {
                    RemoveSemaphore(gridCell);
                }
                else if (bulldozeOrigin == null && CanBulldozeFrom(gridCell))
                {
                    StartBulldoze(gridCell);
                }
            }
        }

        /// <summary>
        /// Right click ends a track or bulldoze in progress. With the plain Semaphore tool and
        /// nothing in progress, it removes the signal under the cursor; CanBulldozeSemaphore looks
        /// only at the cell's content.
        /// </summary>
        public void CellMouseUpRightButton(GridCell cell)
        {
            // Building track
            if (typeToBuild == TypeToBuild.Track && currentlyBuiltTrack != null)
            {
                FinishTrack();
            }
            // Bulldozing track
            else if (typeToBuild == TypeToBuild.Bulldoze && bulldozeOrigin != null)
            {
                FinishBulldoze();
            }
            else if (typeToBuild == TypeToBuild.Semaphore && CanBulldozeSemaphore(cell))
            {
                RemoveSemaphore(cell);
            }
        }

        /// <summary>
        /// Building is refused while the cell's semaphore or track has any allocation state other
        /// than Free.
        /// </summary>
        private bool IsSelectedBuildable(GridCell gridCell)
        {
            var boardSemaphore = gridCell.GetBoardSemaphore();
            if (boardSemaphore != null && boardSemaphore.Semaphore.AllocationState != Node.State.Free)
            {
                return false;
            }
            // A cell with no board track counts as buildable as far as the track's state is
            // concerned.
            var boardTrack = gridCell.GetBoardTrack();
            return boardTrack == null || boardTrack.Track.AllocationState == Node.State.Free;
        }

        /// <summary>
        /// True for a cell with no signal, or with a signal that is Free and not Locked; &amp;&amp;
        /// binds tighter than ||, so both conditions apply only to an existing signal.
        /// </summary>
        private bool IsSelectedSemaphoreBuildable(GridCell gridCell)
        {
            var boardSemaphore = gridCell.GetBoardSemaphore();
            return boardSemaphore == null || boardSemaphore.Semaphore.AllocationState == Node.State.Free && !boardSemaphore.Semaphore.Locked;
        }

        private bool CanBulldozeFrom(GridCell gridCell)
        {
            return typeToBuild == TypeToBuild.Bulldoze && gridCell.CanBulldozeFromThere();
        }

        private bool CanBuildTrackFrom(GridCell gridCell)
        {
            return typeToBuild == TypeToBuild.Track && IsSelectedBuildable(gridCell) && gridCell.CanBuildTrackFromThere();
        }

        private bool CanBuildSemaphoreThere(GridCell gridCell)
        {
            return (typeToBuild == TypeToBuild.Semaphore || typeToBuild == TypeToBuild.ShuntingSemaphore) && IsSelectedSemaphoreBuildable(gridCell) && gridCell.CanBuildSemaphoreThere();
        }

        /// <summary>
        /// Reads currentlyBuiltTrack without a null check, so it is called only while a track is in
        /// progress. It passes the current origin and whether this is the first segment on to the
        /// cell's own check.
        /// </summary>
        private bool CanBuildNewTrackTo(GridCell gridCell, GridCell.ContentType newContent)
        {
            return typeToBuild == TypeToBuild.Track && IsSelectedBuildable(gridCell) &&
                   gridCell.CanBuildNewTrackHere(newContent, currentlyBuiltTrack.OrigRow, currentlyBuiltTrack.OrigColumn, currentlyBuiltTrack.Direction == null);
        }

        /// <summary>
        /// A horizontal track gets a new signal, always facing east first. On an existing signal,
        /// the same kind of tool flips its direction, while the other kind converts it and keeps
        /// the direction. Refresh is called only when the kind changes.
        /// </summary>
        private void PlaceSemaphore(GridCell gridCell)
        {
            // No semaphore on this cell - place one
            if (gridCell.Content == GridCell.ContentType.TrackHorizontal)
            {
                var boardTrack = gridCell.GetBoardTrack();
                if (boardTrack == null)
                {
                    throw new InvalidOperationException("No track clicked when placing semaphore.");
                }
                // The signal is inserted into the board track at the cell's point, and the flag
                // selects a shunting signal. The early return means the debug logs at the end of
                // this method run only when an existing signal is changed.
                GameBoard.SplitTrackWithSemaphore(gridCell.GetPoint(), boardTrack, typeToBuild == TypeToBuild.ShuntingSemaphore);
                gridCell.SetContent(typeToBuild == TypeToBuild.Semaphore ? GridCell.ContentType.SemaphoreEast : GridCell.ContentType.ShuntingSemaphoreEast);
                return;
            }
            // Change the semaphore/shunting semaphore
            else
            {
                var boardSemaphore = gridCell.GetBoardSemaphore();
                if (boardSemaphore == null)
                {
                    throw new InvalidOperationException("No semaphore clicked when changing semaphore.");
                }
                // Each case maps the current content and tool to the new content. Example:
                // SemaphoreEast clicked with the Semaphore tool becomes SemaphoreWest, while with
                // the ShuntingSemaphore tool it becomes ShuntingSemaphoreEast.
                switch (gridCell.Content)
                {
                    // Turn regular semaphore to other side
                    case GridCell.ContentType.SemaphoreEast:
                        // If chosen to chenge from regular semaphore to shunting semaphore, turn shunting instead
                        if (typeToBuild == TypeToBuild.ShuntingSemaphore)
                        {
                            boardSemaphore.Semaphore.IsShunting = true;
                            boardSemaphore.Refresh();
                            gridCell.SetContent(GridCell.ContentType.ShuntingSemaphoreEast);
                        }
                        // Otherwise turn to other direction
                        else
                        {
                            boardSemaphore.Semaphore.Direction = RailroadDirection.West;
                            gridCell.SetContent(GridCell.ContentType.SemaphoreWest);
                        }
                        break;
                    case GridCell.ContentType.SemaphoreWest:
                        if (typeToBuild == TypeToBuild.ShuntingSemaphore)
                        {
                            boardSemaphore.Semaphore.IsShunting = true;
                            boardSemaphore.Refresh();
                            gridCell.SetContent(GridCell.ContentType.ShuntingSemaphoreWest);
                        }
                        else
                        {
                            boardSemaphore.Semaphore.Direction = RailroadDirection.East;
                            gridCell.SetContent(GridCell.ContentType.SemaphoreEast);
                        }
                        break;
                    case GridCell.ContentType.ShuntingSemaphoreEast:
                        if (typeToBuild == TypeToBuild.Semaphore)
                        {
                            boardSemaphore.Semaphore.IsShunting = false;
                            boardSemaphore.Refresh();
                            gridCell.SetContent(GridCell.ContentType.SemaphoreEast);
                        }
                        else
                        {
                            boardSemaphore.Semaphore.Direction = RailroadDirection.West;
                            gridCell.SetContent(GridCell.ContentType.ShuntingSemaphoreWest);
                        }
                        break;
                    case GridCell.ContentType.ShuntingSemaphoreWest:
                        if (typeToBuild == TypeToBuild.Semaphore)
                        {
                            boardSemaphore.Semaphore.IsShunting = false;
                            boardSemaphore.Refresh();
                            gridCell.SetContent(GridCell.ContentType.SemaphoreWest);
                        }
                        else
                        {
                            boardSemaphore.Semaphore.Direction = RailroadDirection.East;
                            gridCell.SetContent(GridCell.ContentType.ShuntingSemaphoreEast);
                        }
                        break;

                    // Callers check CanBuildSemaphoreThere first, so only horizontal track or one
                    // of the four signal contents is expected to arrive here.
                    default:
                        throw new InvalidOperationException("Cannot build semaphore here");
                }
            }
            Debug.LogFormat("Placing semaphore: row={0} column={1}", gridCell.Row, gridCell.Column);
            Debug.LogFormat("Nodes count: {0}", GameBoard.Nodes.Count);
        }

        /// <summary>
        /// Removes the signal from the board and restores the cell. GameBoard.RemoveSemaphore may
        /// return null, in which case the end-of-track side is not set.
        /// </summary>
        private void RemoveSemaphore(GridCell gridCell)
        {
            var boardSemaphore = gridCell.GetBoardSemaphore();
            if (boardSemaphore == null)
            {
                throw new InvalidOperationException("No semaphore clicked when removing a semaphore.");
            }
            var endpoint = GameBoard.RemoveSemaphore(boardSemaphore);
            // The cell's end-of-track side is West when the remaining track has no West link,
            // otherwise East.
            if (endpoint != null && endpoint.EndOfTrack != null)
            {
                // Set this cell as end of track
                gridCell.EndOfTrack = endpoint.EndOfTrack.West == null ? RailroadDirection.West : RailroadDirection.East;
            }
            // BulldozeTrack empties cells before removing their temporary signals, so an emptied
            // cell stays empty instead of turning back into track.
            if (gridCell.Content != GridCell.ContentType.Null)
            {
                gridCell.SetContent(GridCell.ContentType.TrackHorizontal);
            }
        }
        
        /// <summary>
        /// True for any of the four signal contents, plain or shunting, facing either way.
        /// </summary>
        private static bool CanBulldozeSemaphore(GridCell gridCell)
        {
            return gridCell.Content == GridCell.ContentType.SemaphoreWest || gridCell.Content == GridCell.ContentType.SemaphoreEast || gridCell.Content == GridCell.ContentType.ShuntingSemaphoreWest || gridCell.Content == GridCell.ContentType.ShuntingSemaphoreEast;
        }

        /// <summary>
        /// Marks the clicked cell as the bulldoze start and highlights every cell reachable from it
        /// along the track.
        /// </summary>
        private void StartBulldoze(GridCell gridCell)
        {
            Debug.LogFormat("Starting bulldoze: row={0} column={1}", gridCell.Row, gridCell.Column);
            gridCell.SetColor(GridColors.SelectedColor);

            bulldozeOrigin = gridCell;
            UpdatePossibleBulldozeTrackDestination(gridCell);
        }

        /// <summary>
        /// Takes a pooled board track, parents it under the board, creates the Track asset that
        /// belongs to it, and wraps both in a NewTrack. The board track already on the clicked
        /// cell, possibly null, is recorded as the start point's clicked track. Track.Active is set
        /// only after the destinations are highlighted.
        /// </summary>
        private void StartTrack(GridCell gridCell)
        {
            Debug.LogFormat("Starting track: row={0} column={1}", gridCell.Row, gridCell.Column);
            var boardTrack = BoardTrackPrefab.GetPooledInstance<BoardTrack>();
            boardTrack.transform.SetParent(GameBoard.transform);
            var track = ScriptableObject.CreateInstance<Track>();
            track.InitTrack(null, boardTrack);
            gridCell.SetColor(GridColors.SelectedColor);

            currentlyBuiltTrack = new NewTrack(gridCell, gridCell.Row, gridCell.Column, boardTrack, gridCell.GetBoardTrack());
            UpdatePossibleBuildDestination(gridCell);
            track.Active = true;
        }

        private void ContinueTrack(GridCell gridCell, int row, int column, RailroadDirection direction)
        {
            // The old origin's color has to be refreshed before the origin moves; otherwise it
            // would keep the selected color, because CellMouseExit skips the current origin.
            currentlyBuiltTrack.Origin.RefreshColor();
            currentlyBuiltTrack.ContinueTrack(gridCell, row, column, direction);
            gridCell.SetColor(GridColors.SelectedColor);
            UpdatePossibleBuildDestination(gridCell);
        }

        /// <summary>
        /// Lays one straight segment from the current origin to the clicked destination, then
        /// either continues from an empty destination or finishes on existing track.
        /// </summary>
        private void BuildTrack(GridCell gridCell)
        {
            var destRow = gridCell.Row;
            var destColumn = gridCell.Column;
            Debug.LogFormat("Building track: row={0} column={1}", destRow, destColumn);
            // The steps point from the destination back toward the origin, so the loop below walks
            // from the destination to the origin.
            var steps = GetMoveStep(currentlyBuiltTrack.Origin, gridCell);
            var rowStep = steps[0];
            var columnStep = steps[1];

            var currRow = destRow;
            var currColumn = destColumn;
            var newTrackDirection = DetermineNewTrackFromSteps(rowStep, columnStep);
            // An empty destination means the track bends there and continues; a destination with
            // content means the new track ends on it.
            var needsNewStartCell = gridCell.Content == GridCell.ContentType.Null;

            // The origin cell is never written by this loop, and the destination cell only when it
            // was empty. Example: origin column 1, destination column 5 on one row gives
            // columnStep -1, so columns 5, 4, 3 and 2 get horizontal track.
            while (currRow != currentlyBuiltTrack.OrigRow || currColumn != currentlyBuiltTrack.OrigColumn)
            {
                if (needsNewStartCell || currRow != destRow || currColumn != destColumn)
                {
                    cells[currRow][currColumn].SetContent(newTrackDirection);
                }
                currColumn += columnStep;
                currRow += rowStep;
            }

            // East is chosen only when the destination's column is greater than the origin's
            // (columnStep -1); every other case, vertical ones included, gives West.
            RailroadDirection continueTrackIn;
            if (columnStep < 0) // we are going back (East) from the starting point -> switch start point
            {
                continueTrackIn = RailroadDirection.East;
            }
            else if (rowStep < 0) // we are going back (West) from the starting point -> switch start point
            {
                continueTrackIn = RailroadDirection.West;
            }
            else // We are changing the direction -> finish the old track
            {
                continueTrackIn = RailroadDirection.West;
            }

            // starting on the whole track, side doesn't matter
            if (currentlyBuiltTrack.Direction == RailroadDirection.East && currentlyBuiltTrack.Origin.IsTrack() ||
                // starting on the start of track, the track is reversed
                continueTrackIn == RailroadDirection.East && currentlyBuiltTrack.Origin.IsTrack() && currentlyBuiltTrack.Origin.EndOfTrack != null)
            {
                currentlyBuiltTrack.Origin.SetContent(newTrackDirection);
            }
            currentlyBuiltTrack.Direction = continueTrackIn;

            // If we are stopping at the end of track
            if (currentlyBuiltTrack.Direction == RailroadDirection.West && gridCell.IsTrack() && gridCell.EndOfTrack != null)
            {
                gridCell.SetContent(newTrackDirection);
            }

            // Continuing moves the origin to the empty destination and highlights the next
            // segment's cells. Finishing records the end point with the board track clicked there
            // before FinishTrack connects both ends.
            if (needsNewStartCell)
            {
                ClearDestinations();
                ContinueTrack(gridCell, destRow, destColumn, continueTrackIn);
            }
            else
            {
                currentlyBuiltTrack.FinishTrack(gridCell.GetPoint(), gridCell.GetBoardTrack());
                FinishTrack();
                ClearDestinations();
                currentlyBuiltTrack = null;
            }
        }

        /// <summary>
        /// Returns {rowStep, columnStep}, each -1, 0 or 1, with signs that move from the
        /// destination toward the origin. Example: origin at row 4, column 2 and destination at row
        /// 1, column 5 give {1, -1}, visiting (2,4), (3,3) and then reaching the origin at (4,2).
        /// </summary>
        private int[] GetMoveStep(GridCell origin, GridCell destination)
        {
            int rowStep;
            if (destination.Row == origin.Row)
            {
                rowStep = 0;
            }
            else if (destination.Row < origin.Row)
            {
                // Y is inverted
                rowStep = 1;
            }
            else
            {
                rowStep = -1;
            }

            int columnStep;
            if (destination.Column == origin.Column)
            {
                columnStep = 0;
            }
            else if (destination.Column < origin.Column)
            {
                columnStep = 1;
            }
            else
            {
                columnStep = -1;
            }

            return new[] {rowStep, columnStep};
        }

        /// <summary>
        /// Ends the track in progress and always clears currentlyBuiltTrack. With one bendpoint no
        /// segment was built, so the pooled board track is cleared and nothing is added to the
        /// model.
        /// </summary>
        private void FinishTrack()
        {
            ClearDestinations();
            // Special case: one-cell track => forget this track
            if (currentlyBuiltTrack.Bendpoints.Count == 1)
            {
                currentlyBuiltTrack.NewBoardTrack.Clear();
                currentlyBuiltTrack.Origin.RefreshColor();
                currentlyBuiltTrack = null;
            }
            else
            {
                // The first sorted bendpoint is the west end and the last one the east end. Each
                // end joins an existing endpoint if there is one at that point, otherwise a new
                // one is made.
                GameController.NodeRepository.AddNode(currentlyBuiltTrack.NewBoardTrack.Track);
                var firstPoint = currentlyBuiltTrack.Bendpoints.First();
                var westEndpoint = GameBoard.Endpoints.GetEndpoint(firstPoint);
                if (westEndpoint != null)
                {
                    UpdateEndpoint(westEndpoint, firstPoint, RailroadDirection.West);
                }
                else
                {
                    // nextIndex is the bendpoint next to the end being connected: index 1 for the
                    // west end and Count - 2 for the east end. With three bendpoints both are
                    // index 1.
                    CreateEndpoint(firstPoint, 1, RailroadDirection.West);
                }
                var lastPoint = currentlyBuiltTrack.Bendpoints.Last();
                var eastEndpoint = GameBoard.Endpoints.GetEndpoint(lastPoint);
                if (eastEndpoint != null)
                {
                    UpdateEndpoint(eastEndpoint, lastPoint, RailroadDirection.East);
                }
                else
                {
                    CreateEndpoint(lastPoint, currentlyBuiltTrack.Bendpoints.Count - 2, RailroadDirection.East);
                }
                currentlyBuiltTrack.Origin.RefreshColor();
                currentlyBuiltTrack = null;

                Debug.LogFormat("Nodes count: {0}", GameBoard.Nodes.Count);
            }
        }

        /// <summary>
        /// Registers the track as ending at the point and stores on the cell which side is open.
        /// </summary>
        private void CreateEndOfTrack(Vector2 point, Track track, RailroadDirection direction)
        {
            GameBoard.Endpoints.RegisterEndOfTrack(point, track);
            GetGridCell(point).EndOfTrack = direction;
        }

        /// <summary>
        /// A point that is a key in TracksForBendpoints, meaning a start or finish click point,
        /// takes the switch route. Bend points added by ContinueTrack are not keys and get a plain
        /// end of track.
        /// </summary>
        private void CreateEndpoint(Vector2 point, int nextIndex, RailroadDirection direction)
        {
            // Has switch
            if (currentlyBuiltTrack.TracksForBendpoints.ContainsKey(point))
            {
                // Convert current to switch
                GridCell.ContentType newSwitchType = GridCell.ContentType.Null;
                GridCell cell = null;
                if (currentlyBuiltTrack.Bendpoints.Count > 1)
                {
                    // Bendpoints are (column, row), so y is cast to the row and x to the column.
                    var nextBendpoint = currentlyBuiltTrack.Bendpoints[nextIndex];  // next or previous
                    cell = GetGridCell((int)point.y, (int)point.x);
                    newSwitchType = DetermineNewSwitch(cell, (int)nextBendpoint.y, (int)nextBendpoint.x);
                }

                // The cell is null only when the track has a single bendpoint, and then the
                // content is left unchanged.
                if (cell != null)
                {
                    cell.SetContent(newSwitchType);
                }

                // At the west end the switch splits the clicked track and the new track is linked
                // to it on both sides here. At the east end the new track is registered at the
                // point before the split.
                if (direction == RailroadDirection.West)
                {
                    var @switch = GameBoard.SplitTrackWithSwitch(point, currentlyBuiltTrack.TracksForBendpoints[point]);
                    currentlyBuiltTrack.NewBoardTrack.Track.West = @switch;
                    @switch.AddConnection(RailroadDirection.East, currentlyBuiltTrack.NewBoardTrack.Track);
                }
                else
                {
                    GameBoard.Endpoints.RegisterTrack(point, currentlyBuiltTrack.NewBoardTrack.Track);
                    GameBoard.SplitTrackWithSwitch(point, currentlyBuiltTrack.TracksForBendpoints[point]);
                }
                
                return;
            }
            CreateEndOfTrack(point, currentlyBuiltTrack.NewBoardTrack.Track, direction); 
        }

        /// <summary>
        /// Attaches an end of the new track to an endpoint already at that point. At a signal the
        /// link is made in both directions: at the new track's east end the signal lies east of it,
        /// so the track becomes the signal's West and is added to WesternTracks. At an end of track
        /// the two board tracks are joined and the cell's end mark is cleared.
        /// </summary>
        private void UpdateEndpoint(Endpoint endpoint, Vector2 point, RailroadDirection direction)
        {
            // If there is a semaphore, add the track 
            if (endpoint.Semaphore != null)
            {
                if (direction == RailroadDirection.East)
                {
                    endpoint.WesternTracks.Add(currentlyBuiltTrack.NewBoardTrack.Track);
                    endpoint.Semaphore.West = currentlyBuiltTrack.NewBoardTrack.Track;
                    currentlyBuiltTrack.NewBoardTrack.Track.East = endpoint.Semaphore;
                }
                else
                {
                    endpoint.Semaphore.East = currentlyBuiltTrack.NewBoardTrack.Track;
                    currentlyBuiltTrack.NewBoardTrack.Track.West = endpoint.Semaphore;
                }
            }
            // End of track
            else if (endpoint.EndOfTrack != null)
            {
                GameBoard.JoinTracks(currentlyBuiltTrack.NewBoardTrack, endpoint.EndOfTrack.BoardTrack, point);
                var endpointGridCell = GetGridCell(point);
                endpointGridCell.EndOfTrack = null;
            }
            else
            {
                throw new InvalidOperationException("Unsupported endpoint type.");
            }
        }

        /// <summary>
        /// Finds which switch shape fits the cell by trial. The neighbor on the new segment is
        /// given a track piece matching the segment's slope and has its end mark cleared. The cell
        /// is then set to each candidate switch in turn and its connection checks are run. Both
        /// cells are restored afterwards, so only the return value remains.
        /// </summary>
        private GridCell.ContentType DetermineNewSwitch(GridCell gridCell, int toRow, int toColumn)
        {
            var occupyingCell = gridCell.MoveTowards(toRow, toColumn);
            var occupyingContent = occupyingCell.Content;
            var content = gridCell.Content;
            var occupyingEndOfTrack = occupyingCell.EndOfTrack;
            // Same row gives a temporary horizontal piece. Rows and columns moving the same way
            // give DiagonalEast, matching DetermineNewTrackFromSteps where steps of equal sign
            // give DiagonalEast.
            if (toRow == gridCell.Row)
            {
                occupyingCell.SetContent(GridCell.ContentType.TrackTemporalHorizontal);
            }
            else if (toRow < gridCell.Row && toColumn < gridCell.Column || toRow > gridCell.Row && toColumn > gridCell.Column)
            {
                occupyingCell.SetContent(GridCell.ContentType.TrackDiagonalEast);
            }
            else
            {
                occupyingCell.SetContent(GridCell.ContentType.TrackDiagonalWest);
            }
            occupyingCell.EndOfTrack = null;

            // Wall stands for no candidate matching; it is checked after the trials.
            var newSwitch = GridCell.ContentType.Wall;

            // Each later match overwrites newSwitch, so the candidates win in this order: Switch9,
            // Switch8, Switch6, Switch5, Switch4, Switch3, Switch2, Switch1, then Switch7.
            gridCell.SetContent(GridCell.ContentType.Switch7);
            if (gridCell.HasSouthEastConnection() && gridCell.HasNorthWestConnection() && gridCell.HasWestConnection() && gridCell.HasEastConnection())
            {
                newSwitch = GridCell.ContentType.Switch7;
            }
            gridCell.SetContent(GridCell.ContentType.Switch1);
            if (gridCell.HasWestConnection() && gridCell.HasEastConnection() && gridCell.HasSouthEastConnection())
            {
                newSwitch = GridCell.ContentType.Switch1;
            }
            gridCell.SetContent(GridCell.ContentType.Switch2);
            if (gridCell.HasSouthEastConnection() && gridCell.HasNorthWestConnection())
            {
                if (gridCell.HasWestConnection() || gridCell.HasEastConnection())
                {
                    newSwitch = GridCell.ContentType.Switch2;
                }
            }
            gridCell.SetContent(GridCell.ContentType.Switch3);
            if (gridCell.HasWestConnection() && gridCell.HasEastConnection() && gridCell.HasNorthEastConnection())
            {
                newSwitch = GridCell.ContentType.Switch3;
            }
            gridCell.SetContent(GridCell.ContentType.Switch4);
            if (gridCell.HasSouthWestConnection() && gridCell.HasNorthEastConnection())
            {
                if (gridCell.HasWestConnection() || gridCell.HasEastConnection())
                {
                    newSwitch = GridCell.ContentType.Switch4;
                }
            }
            gridCell.SetContent(GridCell.ContentType.Switch5);
            if (gridCell.HasWestConnection() && gridCell.HasEastConnection() && gridCell.HasNorthWestConnection())
            {
                newSwitch = GridCell.ContentType.Switch5;
            }
            gridCell.SetContent(GridCell.ContentType.Switch6);
            if (gridCell.HasWestConnection() && gridCell.HasEastConnection() && gridCell.HasSouthWestConnection())
            {
                newSwitch = GridCell.ContentType.Switch6;
            }
            gridCell.SetContent(GridCell.ContentType.Switch8);
            if (gridCell.HasWestConnection() && gridCell.HasNorthEastConnection() && gridCell.HasSouthEastConnection())
            {
                newSwitch = GridCell.ContentType.Switch8;
            }
            gridCell.SetContent(GridCell.ContentType.Switch9);
            if (gridCell.HasEastConnection() && gridCell.HasNorthWestConnection() && gridCell.HasSouthWestConnection())
            {
                newSwitch = GridCell.ContentType.Switch9;
            }
            
            // restore the original content of the cell
            gridCell.SetContent(content);

            if (newSwitch == GridCell.ContentType.Wall)
            {
                Debug.LogWarning("Cannot determine switch on the first bendpoint - this should not happend");
                Debug.LogFormat(string.Format("E: {0}, SE: {1}, SW: {2}, W: {3} ", gridCell.HasEastConnection(), gridCell.HasSouthEastConnection(), gridCell.HasSouthWestConnection(), gridCell.HasWestConnection())+
                                string.Format("NW: {0}, NE: {1}", gridCell.HasNorthWestConnection(), gridCell.HasNorthEastConnection()));
            }
            
            // The neighbor is restored in the reverse order of the changes: end mark first, then
            // content.
            occupyingCell.EndOfTrack = occupyingEndOfTrack;
            occupyingCell.SetContent(occupyingContent);

            return newSwitch;
        }

        /// <summary>
        /// Row step 0 gives horizontal track, column step 0 gives vertical, equal signs give
        /// DiagonalEast, and opposite signs give DiagonalWest. Example: {1, -1} gives DiagonalWest.
        /// Both steps 0 would also give horizontal.
        /// </summary>
        private static GridCell.ContentType DetermineNewTrackFromSteps(int rowStep, int columnStep)
        {
            if (rowStep == 0)
            {
                return GridCell.ContentType.TrackHorizontal;
            }

            if (columnStep == 0)
            {
                return GridCell.ContentType.TrackVertical;
            }

            if ((columnStep > 0 && rowStep > 0) || (columnStep < 0 && rowStep < 0))
            {
                return GridCell.ContentType.TrackDiagonalEast;
            }
            return GridCell.ContentType.TrackDiagonalWest;
        }

        /// <summary>
        /// The origin is refreshed separately because it is never added to destinations.
        /// </summary>
        private void FinishBulldoze()
        {
            ClearDestinations();
            bulldozeOrigin.RefreshColor();
            bulldozeOrigin = null;
        }

        /// <summary>
        /// Highlights every cell the next segment from gridCell may end on. Directions are [row,
        /// column] step pairs. After a westward continuation, steps with an eastern part are
        /// skipped, and the reverse after an eastward one; with Direction still null all directions
        /// the cell offers are scanned.
        /// </summary>
        private void UpdatePossibleBuildDestination(GridCell gridCell)
        {
            if (currentlyBuiltTrack == null)
            {
                return;
            }
            var found = new List<GridCell>();
            var dirList = gridCell.PossibleTrackDirections();
            foreach (var dir in dirList)
            {
                if (currentlyBuiltTrack.Direction == RailroadDirection.West)
                {
                    if (dir.SequenceEqual(GridCell.Ne) || dir.SequenceEqual(GridCell.Se) || dir.SequenceEqual(GridCell.E))
                    {
                        continue; // Cannot be backwards
                    }
                }
                if (currentlyBuiltTrack.Direction == RailroadDirection.East)
                {
                    if (dir.SequenceEqual(GridCell.Sw) || dir.SequenceEqual(GridCell.Nw) || dir.SequenceEqual(GridCell.W))
                    {
                        continue; // Cannot be backwards
                    }
                }

                found.AddRange(FindBuildDestinations(dir[0], dir[1]));
            }
            foreach (var c in found)
            {
                // color highlight
                Highlight(c);
            }
        }

        /// <summary>
        /// Seeds one walker for each direction the start cell leads in, each with the opposite
        /// direction marked as forbidden so it cannot step straight back. A locked signal seeds a
        /// single walker in the direction it faces. Any other start content throws.
        /// </summary>
        private void UpdatePossibleBulldozeTrackDestination(GridCell gridCell)
        {
            var cellQueue = new List<GridCell>();
            var noGoList = new List<int[]>();
            if (gridCell.IsTrack() || gridCell.IsSwitch())
            {
                if (gridCell.IsLeadingEast())
                {
                    cellQueue.Add(gridCell.Move(GridCell.E));
                    noGoList.Add(GridCell.W);
                }
                if (gridCell.IsLeadingNorthEast())
                {
                    cellQueue.Add(gridCell.Move(GridCell.Ne));
                    noGoList.Add(GridCell.Sw);
                }
                if (gridCell.IsLeadingSouthEast())
                {
                    cellQueue.Add(gridCell.Move(GridCell.Se));
                    noGoList.Add(GridCell.Nw);
                }
                if (gridCell.IsLeadingNorthWest())
                {
                    cellQueue.Add(gridCell.Move(GridCell.Nw));
                    noGoList.Add(GridCell.Se);
                }
                if (gridCell.IsLeadingWest())
                {
                    cellQueue.Add(gridCell.Move(GridCell.W));
                    noGoList.Add(GridCell.E);
                }
                if (gridCell.IsLeadingSouthWest())
                {
                    cellQueue.Add(gridCell.Move(GridCell.Sw));
                    noGoList.Add(GridCell.Ne);
                }
            }
            else if (gridCell.IsSemaphoreLocked())
            {
                if (gridCell.Content == GridCell.ContentType.SemaphoreEast || gridCell.Content == GridCell.ContentType.ShuntingSemaphoreEast)
                {
                    cellQueue.Add(gridCell.Move(GridCell.E));
                    noGoList.Add(GridCell.W);
                }
                else
                {
                    cellQueue.Add(gridCell.Move(GridCell.W));
                    noGoList.Add(GridCell.E);
                }
            }
            else
            {
                throw new InvalidOperationException("Unknown state of gridcell for buldozzing: " + gridCell.Content);
            }

            // Each walker highlights track cells while it follows the first open direction in the
            // order E, NE, SE, NW, W, SW. It stops at the first cell that is not plain track, such
            // as a switch, signal or empty cell, and highlights that cell too as a possible end.
            // The != tests compare array references, which works because noGo is only ever
            // assigned one of the shared GridCell direction arrays.
            for (var i = 0; i < cellQueue.Count; ++i)
            {
                var currentCell = cellQueue[i];
                var noGo = noGoList[i];
                while (currentCell.IsTrack())
                {
                    Highlight(currentCell);
                    if (noGo != GridCell.E && currentCell.IsLeadingEast())
                    {
                        currentCell = currentCell.Move(GridCell.E);
                        noGo = GridCell.W;
                        continue;
                    }
                    if (noGo != GridCell.Ne && currentCell.IsLeadingNorthEast())
                    {
                        currentCell = currentCell.Move(GridCell.Ne);
                        noGo = GridCell.Sw;
                        continue;
                    }
                    if (noGo != GridCell.Se && currentCell.IsLeadingSouthEast())
                    {
                        currentCell = currentCell.Move(GridCell.Se);
                        noGo = GridCell.Nw;
                        continue;
                    }
                    if (noGo != GridCell.Nw && currentCell.IsLeadingNorthWest())
                    {
                        currentCell = currentCell.Move(GridCell.Nw);
                        noGo = GridCell.Se;
                        continue;
                    }
                    if (noGo != GridCell.W && currentCell.IsLeadingWest())
                    {
                        currentCell = currentCell.Move(GridCell.W);
                        noGo = GridCell.E;
                        continue;
                    }
                    if (noGo != GridCell.Sw && currentCell.IsLeadingSouthWest())
                    {
                        currentCell = currentCell.Move(GridCell.Sw);
                        noGo = GridCell.Ne;
                        continue;
                    }
                    break;
                }
                Highlight(currentCell);
            }
        }

        /// <summary>
        /// Recursively follows the track from currentCell toward destination and returns true if it
        /// is reached. Cells are emptied only while the recursion unwinds from a successful walk,
        /// so a branch that fails leaves the grid untouched. The recursion depth equals the number
        /// of cells on the path.
        /// </summary>
        private bool BulldozeTrackCells(GridCell currentCell, GridCell destination, int[] next, int[] noGo)
        {
            if (currentCell == destination)
            {
                // The destination is emptied only when it is an end of track. Other end cells
                // stay, because BulldozeTrack still needs them to locate the board nodes.
                if (destination.EndOfTrack != null)
                {
                    currentCell.SetContent(GridCell.ContentType.Null);
                }
                return true;
            }

            if (next == null)
            {
                return false;
            }

            var target = currentCell.Move(next);
            // Limits the walk to highlighted cells plus the two ends, so branches that were not
            // highlighted are never cleared.
            if (!destinations.Contains(target) && target != bulldozeOrigin && target != destination)
            {
                return false;
            }
            if (noGo != GridCell.E && target.IsLeadingEast())
            {
                next = GridCell.E;
                noGo = GridCell.W;
            }
            else if (noGo != GridCell.Ne && target.IsLeadingNorthEast())
            {
                next = GridCell.Ne;
                noGo = GridCell.Sw;
            }
            else if (noGo != GridCell.Se && target.IsLeadingSouthEast())
            {
                next = GridCell.Se;
                noGo = GridCell.Nw;
            }
            else if (noGo != GridCell.Nw && target.IsLeadingNorthWest())
            {
                next = GridCell.Nw;
                noGo = GridCell.Se;
            }
            else if (noGo != GridCell.W && target.IsLeadingWest())
            {
                next = GridCell.W;
                noGo = GridCell.E;
            }
            else if (noGo != GridCell.Sw && target.IsLeadingSouthWest())
            {
                next = GridCell.Sw;
                noGo = GridCell.Ne;
            }
            else
            {
                next = null;
            }
            var ret = BulldozeTrackCells(target, destination, next, noGo);

            // The start cell is kept when it has no end mark, because it is mid-track or a switch
            // and is cut or removed as a board node below.
            if (ret && !(currentCell == bulldozeOrigin && bulldozeOrigin.EndOfTrack == null))
            {
                currentCell.SetContent(GridCell.ContentType.Null);
            }

            return ret;
        }

        /// <summary>
        /// Clears the grid cells of the chosen stretch, then updates the board model. Each end
        /// becomes a node: a track or emptied cell is split with a temporary non-shunting signal, a
        /// signal is used as it is, and anything else is taken as a switch. The tracks shared by
        /// the two end nodes are removed, and the temporary signals and the end switches are then
        /// removed.
        /// </summary>
        private void BulldozeTrack(GridCell gridCell)
        {
            Debug.LogFormat("Bulldoze: row={0} column={1}", gridCell.Row, gridCell.Column);
            var nextDirections = new List<int[]>();
            var noGoDirections = new List<int[]>();
            if (bulldozeOrigin.IsLeadingEast())
            {
                nextDirections.Add(GridCell.E);
                noGoDirections.Add(GridCell.W);
            }
            if (bulldozeOrigin.IsLeadingNorthEast())
            {
                nextDirections.Add(GridCell.Ne);
                noGoDirections.Add(GridCell.Sw);
            }
            if (bulldozeOrigin.IsLeadingSouthEast())
            {
                nextDirections.Add(GridCell.Se);
                noGoDirections.Add(GridCell.Nw);
            }
            if (bulldozeOrigin.IsLeadingNorthWest())
            {
                nextDirections.Add(GridCell.Nw);
                noGoDirections.Add(GridCell.Se);
            }
            if (bulldozeOrigin.IsLeadingWest())
            {
                nextDirections.Add(GridCell.W);
                noGoDirections.Add(GridCell.E);
            }
            if (bulldozeOrigin.IsLeadingSouthWest())
            {
                nextDirections.Add(GridCell.Sw);
                noGoDirections.Add(GridCell.Ne);
            }

            // Every direction from the start is tried, but only a walk that reaches the clicked
            // cell empties any cells.
            for (var i = 0; i < nextDirections.Count; ++i)
            {
                BulldozeTrackCells(bulldozeOrigin, gridCell, nextDirections[i], noGoDirections[i]);
            }

            // Removing the semaphores, we know for sure that they are there. We wouldn't highlight them otherwise.
            var startPoint = bulldozeOrigin.GetPoint();
            var startCell = GetGridCell(startPoint);
            var endPoint = gridCell.GetPoint();
            var endCell = GetGridCell(endPoint);

            var splitStartWithSemaphore = startCell.IsTrack() || startCell.Content == GridCell.ContentType.Null;
            var splitEndWithSemaphore = endCell.IsTrack() || endCell.Content == GridCell.ContentType.Null;

            Semaphore startSemaphore = null;
            Switch startSwitch = null;
            Semaphore endSemaphore = null;
            Switch endSwitch = null;
            BoardTrack boardTrack;
            if (splitStartWithSemaphore)
            {
                boardTrack = startCell.GetBoardTrack();
                startSemaphore = GameBoard.SplitTrackWithSemaphore(startPoint, boardTrack, false);
            }
            else if (startCell.IsSemaphore())
            {
                startSemaphore = startCell.GetBoardSemaphore().Semaphore;
            }
            else
            {
                startSwitch = startCell.GetBoardSwitch().Switch;
            }

            if (splitEndWithSemaphore)
            {
                // If we have splitted a track with semaphore by clicking on start semaphore earlier, then it will be an issue to click here.
                if (splitStartWithSemaphore && startSemaphore != null)
                {
                    // Splitting at the start may have cut the track into two halves; the end is
                    // split on the East half if that half contains the end point, otherwise on the
                    // West half.
                    if (startSemaphore.East == null || GameBoard.GetTrackPointIndex(((Track)startSemaphore.East).BoardTrack, endPoint) == -1)
                    {
                        boardTrack = ((Track)startSemaphore.West).BoardTrack;
                    }
                    else
                    {
                        boardTrack = ((Track)startSemaphore.East).BoardTrack;
                    }
                }
                else
                {
                    boardTrack = endCell.GetBoardTrack();
                }
                endSemaphore = GameBoard.SplitTrackWithSemaphore(endPoint, boardTrack, false);
            }
            else if (endCell.IsSemaphore())
            {
                endSemaphore = endCell.GetBoardSemaphore().Semaphore;
            }
            else
            {
                endSwitch = endCell.GetBoardSwitch().Switch;
            }
            Track[] tracks;

            // The signal is always passed first to GetCommonTrack, whichever end it came from.
            if (startSemaphore != null && endSemaphore != null)
            {
                tracks = GetCommonTrack(startSemaphore, endSemaphore);
            }
            else if (startSemaphore != null && endSwitch != null)
            {
                tracks = GetCommonTrack(startSemaphore, endSwitch);
            }
            else if (endSemaphore != null && startSwitch != null)
            {
                tracks = GetCommonTrack(endSemaphore, startSwitch);
            }
            else if (startSwitch != null && endSwitch != null)
            {
                tracks = GetCommonTrack(startSwitch, endSwitch);
            }
            else
            {
                throw new InvalidOperationException("This code should not happen.");
            }

            // need to delete the piece of track between the semaphores
            for (int i = 0; i < tracks.Length; ++i)
            {
                GameBoard.RemoveTrack(tracks[i].BoardTrack);
            }

            if (splitStartWithSemaphore)
            {
                RemoveSemaphore(startCell);
            }
            if (splitEndWithSemaphore)
            {
                RemoveSemaphore(endCell); // if it is semaphore
            }
            if (startSwitch != null)
            {
                RemoveSwitch(startCell, startSwitch.BoardSwitch);
            }
            if (endSwitch != null)
            {
                RemoveSwitch(endCell, endSwitch.BoardSwitch);
            }
            
            FinishBulldoze();
        }

        /// <summary>
        /// Removes a switch left at a bulldozed end. With exactly one track on each side, the two
        /// are joined into one and the cell becomes plain track. With one side empty, each
        /// remaining track is cut back or removed. With connections on both sides and more than one
        /// on either side, neither branch runs and the switch stays.
        /// </summary>
        private void RemoveSwitch(GridCell gridCell, BoardSwitch boardSwitch)
        {
            // Only two sides are connected to tracks
            if (boardSwitch.Switch.EastConnections.Count == 1 && boardSwitch.Switch.WestConnections.Count == 1)
            {
                var east = boardSwitch.Switch.EastConnections.First() as Track;
                var west = boardSwitch.Switch.WestConnections.First() as Track;
                // The west track is taken to end at the switch and the east track to start there,
                // so the neighbors are the second-to-last and second points. Each track needs at
                // least two points.
                var westPoint = west.BoardTrack.GridTrackPoints[west.BoardTrack.GridTrackPoints.Count - 2];
                var eastPoint = east.BoardTrack.GridTrackPoints[1];
                GridCell.ContentType newContent;
                if (Math.Abs(eastPoint.y - boardSwitch.Point.y) < 0.1)   // there should be 0, but floats...
                {
                    newContent = GridCell.ContentType.TrackHorizontal;
                }
                else
                {
                    // Example: switch at y 4, west neighbor at y 2, east neighbor at y 5; the rows
                    // differ and 5 > 2, so the cell becomes DiagonalEast.
                    newContent = eastPoint.y > westPoint.y ? GridCell.ContentType.TrackDiagonalEast : GridCell.ContentType.TrackDiagonalWest;
                }
                GameBoard.JoinTracks(east.BoardTrack, west.BoardTrack, boardSwitch.Point);
                GameBoard.RemoveSwitch(boardSwitch);
                gridCell.SetContent(newContent);
            }
            // At least one side has to be connected
            // This situation may arise from bulldozing a semaphore adjacent to switch while placing a track
            else if (boardSwitch.Switch.EastConnections.Count == 0 || boardSwitch.Switch.WestConnections.Count == 0)
            {
                var removedBoardTracks = new List<BoardTrack>();
                foreach (var connection in boardSwitch.Switch.GetConnections())
                {
                    var track = connection as Track;     // should be always
                    var betweenTrackPoints = new List<Vector2>();
                    Vector2 otherPoint;
                    bool isEastToSwitch;
                    // A track whose first point is the switch lies east of it; otherwise the
                    // switch is taken as its last point.
                    if (track.BoardTrack.GridTrackPoints.IndexOf(boardSwitch.Point) == 0)
                    {
                        otherPoint = track.BoardTrack.GridTrackPoints[1];
                        isEastToSwitch = true;
                    }
                    else
                    {
                        otherPoint = track.BoardTrack.GridTrackPoints[track.BoardTrack.GridTrackPoints.Count - 2];
                        isEastToSwitch = false;
                    }
                    var stepToOther = GetDirectionFromPoints(boardSwitch.Point, otherPoint);
                    var newOtherGridCell = gridCell.Move(stepToOther);
                    // If the cell next to the switch is still track, the track is shortened to end
                    // there and marked as an end of track; otherwise it is queued and removed
                    // after the loop, together with the switch.
                    if (newOtherGridCell.IsTrack())
                    {
                        // A neighbor on the east side (E, NE or SE) gets a West-facing open end,
                        // and any other neighbor an East-facing one.
                        var direction = stepToOther.SequenceEqual(GridCell.E) || stepToOther.SequenceEqual(GridCell.Ne) ||
                                        stepToOther.SequenceEqual(GridCell.Se) ? RailroadDirection.West : RailroadDirection.East;
                        CreateEndOfTrack(newOtherGridCell.GetPoint(), track, direction);
                        if (isEastToSwitch)
                        {
                            betweenTrackPoints.Add(newOtherGridCell.GetPoint());
                            // The switch point is replaced by the adjacent cell. Example: points
                            // (3,2), (7,2) with the switch at (3,2) and the next cell (4,2) become
                            // (4,2), (7,2).
                            betweenTrackPoints.AddRange(track.BoardTrack.GridTrackPoints.GetRange(1, track.BoardTrack.GridTrackPoints.Count-1));
                        }
                        else
                        {
                            betweenTrackPoints.AddRange(track.BoardTrack.GridTrackPoints.GetRange(0, track.BoardTrack.GridTrackPoints.Count - 1));
                            betweenTrackPoints.Add(newOtherGridCell.GetPoint());
                        }
                        track.BoardTrack.InitTrack(betweenTrackPoints);
                        track.BoardTrack.Refresh();
                    }
                    else
                    {
                        removedBoardTracks.Add(track.BoardTrack);
                    }
                        
                }
                removedBoardTracks.ForEach(track => GameBoard.RemoveTrack(track));
                GameBoard.RemoveSwitch(boardSwitch);
                gridCell.SetContent(GridCell.ContentType.Null);
            }
        }

        /// <summary>
        /// Uses the first signal's East track when it is the second signal's West. Otherwise it
        /// takes the first signal's West without checking it against the second signal.
        /// </summary>
        private static Track[] GetCommonTrack(Semaphore semaphore, Semaphore semaphore2)
        {
            Track track;
            if (semaphore.East != null && semaphore.East == semaphore2.West)
            {
                track = semaphore.East as Track;
            }
            else
            {
                track = semaphore.West as Track;
            }
            return new[] {track};
        }

        /// <summary>
        /// Picks the signal side whose node the switch is connected to and throws if neither side
        /// is.
        /// </summary>
        private static Track[] GetCommonTrack(Semaphore semaphore, Switch swtch)
        {
            Track track;
            // For the switch it doesn't matter, because the switch is in the bulldoze route and if it wouldn't any semaphore or switch is there, it wouldn't highlight it
            if (swtch.HasConnection(semaphore.East))
            {
                track = semaphore.East as Track;
            }
            else if (swtch.HasConnection(semaphore.West))
            {
                track = semaphore.West as Track;
            }
            else
            {
                throw new InvalidOperationException("Given nodes are not connected.");
            }
            return new[] { track };
        }

        /// <summary>
        /// Returns every node connected to both switches, cast to Track; a node that is not a Track
        /// becomes a null entry.
        /// </summary>
        private static Track[] GetCommonTrack(Switch swtch1, Switch swtch2)
        {
            return swtch1.GetConnections().ToList().Where(swtch2.HasConnection).Select(node => node as Track).ToArray();
        }

        /// <summary>
        /// Walks from the origin one step at a time in a straight line and collects every cell
        /// where a track piece of that slope may end. The walk stops at the grid edge or at a cell
        /// where a new track must end; that cell is tested before stopping, so it can still be
        /// collected. Example: origin (2,1) with steps (0,1) checks (2,2), (2,3) and so on.
        /// </summary>
        private List<GridCell> FindBuildDestinations(int rowStep, int columnStep)
        {
            var row = currentlyBuiltTrack.OrigRow + rowStep;
            var column = currentlyBuiltTrack.OrigColumn + columnStep;
            var result = new List<GridCell>();
            while (true)
            {
                if (row < 0 || column < 0 || row >= cells.Length || column >= cells[row].Length)
                {
                    break; // We are outside of grid!
                }
                if (CanBuildNewTrackTo(cells[row][column], DetermineNewTrackFromSteps(rowStep, columnStep)))
                {
                    result.Add(cells[row][column]);
                }
                if (cells[row][column].NewTrackEndsHere())
                {
                    break; // Something is there
                }
                column += columnStep;
                row += rowStep;
            }

            return result;
        }

        /// <summary>
        /// Out-of-range coordinates return the inactive void cell instead of throwing; cells must
        /// be loaded.
        /// </summary>
        public GridCell GetGridCell(int row, int column)
        {
            if (row < 0 || row >= cells.Length)
            {
                return voidCell;
            }
            if (column < 0 || column >= cells[row].Length)
            {
                return voidCell;
            }

            return cells[row][column];
        }

        public GridCell GetGridCell(Vector2 point)
        {
            // y is the row and x the column; the casts truncate, so (2.9, 1.2) gives row 1, column
            // 2.
            return GetGridCell((int) point.y, (int) point.x);
        }

        /// <summary>
        /// Switching away from Track with a track in progress ends that track first, and switching
        /// away from Bulldoze with a bulldoze in progress ends that bulldoze, the same as a right
        /// click.
        /// </summary>
        public void SetTypeToBuild(TypeToBuild type)
        {
            if (typeToBuild == TypeToBuild.Track && currentlyBuiltTrack != null)
            {
                FinishTrack();
            }
            if (typeToBuild == TypeToBuild.Bulldoze && bulldozeOrigin != null)
            {
                FinishBulldoze();
            }
            typeToBuild = type;
        }

        /// <summary>
        /// Ends only a track in progress; a bulldoze in progress is left as it is.
        /// </summary>
        public void FinishBuild()
        {
            if (currentlyBuiltTrack != null)
            {
                FinishTrack();
            }
        }

        public List<GridCell> GetBuildDestinations()
        {
            // Returns a copy, so callers cannot change the highlighted set.
            return new List<GridCell>(destinations);
        }

        private void Highlight(GridCell gridCell)
        {
            // destinations is a set, so highlighting the same cell twice keeps a single entry.
            destinations.Add(gridCell);
            gridCell.SetColor(GridColors.PossibleBuildColor);
        }

        private void ClearDestinations()
        {
            // Colors are restored before the set is emptied, because after Clear the cells could
            // no longer be reached.
            destinations.ForEach(cell => cell.RefreshColor());
            destinations.Clear();
        }

        /// <summary>
        /// Returns a [row, column] step toward end by dividing the delta by its x length, so the
        /// points must differ in x. Example: (3,2) to (6,5) gives delta (3,3) and a step of [1, 1].
        /// </summary>
        private static int[] GetDirectionFromPoints(Vector2 start, Vector2 end)
        {
            var delta = end - start;
            delta /= Math.Abs(delta.x);
            return new[]{(int)delta.y, (int)delta.x};
        }
    }
}
