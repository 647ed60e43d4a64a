/*
 * Each instance is one cell of a build grid. It stores its row, column and placed content, shows
 * that content as a material color plus a recorded symbol, and answers track-layout questions for
 * the builder. InitCell has to run before anything else, because neighbour lookups (Move,
 * MoveTowards, HasConnection) and colors all go through the stored GameGrid. Connectivity is
 * worked out on each call rather than stored: HasConnection looks at the neighbour at one of six
 * row/column offsets and asks whether that neighbour's content leads back toward this cell, and
 * the bendpoint and IsLeading checks call one another to decide that. Board objects on a cell are
 * found by a physics overlap at the cell's scaled position, not by a held reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board.Build
{
    [SelectionBase]
    public class GridCell : MonoBehaviour
    {
        /// <summary>
        /// RefreshColor gives most values their own symbol; TrackTemporalHorizontal has no case
        /// there and falls through to the default branch, keeping the stored origChar.
        /// </summary>
        public enum ContentType
        {
            Wall,
            TrackHorizontal,
            TrackTemporalHorizontal,
            TrackVertical,
            TrackDiagonalWest,
            TrackDiagonalEast,
            TrackStation,
            SemaphoreEast,
            SemaphoreWest,
            ShuntingSemaphoreEast,
            ShuntingSemaphoreWest,
            Null,
            Switch1,
            Switch2,
            Switch3,
            Switch4,
            Switch5,
            Switch6,
            Switch7,
            Switch8,
            Switch9,
            Symbol
        }

        /// <summary>
        /// Offsets are {row delta, column delta}, applied by Move as Row + dir[0], Column + dir[1].
        /// East is column +1 and the "north" pairs raise the row, so Ne from (2,3) lands on (3,4).
        /// HasConnection matches offsets by value with SequenceEqual, so an equal new array behaves
        /// like these fields.
        /// </summary>
        public static readonly int[] E = { 0, 1 };
        public static readonly int[] W = { 0, -1 };
        public static readonly int[] Ne = { 1, 1 };
        public static readonly int[] Nw = { 1, -1 };
        public static readonly int[] Se = { -1, 1 };
        public static readonly int[] Sw = { -1, -1 };

        public ContentType Content;
        public int Column;
        public int Row;
        /// <summary>
        /// Null leaves both horizontal sides open; East makes CanTrackGoEast pass and
        /// CanTrackGoWest fail, and West does the reverse. SetContent clears it when content
        /// becomes Null, and CanBuildNewTrackHere rejects approaches from the side opposite the
        /// stored end.
        /// </summary>
        public RailroadDirection? EndOfTrack;

        //Public because of visual debugging.
        public TextMeshPro DebugText;

        public MeshRenderer MeshRenderer;
        private GameGrid gameGrid;
        private GridColors gridColors => gameGrid.GridColors;
        /// <summary>
        /// Symbol returned by GetSymbol; set directly by SetOrigSymbol and rewritten by every
        /// RefreshColor.
        /// </summary>
        private char origChar;

        private void Awake()
        {
            DebugText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Content is reset to Null without calling RefreshColor, and EndOfTrack is left as it was,
        /// so the material keeps its previous color until SetContent or RefreshColor runs.
        /// </summary>
        public void InitCell(int row, int column, GameGrid gameGrid)
        {
            this.Row = row;
            this.Column = column;
            this.Content = ContentType.Null;
            this.gameGrid = gameGrid;
        }

        /// <summary>
        /// A cell set to Null also loses EndOfTrack, so it carries no stale end direction; every
        /// content change then recolors and re-records the symbol.
        /// </summary>
        public void SetContent(ContentType c)
        {
            Content = c;
            
            if (Content == ContentType.Null)
                EndOfTrack = null;

            RefreshColor();
        }

        /// <summary>
        /// The four mouse handlers only pass this cell to GameGrid, which decides what hover, exit,
        /// left click and right click do.
        /// </summary>
        public void MouseEnter()
        {
            gameGrid.CellMouseEnter(this);
        }

        public void MouseExit()
        {
            gameGrid.CellMouseExit(this);
        }

        public void MouseClicked()
        {
            gameGrid.CellMouseUpAsButton(this);
        }

        public void MouseRightClicked()
        {
            gameGrid.CellMouseUpRightButton(this);
        }

        /// <summary>
        /// Maps Content to a display symbol, stores it as origChar and colors the material. For
        /// Symbol, and for any content without its own case, the symbol is the origChar already
        /// stored, so SetOrigSymbol must run before SetContent for that character to survive the
        /// refresh.
        /// </summary>
        public void RefreshColor()
        {
            Color color;
            var symbol = ' ';
            switch (Content)
            {
                case ContentType.Wall:
                    color = gridColors.WallColor;
                    symbol = '#';
                    break;
                case ContentType.TrackHorizontal:
                    color = gridColors.TrackColor;
                    symbol = '-';
                    break;
                case ContentType.TrackDiagonalWest:
                    color = gridColors.TrackColor;
                    symbol = '\\';
                    break;
                case ContentType.TrackDiagonalEast:
                    color = gridColors.TrackColor;
                    symbol = '/';
                    break;
                case ContentType.TrackVertical:
                    color = gridColors.TrackColor;
                    symbol = '|';
                    break;
                case ContentType.SemaphoreEast:
                    color = Color.cyan;
                    symbol = '>';
                    break;
                case ContentType.SemaphoreWest:
                    color = Color.cyan;
                    symbol = '<';
                    break;
                case ContentType.Switch1:
                    color = Color.magenta;
                    symbol = 'δ';
                    break;
                case ContentType.Switch2:
                    color = Color.magenta;
                    symbol = 'ε';
                    break;
                case ContentType.Switch3:
                    color = Color.magenta;
                    symbol = 'γ';
                    break;
                case ContentType.Switch4:
                    color = Color.magenta;
                    symbol = 'θ';
                    break;
                case ContentType.Switch5:
                    color = Color.magenta;
                    symbol = 'β';
                    break;
                case ContentType.Switch6:
                    color = Color.magenta;
                    symbol = 'α';
                    break;
                case ContentType.Switch7:
                    color = Color.magenta;
                    symbol = '×';
                    break;
                case ContentType.Switch8:
                    color = Color.magenta;
                    symbol = '↢';
                    break;
                case ContentType.Switch9:
                    color = Color.magenta;
                    symbol = '↣';
                    break;
                case ContentType.TrackStation:
                    color = gridColors.DefaultColor;
                    symbol = '_';
                    break;
                case ContentType.ShuntingSemaphoreWest:
                    color = Color.cyan;
                    symbol = '(';
                    break;
                case ContentType.ShuntingSemaphoreEast:
                    color = Color.cyan;
                    symbol = ')';
                    break;
                case ContentType.Symbol:
                    color = Color.blue;
                    symbol = origChar;
                    break;
                // Null assigns no color here; this compiles only because the assignment after the
                // switch always sets it.
                case ContentType.Null:
                    symbol = ' ';
                    break;
                default:
                    symbol = origChar;
                    color = gridColors.DefaultColor;
                    break;
            }

            // origChar is overwritten on every refresh, so the default and Symbol branches keep
            // whatever SetOrigSymbol last stored, and Null clears it to a space.
            origChar = symbol;
            // The color picked in the switch is replaced here. The material therefore ends up
            // WallColor for Wall and DefaultColor for every other content, semaphores and switches
            // included.
            color = Content == ContentType.Wall
                ? gridColors.WallColor
                : gridColors.DefaultColor;

            SetColor(color);
        }

        public char GetSymbol()
        {
            return origChar;
        }

        public void SetColor(Color c)
        {
            MeshRenderer.material.color = c;
        }

        /// <summary>
        /// True for the four plain track kinds and all four semaphore kinds; switches, stations,
        /// walls, symbols and Null cells never start a new track.
        /// </summary>
        public bool CanBuildTrackFromThere()
        {
            return
                Content == ContentType.TrackHorizontal ||
                Content == ContentType.TrackDiagonalEast ||
                Content == ContentType.TrackDiagonalWest ||
                Content == ContentType.TrackVertical ||
                Content == ContentType.SemaphoreEast ||
                Content == ContentType.SemaphoreWest ||
                Content == ContentType.ShuntingSemaphoreEast ||
                Content == ContentType.ShuntingSemaphoreWest;
        }

        /// <summary>
        /// Only a plain horizontal track or an existing semaphore qualifies; vertical and diagonal
        /// tracks, switches and empty cells never do.
        /// </summary>
        public bool CanBuildSemaphoreThere()
        {
            return
                // There can be no Semaphore on the bendpoint of a diagonal track.
                (Content == ContentType.TrackHorizontal && !IsFromDiagonalEastBendpoint() &&
                 !IsFromDiagonalWestBendpoint()) ||
                Content == ContentType.SemaphoreEast ||
                Content == ContentType.SemaphoreWest ||
                Content == ContentType.ShuntingSemaphoreEast ||
                Content == ContentType.ShuntingSemaphoreWest;
        }

        /// <summary>
        /// Decides whether newContent may be laid on this cell when arriving from column
        /// fromColumn. The end-of-track test runs first, before any content rule. Example: with
        /// EndOfTrack East at column 5, a build from column 3 (3 &lt; 5) returns false whatever the
        /// content.
        /// </summary>
        public bool CanBuildNewTrackHere(ContentType newContent, int fromRow, int fromColumn, bool firstPart)
        {
            // Assumed that the from direction to this direction are going the same way.
            if (
                (EndOfTrack == RailroadDirection.East && fromColumn < Column) ||
                (EndOfTrack == RailroadDirection.West && fromColumn > Column)
            ) return false;

            // A horizontal cell accepts a horizontal or either diagonal piece, which is how a
            // horizontal run turns into a diagonal.
            if (Content == ContentType.TrackHorizontal)
                return
                    newContent == ContentType.TrackDiagonalEast ||
                    newContent == ContentType.TrackDiagonalWest ||
                    newContent == ContentType.TrackHorizontal;

            // A diagonal-east cell accepts a crossing diagonal-west piece only where it starts
            // from horizontal track (nothing joined on its south-west), and only when approached
            // from the east (fromColumn > Column).
            if (Content == ContentType.TrackDiagonalEast)
                return
                    newContent == ContentType.TrackHorizontal ||
                    (newContent == ContentType.TrackDiagonalWest && IsFromHorizontalToDiagonalEastBendpoint() &&
                     fromColumn > Column);

            if (Content == ContentType.TrackDiagonalWest)
                return
                    newContent == ContentType.TrackHorizontal ||
                    (newContent == ContentType.TrackDiagonalEast && IsFromHorizontalToDiagonalWestBendpoint() &&
                     fromColumn > Column);

            // Semaphores can only be continued with horizontal track.
            if (Content == ContentType.SemaphoreEast ||
                Content == ContentType.SemaphoreWest ||
                Content == ContentType.ShuntingSemaphoreEast ||
                Content == ContentType.ShuntingSemaphoreWest)
                return newContent == ContentType.TrackHorizontal;

            // If there is no content, any content possible.
            if (Content == ContentType.Null)
                return true;

            // Walls, vertical track, stations, switches, symbols and temporal track refuse every
            // new piece.
            return false;
        }

        /// <summary>
        /// Checks if this cell's content can be destroyed by the bulldozer.
        /// </summary>
        /// <returns></returns>
        public bool CanBulldozeFromThere()
        {
            // Walls, stations, symbols, temporal track and empty cells are not bulldozable by this
            // test.
            return IsSemaphore() || IsTrack() || IsSwitch();
        }

        /// <summary>
        /// Checks if this cell is occupied by a content.
        /// </summary>
        /// <returns></returns>
        public bool NewTrackEndsHere()
        {
            return Content != ContentType.Null;
        }

        /// <summary>
        /// Lists the offsets into which a new track may still extend from this cell; AddDir drops
        /// each candidate whose neighbour already connects back. Semaphores offer only E and W, and
        /// diagonals offer their two diagonal neighbours plus E or W as EndOfTrack allows.
        /// Switches, vertical track and all other contents yield an empty list.
        /// </summary>
        public List<int[]> PossibleTrackDirections()
        {
            var result = new List<int[]>();
            if (Content == ContentType.SemaphoreEast ||
                Content == ContentType.ShuntingSemaphoreEast ||
                Content == ContentType.SemaphoreWest ||
                Content == ContentType.ShuntingSemaphoreWest)
            {
                AddDir(result, E);
                AddDir(result, W);
            }

            if (Content == ContentType.TrackDiagonalWest)
            {
                AddDir(result, Nw);
                AddDir(result, Se);
                if (CanTrackGoEast())
                    AddDir(result, E);

                if (CanTrackGoWest())
                    AddDir(result, W);
            }

            if (Content == ContentType.TrackDiagonalEast)
            {
                AddDir(result, Sw);
                AddDir(result, Ne);
                if (CanTrackGoEast())
                    AddDir(result, E);

                if (CanTrackGoWest())
                    AddDir(result, W);
            }

            // East side: Ne is withheld when a diagonal-west track already arrives from Nw, and Se
            // when a diagonal-east track arrives from Sw, so a bend cell does not fan out
            // diagonally again. The west side always offers W, Nw and Sw when allowed.
            if (Content == ContentType.TrackHorizontal)
            {
                if (CanTrackGoEast())
                {
                    AddDir(result, E);
                    if (!IsFromDiagonalWestBendpoint())
                        AddDir(result, Ne);

                    if (!IsFromDiagonalEastBendpoint())
                        AddDir(result, Se);
                }

                if (CanTrackGoWest())
                {
                    AddDir(result, W);
                    AddDir(result, Nw);
                    AddDir(result, Sw);
                }
            }

            return result;
        }

        /// <summary>
        /// An unset EndOfTrack places no restriction in either direction.
        /// </summary>
        private bool CanTrackGoEast()
        {
            return !EndOfTrack.HasValue || EndOfTrack == RailroadDirection.East;
        }

        private bool CanTrackGoWest()
        {
            return !EndOfTrack.HasValue || EndOfTrack == RailroadDirection.West;
        }

        /// <summary>
        /// Directions that are already joined are skipped, so only free sides are offered.
        /// </summary>
        private void AddDir(ICollection<int[]> result, int[] dir)
        {
            if (HasConnection(dir)) return;
            result.Add(dir);
        }

        public void SetOrigSymbol(char c)
        {
            origChar = c;
        }

        /// <summary>
        /// Returns whatever GameGrid.GetGridCell gives for the offset coordinates; no bounds are
        /// checked here.
        /// </summary>
        public GridCell Move(int[] dir)
        {
            return gameGrid.GetGridCell(Row + dir[0], Column + dir[1]);
        }

        /// <summary>
        /// Steps at most one cell on each axis toward the target, moving diagonally when both
        /// coordinates differ. Example: from (2,5) toward (7,3), r = 1 and c = -1, giving (3,4). A
        /// target equal to this cell yields this cell's own coordinates.
        /// </summary>
        public GridCell MoveTowards(int row, int column)
        {
            int r = row == Row ? 0 : row > Row ? 1 : -1;
            int c = column == Column ? 0 : column > Column ? 1 : -1;
            return gameGrid.GetGridCell(Row + r, Column + c);
        }

        public bool HasWestConnection()
        {
            return HasConnection(W);
        }

        public bool HasEastConnection()
        {
            return HasConnection(E);
        }

        public bool HasNorthEastConnection()
        {
            return HasConnection(Ne);
        }

        public bool HasNorthWestConnection()
        {
            return HasConnection(Nw);
        }

        public bool HasSouthEastConnection()
        {
            return HasConnection(Se);
        }

        public bool HasSouthWestConnection()
        {
            return HasConnection(Sw);
        }

        /// <summary>
        /// A connection exists when the neighbour at dir leads back toward this cell: looking W
        /// needs the west neighbour to lead east, looking Ne needs it to lead south-west, and so
        /// on. Example: a horizontal cell at (2,4) whose neighbour at (2,3) is horizontal with no
        /// EndOfTrack connects west, because that neighbour's IsLeadingEast is true.
        /// </summary>
        private bool HasConnection(int[] dir)
        {
            var other = Move(dir);
            // End-of-track veto: a neighbour marked West never connects when it lies east of this
            // cell (E, Ne, Se), and one marked East never connects when it lies west (W, Nw, Sw),
            // whatever its content.
            if (other.EndOfTrack != null)
            {
                if (other.EndOfTrack == RailroadDirection.West)
                {
                    if (dir.SequenceEqual(E) || dir.SequenceEqual(Ne) || dir.SequenceEqual(Se))
                        return false;
                }

                if (other.EndOfTrack == RailroadDirection.East)
                {
                    if (dir.SequenceEqual(W) || dir.SequenceEqual(Nw) || dir.SequenceEqual(Sw))
                        return false;
                }
            }

            if (dir.SequenceEqual(W))
                return other.IsLeadingEast();


            if (dir.SequenceEqual(E))
                return other.IsLeadingWest();

            if (dir.SequenceEqual(Ne))
                return other.IsLeadingSouthWest();

            if (dir.SequenceEqual(Nw))
                return other.IsLeadingSouthEast();

            if (dir.SequenceEqual(Sw))
                return other.IsLeadingNorthEast();

            if (dir.SequenceEqual(Se))
                return other.IsLeadingNorthWest();

            // Reached only for an offset whose values match none of the six fields, such as {1, 0}
            // or {0, 0}.
            throw new InvalidOperationException("This should not happed.");
        }

        /// <summary>
        /// A diagonal-east cell leads south-west unless it starts from horizontal track. A
        /// horizontal cell entered by a diagonal from the south-west also counts, because that
        /// diagonal continues through its south-west side.
        /// </summary>
        public bool IsLeadingSouthWest()
        {
            return (Content == ContentType.TrackDiagonalEast && !IsFromHorizontalToDiagonalEastBendpoint()) ||
                   Content == ContentType.Switch6 ||
                   Content == ContentType.Switch4 ||
                   Content == ContentType.Switch7 ||
                   Content == ContentType.Switch9 ||
                   IsFromDiagonalEastBendpoint();
        }

        /// <summary>
        /// Each switch has a fixed set of exits spread over the IsLeading methods. For example,
        /// Switch7 appears in all four diagonal checks, and Switch1 in the east, west and
        /// south-east checks.
        /// </summary>
        public bool IsLeadingSouthEast()
        {
            return Content == ContentType.TrackDiagonalWest ||
                   Content == ContentType.Switch1 ||
                   Content == ContentType.Switch2 ||
                   Content == ContentType.Switch7 ||
                   Content == ContentType.Switch8;
        }

        /// <summary>
        /// Semaphore cells lead east only when the BoardSemaphore found here has a non-null East
        /// link, so each such test runs a physics lookup. Switch2 and Switch4 lead east only when
        /// nothing joins them from the west; that test asks the west neighbour in turn, so a row of
        /// these switches is walked westward. A horizontal cell with EndOfTrack East is not
        /// counted.
        /// </summary>
        public bool IsLeadingEast()
        {
            return
                (Content == ContentType.TrackHorizontal &&
                 EndOfTrack != RailroadDirection.East) ||
                Content == ContentType.TrackTemporalHorizontal ||
                (Content == ContentType.SemaphoreEast && GetBoardSemaphore().Semaphore.East != null) ||
                (Content == ContentType.SemaphoreWest && GetBoardSemaphore().Semaphore.East != null) ||
                (Content == ContentType.ShuntingSemaphoreEast && GetBoardSemaphore().Semaphore.East != null) ||
                (Content == ContentType.ShuntingSemaphoreWest && GetBoardSemaphore().Semaphore.East != null) ||
                Content == ContentType.Switch1 ||
                Content == ContentType.Switch3 ||
                Content == ContentType.Switch5 ||
                Content == ContentType.Switch6 ||
                Content == ContentType.Switch9 ||
                (Content == ContentType.Switch2 && !HasWestConnection()) ||
                (Content == ContentType.Switch4 && !HasWestConnection());
        }

        /// <summary>
        /// Unlike the east test, a horizontal cell that is a bend from a diagonal does not lead
        /// west. A diagonal cell with its lower-west or upper-west side unjoined counts as leading
        /// west instead. Switch8, not Switch9, is the one-way west exit here.
        /// </summary>
        public bool IsLeadingWest()
        {
            return
                (Content == ContentType.TrackHorizontal &&
                 !IsFromDiagonalEastBendpoint() &&
                 !IsFromDiagonalWestBendpoint() &&
                 EndOfTrack != RailroadDirection.West) ||
                Content == ContentType.TrackTemporalHorizontal ||
                (Content == ContentType.SemaphoreEast && GetBoardSemaphore().Semaphore.West != null) ||
                (Content == ContentType.SemaphoreWest && GetBoardSemaphore().Semaphore.West != null) ||
                (Content == ContentType.ShuntingSemaphoreEast && GetBoardSemaphore().Semaphore.West != null) ||
                (Content == ContentType.ShuntingSemaphoreWest && GetBoardSemaphore().Semaphore.West != null) ||
                Content == ContentType.Switch1 ||
                Content == ContentType.Switch3 ||
                Content == ContentType.Switch5 ||
                Content == ContentType.Switch6 ||
                Content == ContentType.Switch8 ||
                (Content == ContentType.Switch2 && !HasEastConnection()) ||
                (Content == ContentType.Switch4 && !HasEastConnection()) ||
                IsFromHorizontalToDiagonalEastBendpoint() ||
                IsFromHorizontalToDiagonalWestBendpoint();
        }

        /// <summary>
        /// Every diagonal-east cell leads north-east, with no bendpoint exception, unlike the
        /// south-west test.
        /// </summary>
        public bool IsLeadingNorthEast()
        {
            return
                Content == ContentType.TrackDiagonalEast ||
                Content == ContentType.Switch3 ||
                Content == ContentType.Switch4 ||
                Content == ContentType.Switch7 ||
                Content == ContentType.Switch8;
        }


        public bool IsLeadingNorthWest()
        {
            return
                (Content == ContentType.TrackDiagonalWest && !IsFromHorizontalToDiagonalWestBendpoint()) ||
                Content == ContentType.Switch2 ||
                Content == ContentType.Switch5 ||
                Content == ContentType.Switch7 ||
                Content == ContentType.Switch9 ||
                IsFromDiagonalWestBendpoint();
        }

        /// <summary>
        /// True for a horizontal cell entered by a diagonal from the south-west rather than by
        /// track from the west. Example: horizontal at (2,4), DiagonalEast at (1,3) and an empty
        /// (2,3) gives true.
        /// </summary>
        public bool IsFromDiagonalEastBendpoint()
        {
            return Content == ContentType.TrackHorizontal && HasSouthWestConnection() && !HasWestConnection();
        }

        public bool IsFromDiagonalWestBendpoint()
        {
            return Content == ContentType.TrackHorizontal && HasNorthWestConnection() && !HasWestConnection();
        }

        /// <summary>
        /// A diagonal-east cell with nothing joined on its south-west. IsLeadingWest then treats it
        /// as leading west, and IsLeadingSouthWest as not leading south-west.
        /// </summary>
        public bool IsFromHorizontalToDiagonalEastBendpoint()
        {
            return
                Content == ContentType.TrackDiagonalEast &&
                !HasSouthWestConnection();
        }

        public bool IsFromHorizontalToDiagonalWestBendpoint()
        {
            return
                Content == ContentType.TrackDiagonalWest &&
                !HasNorthWestConnection();
        }

        /// <summary>
        /// Temporal horizontal track and stations are not counted, so CanBulldozeFromThere also
        /// ignores them.
        /// </summary>
        public bool IsTrack()
        {
            return
                Content == ContentType.TrackHorizontal ||
                Content == ContentType.TrackDiagonalEast ||
                Content == ContentType.TrackDiagonalWest ||
                Content == ContentType.TrackVertical;
        }

        public bool IsSwitch()
        {
            return
                Content == ContentType.Switch1 ||
                Content == ContentType.Switch2 ||
                Content == ContentType.Switch3 ||
                Content == ContentType.Switch4 ||
                Content == ContentType.Switch5 ||
                Content == ContentType.Switch6 ||
                Content == ContentType.Switch7 ||
                Content == ContentType.Switch8 ||
                Content == ContentType.Switch9;
        }

        public bool IsSemaphore()
        {
            return
                Content == ContentType.SemaphoreEast ||
                Content == ContentType.SemaphoreWest ||
                Content == ContentType.ShuntingSemaphoreEast ||
                Content == ContentType.ShuntingSemaphoreWest;
        }

        /// <summary>
        /// Returns false when no BoardSemaphore overlaps the cell.
        /// </summary>
        public bool IsSemaphoreLocked()
        {
            var boardSemaphore = GetBoardSemaphore();
            return boardSemaphore != null && boardSemaphore.Semaphore.Locked;
        }

        /// <summary>
        /// The point is built as (x = Column, y = Row), the same order GetPoint returns and
        /// GameBoard.ScalePoint receives.
        /// </summary>
        public BoardTrack GetBoardTrack()
        {
            return GetObject<BoardTrack>(new Vector2(Column, Row));
        }

        public BoardSemaphore GetBoardSemaphore()
        {
            return GetObject<BoardSemaphore>(new Vector2(Column, Row));
        }

        public BoardSwitch GetBoardSwitch()
        {
            return GetObject<BoardSwitch>(new Vector2(Column, Row));
        }

        public Vector2 GetPoint()
        {
            return new Vector2(Column, Row);
        }

        /// <summary>
        /// Finds a T on any collider within 0.5 units of the scaled point, also searching each
        /// collider's parents, and returns default (null for classes) when none matches. If several
        /// match, the first in OverlapSphere's result order is returned; that order is not sorted
        /// here.
        /// </summary>
        public static T GetObject<T>(Vector2 point, float elevation = 0)
        {
            var pos = GameBoard.ScalePoint(point, elevation);
            var hitColliders = Physics.OverlapSphere(pos, 0.5f);
            var items =
                hitColliders
                    .Select(hit => hit.GetComponentInParent<T>())
                    .Where(obj => obj != null)
                    .ToList();

            if (items.Count == 0)
                return default;

            return items.First();
        }
    }
}
