/*
 * Traces one track through a character grid of the level. Starting from a cell, it steps cell by
 * cell in a direction, and each track character it meets keeps or turns that direction until it
 * reaches a node character, a blank or an unknown character. Points are recorded as (column, row)
 * only where the direction changes and at the end, which gives the bends of the track. Along the
 * way it notes the last station letter, the last digit, how many '=' cells were crossed and
 * whether a '×' was reached diagonally. The whole walk runs inside From, so the results are ready
 * when it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Board
{
    public class LookupTrackBuilder
    {
        public enum Direction { None, E, Se, Ne, N, S }

        /// <summary>
        /// Compared at the top of each loop pass so a point is added only when the direction
        /// changes. Starting at None makes sure the first cell is recorded.
        /// </summary>
        private Direction lastDirection;

        private readonly List<Vector2> points = new List<Vector2>();

        public char NodeName { get; private set; }
        public int TrackNumber { get; private set; }
        public int AutoBlockCount { get; private set; }
        public bool XCross { get; private set; }

        private int row;
        private int column;
        private readonly char[][] level;
        /// <summary>
        /// When true, a blank or end-of-line stops the walk at once, without adding a final point
        /// or looking for a diagonal continuation.
        /// </summary>
        private readonly bool strict;

        /// <summary>
        /// Becomes true once a '_' or a digit has been passed, and decides whether a later station
        /// letter is treated as '_' or as '='.
        /// </summary>
        private bool station;

        private LookupTrackBuilder(char[][] level, int row, int column, Direction direction, bool strict)
        {
            this.row = row;
            this.column = column;
            this.level = level;
            this.strict = strict;

            lastDirection = Direction.None;
            AutoBlockCount = 0;

            Move(direction);
        }

        public static LookupTrackBuilder From(char[][] level, int row, int column, Direction direction, bool strict = false)
        {
            return new LookupTrackBuilder(level, row, column, direction, strict);
        }

        /// <summary>
        /// Skips the point if it equals the last one, so a bend recorded just before a stop is not
        /// doubled.
        /// </summary>
        private void AddPoint()
        {
            Vector2 newPoint = new Vector2(column, row);
            if (points.Count == 0 || points.Last() != newPoint)
            {
                points.Add(newPoint);
            }
        }

        /// <summary>
        /// Each pass looks at the next cell in the current direction without moving. Track
        /// characters step onto it and continue; node characters step onto it, record it and stop.
        /// Example on row "α--β" from column 0 going E: (0,0) is recorded first, both '-' are
        /// crossed, then 'β' is entered and (3,0) is recorded, giving two points.
        /// </summary>
        private void Move(Direction direction)
        {
            while (true)
            {
                if (lastDirection != direction) AddPoint();

                lastDirection = direction;

                char ch = NextCharAt(direction);

                // Before any '_', a station letter counts as an auto-block '='; after it, as a
                // plain '_'. Either way it becomes NodeName.
                if (GameBoard.IsStationIndication(ch))
                {
                    if (station)
                    {
                        NodeName = ch;
                        ch = '_';
                    }
                    else
                    {
                        NodeName = ch;
                        ch = '=';
                    }
                }
                else if ('0' <= ch && ch <= '9')
                {
                    // The digit is stored as TrackNumber and then handled as '_', which also sets
                    // station.
                    TrackNumber = ch - '0';
                    ch = '_';
                }

                switch (ch)
                {
                    case 'α':
                    case 'β':
                    case 'γ':
                    case 'δ':
                    case 'ε':
                    case 'ζ':
                    case 'η':
                    case 'θ':
                    case 'ι':
                    case 'κ':
                    case '(':
                    case ')':
                    case '*':
                    case '<':
                    case '>':
                    case '~':
                    {
                        Step(direction);
                        AddPoint();

                        return;
                    }
                    // A '×' ends the walk like a node, but marks XCross only when entered on a
                    // diagonal.
                    case '×':
                    {
                        Step(direction);
                        AddPoint();
                        if (direction == Direction.Se || direction == Direction.Ne)
                        {
                            XCross = true;
                        }

                        return;
                    }

                    case '/':
                    {
                        Step(direction);

                        direction = Direction.Ne;
                        continue;
                    }

                    case '\\':
                    {
                        Step(direction);

                        direction = Direction.Se;
                        continue;
                    }

                    case '_':
                    {
                        station = true;
                        Step(direction);

                        direction = Direction.E;
                        continue;
                    }

                    case '-':
                    {
                        Step(direction);

                        direction = Direction.E;
                        continue;
                    }

                    // Coming from Ne or N the track continues N; from E, Se or S it continues S.
                    case '|':
                    {
                        Step(direction);

                        direction = direction == Direction.Ne || direction == Direction.N
                            ? Direction.N
                            : Direction.S;
                        continue;
                    }

                    case '\t':
                    case '\n':
                    case '\r':
                    {
                        // Looks diagonally from the current cell without stepping. A matching
                        // character turns the walk that way, and the loop top records the turn at
                        // the current cell; otherwise the current cell becomes the last point.
                        if (strict) break;
                        if (NextCharAt(Direction.Ne) == 'α'
                            || NextCharAt(Direction.Ne) == 'θ'
                            || NextCharAt(Direction.Ne) == 'ι'
                            || NextCharAt(Direction.Ne) == 'κ'
                            || NextCharAt(Direction.Ne) == '/')
                        {
                            direction = Direction.Ne;
                            continue;
                        }

                        if (NextCharAt(Direction.Se) == 'β'
                            || NextCharAt(Direction.Se) == 'ε'
                            || NextCharAt(Direction.Se) == 'ζ'
                            || NextCharAt(Direction.Se) == 'η'
                            || NextCharAt(Direction.Se) == '\\')
                        {
                            direction = Direction.Se;
                            continue;
                        }

                        AddPoint();
                        return;
                    }
                    // '\0' and ' ' get the same diagonal check. This also covers cells outside the
                    // grid, since NextCharAt reports them as ' '.
                    case '\0':
                    case ' ':
                    {
                        if (strict) break;
                        if (NextCharAt(Direction.Ne) == 'α'
                            || NextCharAt(Direction.Ne) == 'θ'
                            || NextCharAt(Direction.Ne) == 'ι'
                            || NextCharAt(Direction.Ne) == 'κ'
                            || NextCharAt(Direction.Ne) == '/')
                        {
                            direction = Direction.Ne;
                            continue;
                        }

                        if (NextCharAt(Direction.Se) == 'β'
                            || NextCharAt(Direction.Se) == 'ε'
                            || NextCharAt(Direction.Se) == 'ζ'
                            || NextCharAt(Direction.Se) == 'η'
                            || NextCharAt(Direction.Se) == '\\')
                        {
                            direction = Direction.Se;
                            continue;
                        }

                        AddPoint();
                        return;
                    }

                    case '=':
                    {
                        // Each '=' passed raises AutoBlockCount by one, for example "==" gives 2.
                        AutoBlockCount++;
                        Step(direction);

                        direction = Direction.E;
                        continue;
                    }
                }

                // Reached for any other character, or for blanks in strict mode; the walk stops
                // without adding the current cell.
                break;
            }
        }

        private void Step(Direction direction)
        {
            row = NextRow(direction);
            column = NextColumn(direction);
        }

        /// <summary>
        /// Out-of-range cells, including cells past the end of a shorter jagged row, read as ' ',
        /// so the walk never indexes outside the grid.
        /// </summary>
        private char NextCharAt(Direction direction)
        {
            int nextRow = NextRow(direction);
            int nextColumn = NextColumn(direction);

            if (this.level.Length <= nextRow || nextColumn < 0 || nextRow < 0 || this.level[nextRow].Length <= nextColumn)
            {
                return ' ';
            }

            return this.level[nextRow][nextColumn];
        }

        /// <summary>
        /// Going N or Ne adds one to the row and going S or Se subtracts one. None throws
        /// ArgumentOutOfRangeException, so From must not be given Direction.None.
        /// </summary>
        private int NextRow(Direction direction)
        {
            switch (direction)
            {
                case Direction.E:
                {
                    return row;
                }
                case Direction.Ne:
                case Direction.N:
                {
                    return row + 1;
                }
                case Direction.Se:
                case Direction.S:
                {
                    return row - 1;
                }
                case Direction.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// Every direction except N and S moves one column right, so a walk never goes back west.
        /// </summary>
        private int NextColumn(Direction direction)
        {
            switch (direction)
            {
                case Direction.E:
                {
                    return column + 1;
                }
                case Direction.Ne:
                {
                    return column + 1;
                }
                case Direction.Se:
                {
                    return column + 1;
                }
                case Direction.N:
                case Direction.S:
                {
                    return column;
                }
                case Direction.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }


        /// <summary>
        /// Returns the builder's own list, not a copy.
        /// </summary>
        public List<Vector2> GetPoints()
        {
            return points;
        }
    }
}
