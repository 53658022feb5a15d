/*
 * Each cell of the build grid stores its row and column, a content kind, and the character shown
 * in its debug text. The cell passes mouse events to its owning GameGrid along with its
 * coordinates, and asks that grid for neighbouring cells. InitCell must run before any colour,
 * mouse or neighbour call, because it is the only place the grid reference is set. RefreshColor
 * turns the content kind into a colour and a display character. The Can… and PossibleTrackTypes
 * methods decide which track kinds may be laid over the current content.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Game.Board.Build
{
    /// <summary>
    /// SelectionBase makes a click on a child object in the Unity scene view select this cell
    /// object instead.
    /// </summary>
    [SelectionBase]
    public class GridCell : MonoBehaviour
    {
        /// <summary>
        /// Set by InitCell; the neighbour methods treat a higher Column as east.
        /// </summary>
        public int Column;
        /// <summary>
        /// Set by InitCell; the neighbour methods treat a higher Row as north.
        /// </summary>
        public int Row;
        public TextMeshPro DebugText;
        public MeshRenderer MeshRenderer;

        /// <summary>
        /// Null is the empty state that InitCell sets. Symbol keeps whatever character was stored
        /// through OrigSymbol instead of a fixed one.
        /// </summary>
        public enum ContentType
        {
            Wall,
            TrackHorizontal,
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

        public ContentType Content { get; private set; }
        private GameGrid gameGrid;
        /// <summary>
        /// Character last written to the debug text. RefreshColor overwrites it for every content
        /// kind except Symbol and Null, which keep the stored value.
        /// </summary>
        private char origChar;
        /// <summary>
        /// Read through gameGrid on each access, so it cannot be used before InitCell has run.
        /// </summary>
        private GridColors gridColors => gameGrid.GridColors;


        private void Awake()
        {
        }

        /// <summary>
        /// Resets Content to Null but does not repaint the cell or change its text; a later
        /// SetContent or RefreshColor call updates the visuals.
        /// </summary>
        public void InitCell(int row, int column, GameGrid gameGrid)
        {
            Row = row;
            Column = column;
            Content = ContentType.Null;
            this.gameGrid = gameGrid;
        }

        /// <summary>
        /// Repaints on every call, even when the new content equals the old.
        /// </summary>
        public void SetContent(ContentType c)
        {
            Content = c;
            RefreshColor();
        }

        public void MouseEnter()
        {
            gameGrid.CellMouseEnter(this, Row, Column);
        }

        public void MouseExit()
        {
            gameGrid.CellMouseExit(this, Row, Column);
        }

        public void MouseClicked()
        {
            gameGrid.CellMouseUpAsButton(this, Row, Column);
        }

        /// <summary>
        /// Unlike the other mouse handlers, only the cell itself is passed on, not its coordinates.
        /// </summary>
        public void MouseRightClicked()
        {
            gameGrid.CellMouseUpRightButton(this);
        }

        /// <summary>
        /// Picks a colour and a display character for the current Content, then applies both. For
        /// example, TrackDiagonalWest gives TrackColor and a backslash, and that backslash is also
        /// what GetSymbol returns afterwards.
        /// </summary>
        public void RefreshColor()
        {
            Color col;
            // The space is only an initial value; every branch of the switch assigns its own
            // character.
            char _origChar = ' ';

            switch (Content)
            {
                case ContentType.Wall:
                    col = gridColors.WallColor;
                    _origChar = '#';
                    break;
                case ContentType.TrackHorizontal:
                    col = gridColors.TrackColor;
                    _origChar = '-';
                    break;
                case ContentType.TrackDiagonalWest:
                    col = gridColors.TrackColor;
                    _origChar = '\\';
                    break;
                case ContentType.TrackDiagonalEast:
                    col = gridColors.TrackColor;
                    _origChar = '/';
                    break;
                case ContentType.TrackVertical:
                    col = gridColors.TrackColor;
                    _origChar = '|';
                    break;
                case ContentType.SemaphoreEast:
                    col = Color.cyan;
                    _origChar = '>';
                    break;
                case ContentType.SemaphoreWest:
                    col = Color.cyan;
                    _origChar = '<';
                    break;
                case ContentType.Switch1:
                    col = Color.magenta;
                    _origChar = '↘';
                    break;
                case ContentType.Switch2:
                    col = Color.magenta;
                    _origChar = '⤡';
                    break;
                case ContentType.Switch3:
                    col = Color.magenta;
                    _origChar = '↗';
                    break;
                case ContentType.Switch4:
                    col = Color.magenta;
                    _origChar = '⤢';
                    break;
                case ContentType.Switch5:
                    col = Color.magenta;
                    _origChar = '↖';
                    break;
                case ContentType.Switch6:
                    col = Color.magenta;
                    _origChar = '↙';
                    break;
                case ContentType.Switch7:
                    col = Color.magenta;
                    _origChar = '⤬';
                    break;
                case ContentType.Switch8:
                    col = Color.magenta;
                    _origChar = '↢';
                    break;
                case ContentType.Switch9:
                    col = Color.magenta;
                    _origChar = '↣';
                    break;
                case ContentType.TrackStation:
                    col = gridColors.DefaultColor;
                    _origChar = '_';
                    break;
                case ContentType.ShuntingSemaphoreWest:
                    col = Color.cyan;
                    _origChar = '(';
                    break;
                case ContentType.ShuntingSemaphoreEast:
                    col = Color.cyan;
                    _origChar = ')';
                    break;
                case ContentType.Symbol:
                    col = Color.blue;
                    // Symbol cells are blue and show the character given earlier through
                    // OrigSymbol.
                    _origChar = origChar;
                    break;
                // Null reaches this branch: it keeps the stored character and takes the default
                // colour.
                default:
                    _origChar = origChar;
                    col = gridColors.DefaultColor;
                    break;
            }

            // Stored back so that GetSymbol reports the character from the latest refresh.
            origChar = _origChar;
            DebugText.SetText($"{_origChar}");
            SetColor(col);
        }

        public char GetSymbol()
        {
            return origChar;
        }

        /// <summary>
        /// Renderer.material gives this renderer its own material instance, so colouring one cell
        /// leaves other cells that share the original material unchanged.
        /// </summary>
        public void SetColor(Color c)
        {
            MeshRenderer.material.color = c;
        }

        /// <summary>
        /// True for the four plain track kinds and the four semaphore kinds. Walls, empty cells,
        /// stations, switches and symbols are all false.
        /// </summary>
        public bool CanBuildTrackFromThere()
        {
            return Content == ContentType.TrackHorizontal ||
                   Content == ContentType.TrackDiagonalEast ||
                   Content == ContentType.TrackDiagonalWest ||
                   Content == ContentType.TrackVertical ||
                   Content == ContentType.SemaphoreEast ||
                   Content == ContentType.SemaphoreWest ||
                   Content == ContentType.ShuntingSemaphoreEast ||
                   Content == ContentType.ShuntingSemaphoreWest;
        }

        /// <summary>
        /// Only horizontal track or an existing main semaphore qualifies; shunting semaphores are
        /// not included.
        /// </summary>
        public bool CanBuildSemaphoreThere()
        {
            return Content == ContentType.TrackHorizontal || Content == ContentType.SemaphoreEast ||
                   Content == ContentType.SemaphoreWest;
        }

        /// <summary>
        /// Decides whether a piece of newContent may be placed on this cell while drawing from
        /// fromColumn. An empty cell always accepts. Any content not handled below, such as
        /// vertical track, station, wall, switch or symbol, refuses.
        /// </summary>
        public bool CanBuildNewTrackHere(ContentType newContent, int fromRow, int fromColumn, bool firstPart)
        {
            if (Content == ContentType.TrackHorizontal)
            {
                if (newContent == ContentType.TrackHorizontal)
                {
                    // When firstPart is set, existing horizontal track is only crossed if the cell
                    // is more than one column away. For example, at column 5 drawing from column 4
                    // gives |5-4|=1, so the result is false; drawing from column 3 gives true.
                    return !firstPart || Mathf.Abs(Column - fromColumn) > 1;
                }

                if (newContent == ContentType.TrackDiagonalEast || newContent == ContentType.TrackDiagonalWest)
                {
                    return true;
                }
            }
            else if (Content == ContentType.TrackDiagonalEast || Content == ContentType.TrackDiagonalWest)
            {
                // The same one-column distance rule applies before checking that only horizontal
                // track may be laid over a diagonal.
                if (firstPart && Mathf.Abs(Column - fromColumn) <= 1) return false;
                return newContent == ContentType.TrackHorizontal;
            }
            else if (Content == ContentType.SemaphoreEast || Content == ContentType.SemaphoreWest ||
                     Content == ContentType.ShuntingSemaphoreEast || Content == ContentType.ShuntingSemaphoreWest)
            {
                if (firstPart && Mathf.Abs(Column - fromColumn) <= 1) return false;
                return newContent == ContentType.TrackHorizontal;
            }
            else if (Content == ContentType.Null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any non-empty content stops a new track here, walls included.
        /// </summary>
        public bool NewTrackEndsHere()
        {
            return Content != ContentType.Null;
        }

        /// <summary>
        /// Returns a new set on each call. Diagonals and semaphores allow only horizontal track;
        /// every other content, Null and Wall included, offers both diagonals and horizontal.
        /// </summary>
        public HashSet<ContentType> PossibleTrackTypes()
        {
            HashSet<ContentType> set = new HashSet<ContentType>();

            switch (Content)
            {
                case ContentType.TrackDiagonalWest:
                case ContentType.TrackDiagonalEast:
                    set.Add(ContentType.TrackHorizontal);
                    break;
                case ContentType.SemaphoreEast:
                case ContentType.SemaphoreWest:
                case ContentType.ShuntingSemaphoreEast:
                case ContentType.ShuntingSemaphoreWest:
                    set.Add(ContentType.TrackHorizontal);
                    break;
                default:
                    set.Add(ContentType.TrackDiagonalEast);
                    set.Add(ContentType.TrackDiagonalWest);
                    set.Add(ContentType.TrackHorizontal);
                    break;
            }

            return set;
        }

        /// <summary>
        /// Stores the character without repainting. It appears only after the next RefreshColor,
        /// and only if Content is then Symbol or Null.
        /// </summary>
        public void OrigSymbol(char c)
        {
            origChar = c;
        }

        /// <summary>
        /// The neighbour lookup is left to GameGrid.GetGridCell.
        /// </summary>
        public GridCell MoveEast()
        {
            return gameGrid.GetGridCell(Row, Column + 1);
        }

        public GridCell MoveWest()
        {
            return gameGrid.GetGridCell(Row, Column - 1);
        }

        /// <summary>
        /// South means one row lower, so Row - 1; north uses Row + 1.
        /// </summary>
        public GridCell MoveSouthEast()
        {
            return gameGrid.GetGridCell(Row - 1, Column + 1);
        }

        public GridCell MoveSouthWest()
        {
            return gameGrid.GetGridCell(Row - 1, Column - 1);
        }

        public GridCell MoveNorthEast()
        {
            return gameGrid.GetGridCell(Row + 1, Column + 1);
        }

        public GridCell MoveNorthWest()
        {
            return gameGrid.GetGridCell(Row + 1, Column - 1);
        }
    }
}
