/*
 * Traces one track through a character-grid level, starting from a given cell and following track
 * glyphs until it reaches an end glyph, a blank cell or the edge of the grid. Along the way it
 * records a point at each change of direction and at a closing glyph. It also picks up a station
 * letter, a one-digit track number, a count of '=' cells and an X-crossing flag. All tracing runs
 * inside the constructor reached through From, so afterwards only GetPoints and the read-only
 * properties are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Board
{
    internal class LookupTrackBuilder
    {
        /// <summary>
        /// E steps one column right; Ne and Se also step one column right while moving the row up
        /// or down by one; N and S change only the row. None serves only as the starting value of
        /// lastDirection, and the index helpers throw if given it.
        /// </summary>
        public enum Direction
        {
            None,
            E, Se, Ne, N, S
        }
        
        /// <summary>
        /// Starts as None, so the first pass of Move differs from any real direction and records
        /// the starting cell as the first point.
        /// </summary>
        private Direction lastDirection;
        private int row, column;
        
        private readonly char[][] level;
        
        /// <summary>
        /// Points are stored as (column, row), so the Vector2's x is the grid column and its y is
        /// the row.
        /// </summary>
        private readonly List<Vector2> points = new List<Vector2>();
        public char StationName { get; private set; }
        public int TrackNumber { get; private set; }
        public int AutoBlock { get; private set; }
        public bool XCross { get; private set; }

        /// <summary>
        /// The x argument becomes the row index and y becomes the column, matching the
        /// level[row][column] indexing used in NextCharAt.
        /// </summary>
        public static LookupTrackBuilder From(char[][] level, int x, int y, Direction direction)
        {
            return new LookupTrackBuilder(level, x, y, direction);
        }
        
        private LookupTrackBuilder(char[][] level, int row, int column, Direction direction)
        {
            this.row = row;
            this.column = column;
            this.level = level;
            
            lastDirection = Direction.None;
            AutoBlock = 0;
            Move(direction);
        }

        private void AddPoint()
        {
            points.Add(new Vector2(column, row));
        }

        /// <summary>
        /// Each pass peeks at the next cell in the current direction, moves onto it, and picks the
        /// new direction from the glyph found there. Example: starting at row 2, column 0 heading
        /// E, where row 2 reads "--/", the trace records (0,2), moves over the two '-' cells, turns
        /// to Ne on '/', and records (2,2) on the next pass because the direction has changed.
        /// </summary>
        private void Move(Direction direction)
        {
            while (true)
            {
                // A point is added only when the direction changes, so a straight run contributes
                // only its first cell.
                if (lastDirection != direction)
                {
                    AddPoint();
                }
                lastDirection = direction;
                
                var nextChar = NextCharAt(direction);
                
                // A letter or digit is treated as plain track after its value is stored, and a
                // later one overwrites an earlier one.
                if (char.IsLetter(nextChar))
                {
                    StationName = nextChar;
                    nextChar = '_';
                }
                else if (char.IsDigit(nextChar))
                {
                    // Only a single character is read, so the track number is 0 to 9.
                    TrackNumber = nextChar - '0';
                    nextChar = '_';
                }
                
                switch (nextChar)
                {
                    // These glyphs end the track: the trace steps onto the glyph, records that
                    // cell as the last point and stops.
                    case '(':
                    case ')':
                    case '↖':
                    case '↗':
                    case '↘':
                    case '↙':
                    case '<':
                    case '>':
                    case '~':
                    case '⤡':
                    case '⤢':
                        MadeMove(direction);
                        AddPoint();
                        return;
                    case '⤬':
                        MadeMove(direction);
                        AddPoint();
                        // The crossing glyph sets XCross only when it is reached diagonally;
                        // reaching it heading E ends the trace without setting the flag.
                        if (direction == Direction.Se || direction == Direction.Ne)
                        {
                            XCross = true;
                        }
                        return;
                    case '/':
                        MadeMove(direction);
                        direction = Direction.Ne;
                        continue;
                    case '\\':
                        MadeMove(direction);
                        direction = Direction.Se;
                        continue;
                    case '-':
                    case '_':
                        MadeMove(direction);
                        direction = Direction.E;
                        continue;
                    case '|':
                        MadeMove(direction);
                        // A vertical bar keeps an upward trace (Ne or N) going N, and turns every
                        // other arrival, including E and Se, to S.
                        direction = (direction == Direction.Ne || direction == Direction.N ? Direction.N : Direction.S);
                        continue;
                    // Blank cells and cells outside the grid (reported as ' ') may still lead on
                    // diagonally. The code checks the cell up-right first, then the cell
                    // down-right. If either holds a matching glyph, it turns without moving, and
                    // the next pass steps onto that glyph.
                    case '\0':
                    case ' ':
                    case '\n':
                    case '\r':
                    case '\t':
                        if (NextCharAt(Direction.Ne) == '↙' || NextCharAt(Direction.Ne) == '⤢' || NextCharAt(Direction.Ne) == '/')
                        {
                            direction = Direction.Ne;
                            continue;
                        }
                        if (NextCharAt(Direction.Se) == '↖' || NextCharAt(Direction.Se) == '⤡' || NextCharAt(Direction.Se) == '\\')
                        {
                            direction = Direction.Se;
                            continue;
                        }
                        // No diagonal continuation was found, so the trace ends at the current
                        // cell. Any glyph not listed in the switch ends it the same way.
                        break;
                    case '=':
                        // Each '=' cell adds one to AutoBlock and is otherwise crossed like
                        // straight east-running track.
                        AutoBlock++;
                        MadeMove(direction);
                        direction = Direction.E;
                        continue;
                }
                
                break;
            }
        }

        private void MadeMove(Direction direction)
        {
            row = GetIndexX(direction);
            column = GetIndexY(direction);
        }

        /// <summary>
        /// A peek outside the grid returns ' ', so edges behave like blank cells. Each row's own
        /// length is checked, so rows of different lengths are handled.
        /// </summary>
        private char NextCharAt(Direction direction)
        {
            var moveX = GetIndexX(direction);
            var moveY = GetIndexY(direction);
            
            return level.Length <= moveX || moveY < 0 || moveX < 0 || level[moveX].Length <= moveY ? ' ' : level[moveX][moveY];
        }
        
        /// <summary>
        /// Despite its name, this returns the row index of the neighbouring cell, with N-ward
        /// directions increasing the row.
        /// </summary>
        private int GetIndexX(Direction direction)
        {
            switch (direction)
            {
                case Direction.E:
                    return row;
                case Direction.Ne:
                case Direction.N:
                    return row + 1;
                case Direction.Se:
                case Direction.S:
                    return row - 1;
                case Direction.None:
                default:
                    throw new ArgumentOutOfRangeException("direction", direction, null);
            }
        }
        
        /// <summary>
        /// Returns the neighbouring column index: one to the right for E, Ne and Se, unchanged for
        /// N and S.
        /// </summary>
        private int GetIndexY(Direction direction)
        {
            switch (direction)
            {
                case Direction.E:
                    return column + 1;
                case Direction.Ne:
                    return column + 1;
                case Direction.Se:
                    return column + 1;
                case Direction.N:
                case Direction.S:
                    return column;
                case Direction.None:
                default:
                    throw new ArgumentOutOfRangeException("direction", direction, null);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by a caller show up in this builder.
        /// </summary>
        public List<Vector2> GetPoints()
        {
            return points;
        }
    }
}
