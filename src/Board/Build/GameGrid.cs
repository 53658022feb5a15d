/*
 * Turns level text into a grid of clickable cells and lets the player edit the railroad on it by
 * building track or placing, turning and removing semaphores. LoadLevel creates one GridCell per
 * level character, UpdateLevel decodes each character into a content type, and LevelData reads the
 * symbols back out. Mouse callbacks from the cells drive the editing, with typeToBuild choosing
 * whether a left click works on track or on semaphores. A track build is a small state machine:
 * StartTrack creates a NewTrack and highlights the reachable cells. Each BuildTrack then either
 * bends the track and highlights again, or finishes it and wires both ends into GameBoard. The
 * in-progress track, the highlighted destinations and the externally set TrackClicked and
 * SemaphoreClicked fields are shared by every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board.Build
{
    public partial class GameGrid : MonoBehaviour
    {
        /// <summary>
        /// Chooses what a left click on a cell does: start or extend a track, or place or turn a
        /// semaphore. Right clicks also branch on it.
        /// </summary>
        public enum TypeToBuild
        {
            Track, Semaphore
        }

        /// <summary>
        /// Supplies the highlight color for hovered cells and the color for cells a track under
        /// construction may reach.
        /// </summary>
        public GridColors GridColors;
        /// <summary>
        /// Instantiated once per grid position, plus once more for the hidden out-of-range cell.
        /// </summary>
        public GridCell GridCellPrefab;
        /// <summary>
        /// Each new track takes a pooled instance of this prefab as its visual, parented under
        /// GameBoard.
        /// </summary>
        public BoardTrack BoardTrackPrefab;
        
        /// <summary>
        /// Railroad model that receives switch and semaphore splits and keeps the endpoint registry
        /// used to join tracks.
        /// </summary>
        public GameBoard GameBoard;

        /// <summary>
        /// Indexed [row][column]; each row has MaxColumns cells. It stays null until the first
        /// LoadLevel, so LevelData and GetGridCell must not run before that.
        /// </summary>
        private GridCell[][] cells;

        /// <summary>
        /// Cells currently marked as valid track destinations. Clicks are accepted only on these
        /// while a track is being built, and CellMouseExit uses the set to restore their color.
        /// </summary>
        private readonly HashSet<GridCell> buildDestinations = new HashSet<GridCell>();
        /// <summary>
        /// Non-null only between StartTrack and the end or cancelling of a build.
        /// </summary>
        private NewTrack currentlyBuiltTrack;
        /// <summary>
        /// Inactive cell that GetGridCell returns for coordinates outside the grid, so neighbour
        /// lookups get a cell rather than an index error.
        /// </summary>
        private GridCell voidCell;

        /// <summary>
        /// Starts as Track, the enum's first value, until SetTypeToBuild changes it.
        /// </summary>
        private TypeToBuild typeToBuild;

        /// <summary>
        /// These two fields are only read here. A non-free allocation on either blocks building,
        /// and TrackClicked names the track to split at a track's start and end points.
        /// </summary>
        public BoardTrack TrackClicked;
        public BoardSemaphore SemaphoreClicked;

        /// <summary>
        /// State of one track under construction. It holds the cell and grid coordinates where the
        /// current straight segment starts, every bend point as (column, row), and the pooled
        /// visual, which is redrawn from the full point list each time a point is added.
        /// </summary>
        private class NewTrack
        {
            /// <summary>
            /// Records the first point and the track that was clicked there; that track may be
            /// null.
            /// </summary>
            public NewTrack(GridCell origin, int origRow, int origColumn, BoardTrack newBoardTrack, [CanBeNullAttribute] BoardTrack trackClicked)
            {
                Origin = origin;
                OrigRow = origRow;
                OrigColumn = origColumn;
                NewBoardTrack = newBoardTrack;

                // Points are stored as x = column, y = row, matching the coordinates GameBoard
                // uses.
                var vector2 = new Vector2(origColumn, origRow);
                AddPoint(vector2);
                // Only the start and finish points get an entry here, and Dictionary.Add throws if
                // the same point is added twice.
                TracksForBendpoints.Add(vector2, trackClicked);
            }
            /// <summary>
            /// Kept sorted by x after every insert, so First() is the westernmost point and Last()
            /// the easternmost. Points sharing a column have no guaranteed order, because List.Sort
            /// is not stable.
            /// </summary>
            public readonly List<Vector2> Bendpoints = new List<Vector2>();
            public int OrigRow { get; private set; }
            public int OrigColumn { get; private set; }
            public GridCell Origin { get; private set; }
            public BoardTrack NewBoardTrack { get; private set; }
            public readonly Dictionary<Vector2, BoardTrack> TracksForBendpoints = new Dictionary<Vector2, BoardTrack>();
            /// <summary>
            /// Null during the first segment. After a bend it limits which rays the next segment
            /// may follow, and it tells the cell whether the origin is a fresh start.
            /// </summary>
            public RailroadDirection? Direction;

            private void RefreshBoardTrack()
            {
                NewBoardTrack.InitTrack(Bendpoints);
                NewBoardTrack.Refresh();
            }

            /// <summary>
            /// The bend cell becomes the origin of the next straight segment, so later destination
            /// searches and step calculations measure from it.
            /// </summary>
            public void ContinueTrack(GridCell cell, int row, int column, RailroadDirection direction)
            {
                Origin = cell;
                OrigRow = row;
                OrigColumn = column;
                Direction = direction;
                AddPoint(new Vector2(column, row));
            }

            /// <summary>
            /// Adds the end point and records the track clicked there, which BuildTrack splits if
            /// no endpoint exists at that point.
            /// </summary>
            public void FinishTrack(Vector2 vector2, [CanBeNullAttribute] BoardTrack trackClicked)
            {
                AddPoint(vector2);
                TracksForBendpoints.Add(vector2, trackClicked);
            }

            /// <summary>
            /// The sort and redraw happen on every point, so the visual always shows the points
            /// ordered by column.
            /// </summary>
            private void AddPoint(Vector2 point)
            {
                Debug.Log("Adding point to track: " + point);
                Bendpoints.Add(point);
                Bendpoints.Sort((v1, v2) => v1.x.CompareTo(v2.x));
                RefreshBoardTrack();
            }
        }

        /// <summary>
        /// Rebuilds the grid for a new level. Cells sit 96 units apart in local X/Z, with column on
        /// X and row on Z; for example, row 2, column 3 lands at (288, 0, 192).
        /// </summary>
        public void LoadLevel(LevelData levelData)
        {
            // The cells of the level loaded before leave with it, so they catch no clicks.
            if (cells != null)
            {
                cells.ForEach(row => row.ForEach(cell => Destroy(cell.gameObject)));
                Destroy(voidCell.gameObject);
            }

            // The grid is rectangular: LevelRows rows, each MaxColumns wide, whatever the lengths
            // of the level's lines.
            cells = new GridCell[levelData.LevelRows][];
            for (int row = 0; row < levelData.LevelRows; row++)
            {
                cells[row] = new GridCell[levelData.MaxColumns];
                for (int col = 0; col < levelData.MaxColumns; col++)
                {
                    var newGridCell = Instantiate(GridCellPrefab, transform);
                    newGridCell.InitCell(row, col, this);
                    newGridCell.transform.localPosition = new Vector3(col * 96, 0, row * 96);
                    cells[row][col] = newGridCell;
                }
            }

            // Given coordinates (0, 0) but kept inactive, so it is never seen or clicked.
            voidCell = Instantiate(GridCellPrefab, transform);
            voidCell.InitCell(0, 0, this);
            voidCell.gameObject.SetActive(false);

            // The grid stays hidden after loading until Show is called.
            gameObject.SetActive(false);
            // cells is non-null by now, so UpdateLevel does not call back into LoadLevel.
            UpdateLevel(levelData);
        }

        /// <summary>
        /// Redecodes every cell from levelData without rebuilding objects. levelData must not be
        /// larger than the grid already built, and each row needs MaxColumns characters; otherwise
        /// indexing fails.
        /// </summary>
        public void UpdateLevel(LevelData levelData)
        {
            // On the first call LoadLevel builds the grid and applies the symbols itself; the loop
            // below then applies the same symbols again.
            if (cells == null)
            {
                LoadLevel(levelData);
            }
            for (int row = 0; row < levelData.LevelRows; row++)
            {
                for (int col = 0; col < levelData.MaxColumns; col++)
                {
                    var type = DetermineContent(levelData.Level[row][col]);
                    var cell = cells[row][col];
                    // The cell keeps the raw character as well as the decoded type; LevelData
                    // later reads a symbol back through GetSymbol.
                    cell.OrigSymbol(levelData.Level[row][col]);
                    cell.SetContent(type);
                }
            }
        }

        /// <summary>
        /// Returns the grid's current symbols in the same [row][column] shape as cells. It throws
        /// if no level has been loaded, because cells is null then.
        /// </summary>
        public char[][] LevelData()
        {
            var result = new char[cells.Length][];
            for (int row = 0; row < cells.Length; row++)
            {
                result[row] = new char[cells[row].Length];
                for (int col = 0; col < cells[row].Length; col++)
                {
                    result[row][col] = cells[row][col].GetSymbol();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps one level character to a cell content type. Whitespace and '\0' mean an empty cell,
        /// and any unlisted character becomes Symbol; for example, 'A' gives Symbol and ' ' gives
        /// Null. No character decodes to TrackVertical, so vertical track only comes from building.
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
                case '↘':
                    return GridCell.ContentType.Switch1;
                case '⤡':
                    return GridCell.ContentType.Switch2;
                case '↗':
                    return GridCell.ContentType.Switch3;
                case '⤢':
                    return GridCell.ContentType.Switch4;
                case '↖':
                    return GridCell.ContentType.Switch5;
                case '↙':
                    return GridCell.ContentType.Switch6;
                case '⤬':
                    return GridCell.ContentType.Switch7;
                case '↢':
                    return GridCell.ContentType.Switch8;
                case '↣':
                    return GridCell.ContentType.Switch9;
                
                case '\n':
                case '\r':
                case '\0':
                case '\t':
                case ' ':
                    return GridCell.ContentType.Null;
            }

            return GridCell.ContentType.Symbol;
        }

        /// <summary>
        /// Does nothing before the first level is loaded.
        /// </summary>
        public void Hide()
        {
            if (cells == null)
            {
                return;
            }

            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// While a track is in progress only its highlighted destinations light up; otherwise a
        /// cell lights up if the current mode could start a track or place a semaphore there. Each
        /// Can… check first tests typeToBuild, so at most one of them can pass.
        /// </summary>
        public void CellMouseEnter(GridCell gridCell, int row, int column)
        {
            var makeHighlight = false;
            
            if (currentlyBuiltTrack != null)
            {
                if (buildDestinations.Contains(gridCell))
                {
                    makeHighlight = true;
                }
            }
            else
            {
                if (CanBuildTrackFrom(gridCell))
                {
                    makeHighlight = true;
                }
                else if (CanBuildSemaphoreFrom(gridCell))
                {
                    makeHighlight = true;
                }
            }

            if (makeHighlight)
            {
                gridCell.SetColor(GridColors.HighlighColor);
            }
        }

        /// <summary>
        /// A destination goes back to the destination color rather than its normal color. Re-adding
        /// it to the set changes nothing.
        /// </summary>
        public void CellMouseExit(GridCell gridCell, int row, int column)
        {
            if (buildDestinations.Contains(gridCell))
            {
                Highlight(gridCell);
            }
            else
            {
                gridCell.RefreshColor();
            }
        }

        /// <summary>
        /// In Track mode the first valid click starts a track and later clicks count only on
        /// highlighted destinations. In Semaphore mode the click places or turns a semaphore.
        /// </summary>
        public void CellMouseUpAsButton(GridCell gridCell, int row, int column)
        {
            if (typeToBuild == TypeToBuild.Track)
            {
                if (currentlyBuiltTrack == null)
                {
                    if (CanBuildTrackFrom(gridCell))
                    {
                        StartTrack(gridCell, row, column);
                    }
                }
                else
                {
                    if (buildDestinations.Contains(gridCell))
                    {
                        BuildTrack(gridCell, row, column);
                    }
                }
            }
            else
            {
                if (CanBuildSemaphoreFrom(gridCell))
                {
                    PlaceSemaphore(gridCell, row, column);
                }
            }
        }

        /// <summary>
        /// Both selections are optional: a null one is skipped, so with nothing clicked this
        /// returns true. An allocated selection, meaning any state other than Free, blocks every
        /// build.
        /// </summary>
        private bool IsSelectedFree()
        {
            if (SemaphoreClicked != null)
            {
                if (SemaphoreClicked.Semaphore.AllocationState != Node.State.Free)
                {
                    return false;
                }
            }

            if (TrackClicked != null)
            {
                if (TrackClicked.Track.AllocationState != Node.State.Free)
                {
                    Debug.Log("Not free track");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only in Track mode, with the selection free and the cell allowing a track to start
        /// there.
        /// </summary>
        private bool CanBuildTrackFrom(GridCell gridCell)
        {
            if (typeToBuild != TypeToBuild.Track)
            {
                return false;
            }

            if (!IsSelectedFree())
            {
                return false;
            }
            
            return gridCell.CanBuildTrackFromThere();
        }

        /// <summary>
        /// True only in Semaphore mode, with the selection free and the cell accepting a semaphore.
        /// </summary>
        private bool CanBuildSemaphoreFrom(GridCell gridCell)
        {
            if (typeToBuild != TypeToBuild.Semaphore)
            {
                return false;
            }


            if (!IsSelectedFree())
            {
                return false;
            }
            
            return gridCell.CanBuildSemaphoreThere();
        }

        /// <summary>
        /// Asks the cell whether a segment of newContent may end there, measured from the current
        /// segment's origin. The last argument is true only for the first segment, before any bend.
        /// </summary>
        private bool CanBuildNewTrackTo(GridCell gridCell, GridCell.ContentType newContent)
        {
            if (typeToBuild != TypeToBuild.Track)
            {
                return false;
            }

            if (!IsSelectedFree())
            {
                return false;
            }
            
            // Needs a track in progress, since it reads currentlyBuiltTrack without a null check.
            return gridCell.CanBuildNewTrackHere(newContent, currentlyBuiltTrack.OrigRow, currentlyBuiltTrack.OrigColumn,
                currentlyBuiltTrack.Direction == null);
        }

        /// <summary>
        /// A plain horizontal track is split in the model at (column, row), and the cell becomes an
        /// east-facing semaphore. Clicking an existing semaphore flips its direction in both the
        /// model and the cell. Each case needs the matching clicked object and throws without it,
        /// and any other cell content throws.
        /// </summary>
        private void PlaceSemaphore(GridCell gridCell, int row, int column)
        {
            switch (gridCell.Content)
            {
                case GridCell.ContentType.TrackHorizontal:
                    if (TrackClicked == null)
                    {
                        throw new InvalidOperationException("No track clicked when placing semaphore.");
                    }

                    GameBoard.SplitTrackWithSemaphore(new Vector2(column, row), TrackClicked);
                    gridCell.SetContent(GridCell.ContentType.SemaphoreEast);

                    break;

                case GridCell.ContentType.SemaphoreEast:
                if (SemaphoreClicked == null)
                {
                    throw new InvalidOperationException("No semaphore clicked when changing semaphore.");
                }
                    SemaphoreClicked.Semaphore.Direction = RailroadDirection.West;
                    gridCell.SetContent(GridCell.ContentType.SemaphoreWest);
                    break;
                    
                case GridCell.ContentType.SemaphoreWest:
                if (SemaphoreClicked == null)
                {
                    throw new InvalidOperationException("No semaphore clicked when changing semaphore.");
                }
                    SemaphoreClicked.Semaphore.Direction = RailroadDirection.East;
                    gridCell.SetContent(GridCell.ContentType.SemaphoreEast);
                    break;

                default:
                    throw new InvalidOperationException("Cannot build semaphore here");
            }
        }

        /// <summary>
        /// Undoes PlaceSemaphore: the eastern track takes the western track's points and western
        /// node, and the western track and the semaphore leave the board.
        /// </summary>
        private void RemoveSemaphore(GridCell gridCell)
        {
            // The cell's endpoint is expected to hold a semaphore, with tracks on both sides.
            var point = new Vector2(gridCell.Column, gridCell.Row);
            var semaphore = GameBoard.Endpoints.GetEndpoint(point).Semaphore;
            // These casts throw InvalidCastException if either neighbour of the semaphore is not a
            // Track.
            var westernTrack = (Track) semaphore.West;
            var easternTrack = (Track) semaphore.East;
            var westNode = westernTrack.West;

            var points = new List<Vector2>(westernTrack.BoardTrack.GridTrackPoints);
            // Skip(1) drops the eastern track's first point, the semaphore point the western list
            // already ends with. For example, west (1,2),(4,2) and east (4,2),(7,2) merge to
            // (1,2),(4,2),(7,2).
            points.AddRange(easternTrack.BoardTrack.GridTrackPoints.Skip(1));
            GameBoard.Endpoints.RemoveEndpoint(point);
            westernTrack.BoardTrack.Clear();
            semaphore.BoardSemaphore.Clear();

            // The eastern track takes over the western track's slot on the node further west, so
            // the chain stays connected.
            easternTrack.West = westNode;
            if (westNode != null)
            {
                westNode.RemoveEast(westernTrack);
                westNode.AddEast(easternTrack);
            }

            // The eastern track is redrawn over the merged points and renamed from its new first
            // and last coordinates.
            easternTrack.BoardTrack.InitTrack(points);
            easternTrack.SetName(points.First().x, points.First().y, points.Last().x, points.Last().y);
            easternTrack.BoardTrack.Refresh();
            gridCell.SetContent(GridCell.ContentType.TrackHorizontal);
        }

        /// <summary>
        /// In Track mode a right click cancels the build: it clears the highlights and drops the
        /// in-progress state, leaving cells already converted as they are. In Semaphore mode it
        /// removes a semaphore under the cursor and ignores other cells.
        /// </summary>
        public void CellMouseUpRightButton(GridCell cell)
        {
            if (typeToBuild == TypeToBuild.Track)
            {
                StopTrackBuild();
                currentlyBuiltTrack = null;
                return;
            }

            if (typeToBuild == TypeToBuild.Semaphore)
            {
                if (cell.Content == GridCell.ContentType.SemaphoreWest ||
                    cell.Content == GridCell.ContentType.SemaphoreEast)
                {
                    RemoveSemaphore(cell);
                    return;
                }
            }
        }

        /// <summary>
        /// Creates the model Track bound to a pooled visual and records the clicked cell as the
        /// origin. It then highlights every cell the first segment can reach.
        /// </summary>
        private void StartTrack(GridCell gridCell, int row, int column)
        {
            Debug.LogFormat("Starting track: row={0} column={1}", row, column);

            var boardTrack = BoardTrackPrefab.GetPooledInstance<BoardTrack>();
            boardTrack.transform.SetParent(GameBoard.transform);

            var newTrack = ScriptableObject.CreateInstance<Track>();
            newTrack.InitTrack(null, boardTrack);
            
            
            // TrackClicked at this moment becomes the track mapped to the start point, which
            // BuildTrack splits later if no endpoint exists there.
            currentlyBuiltTrack = new NewTrack(gridCell, row, column, boardTrack, TrackClicked);
            UpdatePossibleBuildDestination(gridCell.PossibleTrackTypes());
            newTrack.Active = true;
        }
        
        /// <summary>
        /// Callers must clear the old highlights first. This only moves the origin and adds the new
        /// destinations from the bend cell.
        /// </summary>
        private void ContinueTrack(GridCell gridCell, int row, int column, RailroadDirection direction)
        {
            Debug.LogFormat("Continue track: row={0} column={1}", row, column);
            
            currentlyBuiltTrack.ContinueTrack(gridCell, row, column, direction);
            UpdatePossibleBuildDestination(gridCell.PossibleTrackTypes());
        }

        /// <summary>
        /// Fills cells from the destination back toward the segment origin. Each step points from
        /// the destination to the origin: origin (row 5, col 2) and destination (row 3, col 4) give
        /// rowStep +1 and columnStep -1, writing (3,4) and (4,3) and stopping at (5,2).
        /// Destinations come from straight or diagonal rays, so the walk reaches the origin
        /// exactly.
        /// </summary>
        private void BuildTrack(GridCell gridCell, int destRow, int destColumn)
        {
            int rowStep;
            if (destRow == currentlyBuiltTrack.OrigRow)
            {
                rowStep = 0;
            }
            else if (destRow < currentlyBuiltTrack.OrigRow)
            {
                rowStep = 1;
            }
            else
            {
                rowStep = -1;
            }

            int columnStep;
            if (destColumn == currentlyBuiltTrack.OrigColumn)
            {
                columnStep = 0;
            }
            else if (destColumn < currentlyBuiltTrack.OrigColumn)
            {
                columnStep = 1;
            }
            else
            {
                columnStep = -1;
            }

            // Only happens when the destination is the origin itself.
            if (rowStep == 0 && columnStep == 0)
            {
                throw new Exception("Something really bad in the universe.");
            }

            var row = destRow;
            var column = destColumn;

            // Step signs flip consistently between this walk and the outward search, so both
            // produce the same track type.
            var newContent = DetermineNewTrackFromSteps(rowStep, columnStep);
            // An empty destination makes a bend where the track goes on; a destination on existing
            // track ends it there.
            var isBuildingContinuingTrack = gridCell.Content == GridCell.ContentType.Null;
            
            while (row != currentlyBuiltTrack.OrigRow || column != currentlyBuiltTrack.OrigColumn)
            {
                // The loop never writes the origin. It also skips the destination when the track
                // ends on existing track, because that cell becomes a switch further down.
                if (isBuildingContinuingTrack || row != destRow || column != destColumn)
                {
                    Debug.LogFormat("Creating track: {0} {1} [{2}]", column, row, newContent);
                    cells[row][column].SetContent(newContent);
                }

                column += columnStep;
                row += rowStep;
            }
            
            // Build the connecting point
            switch (currentlyBuiltTrack.Direction)
            {
                // A first segment leaving a straight track turns the origin into a switch
                // branching toward the destination. After an East bend the bend cell takes the new
                // segment's type. After a West bend it keeps the type written by the previous
                // segment.
                case null:
                    if (currentlyBuiltTrack.Origin.Content == GridCell.ContentType.TrackHorizontal ||
                        currentlyBuiltTrack.Origin.Content == GridCell.ContentType.TrackDiagonalEast ||
                        currentlyBuiltTrack.Origin.Content == GridCell.ContentType.TrackDiagonalWest ||
                        currentlyBuiltTrack.Origin.Content == GridCell.ContentType.TrackVertical)
                    {
                        currentlyBuiltTrack.Origin.SetContent(DetermineNewSwitch(currentlyBuiltTrack.Origin, destRow, destColumn));
                    }

                    break;

                case RailroadDirection.East:
                    currentlyBuiltTrack.Origin.SetContent(newContent);
                    break;
            }
            
            
            
            if (isBuildingContinuingTrack)
            {
                RailroadDirection direction;
                // columnStep < 0 means the destination lies at a larger column, so further track
                // continues East; so does vertical track toward a larger row, which East searches.
                // Every other case continues West.
                if (columnStep < 0)
                {
                    direction = RailroadDirection.East;
                }
                else if (rowStep < 0 && columnStep == 0)
                {
                    direction = RailroadDirection.East;
                }
                else
                {
                    direction = RailroadDirection.West;
                }

                // The old highlights must be cleared before ContinueTrack adds the new segment's
                // destinations.
                StopTrackBuild();
                ContinueTrack(gridCell, destRow, destColumn, direction);
            }
            else
            {
                // Ending on a straight track turns that cell into a switch that branches back
                // toward the segment origin.
                if (gridCell.Content == GridCell.ContentType.TrackHorizontal ||
                    gridCell.Content == GridCell.ContentType.TrackDiagonalEast ||
                    gridCell.Content == GridCell.ContentType.TrackDiagonalWest ||
                    gridCell.Content == GridCell.ContentType.TrackVertical)
                {
                    gridCell.SetContent(DetermineNewSwitch(gridCell, currentlyBuiltTrack.OrigRow, currentlyBuiltTrack.OrigColumn));
                }
                
                currentlyBuiltTrack.FinishTrack(new Vector2(destColumn, destRow), TrackClicked);

                // The westernmost point is where the new track's west end attaches: to an existing
                // semaphore endpoint if there is one, or else to a switch split into the track
                // clicked there.
                var existingEndpoint = GameBoard.Endpoints.GetEndpoint(currentlyBuiltTrack.Bendpoints.First());
                if (existingEndpoint != null)
                {
                    UpdateEndpoint(existingEndpoint, RailroadDirection.East);
                }
                else
                {
                    var switchOne = GameBoard.SplitTrackWithSwitch(currentlyBuiltTrack.Bendpoints.First(),
                        currentlyBuiltTrack.TracksForBendpoints[currentlyBuiltTrack.Bendpoints.First()]);
                    currentlyBuiltTrack.NewBoardTrack.Track.West = switchOne;
                    switchOne.AddConnection(RailroadDirection.East, currentlyBuiltTrack.NewBoardTrack.Track);
                }

                // The eastern end joins an existing endpoint from the west, or is registered as a
                // new endpoint and splits the track clicked there.
                var existingEndpointEnd = GameBoard.Endpoints.GetEndpoint(currentlyBuiltTrack.Bendpoints.Last());
                if (existingEndpointEnd != null)
                {
                    UpdateEndpoint(existingEndpointEnd, RailroadDirection.West);
                }
                else
                {
                    GameBoard.Endpoints.RegisterTrack(currentlyBuiltTrack.Bendpoints.Last(),
                        currentlyBuiltTrack.NewBoardTrack.Track);
                    
                    GameBoard.SplitTrackWithSwitch(currentlyBuiltTrack.Bendpoints.Last(),
                        currentlyBuiltTrack.TracksForBendpoints[currentlyBuiltTrack.Bendpoints.Last()]);
                }
                


                // The build is complete, so the highlights and in-progress state are dropped.
                StopTrackBuild();
                currentlyBuiltTrack = null;
            }
        }

        /// <summary>
        /// The direction names the side of the endpoint where the new track attaches. West makes
        /// the track the semaphore's western neighbour and lists it in WesternTracks; East makes it
        /// the eastern neighbour. Endpoints without a semaphore throw NotSupportedException.
        /// </summary>
        private void UpdateEndpoint(Endpoint endpoint, RailroadDirection direction)
        {
            Debug.Log("Existing endpoint " + endpoint);

            if (endpoint.Semaphore != null)
            {
                if (direction == RailroadDirection.West)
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
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Picks the switch type that replaces a straight track cell when a new branch leaves it
        /// toward (toRow, toColumn). Horizontal track decides by the branch's column and row; for a
        /// branch on the same row, a matching diagonal in the neighbouring cell decides. Diagonal
        /// track decides by which of its two diagonal neighbours are non-empty. Any other content
        /// falls through to Switch9.
        /// </summary>
        private GridCell.ContentType DetermineNewSwitch(GridCell gridCell, int toRow, int toColumn)
        {
            if (gridCell.Content == GridCell.ContentType.TrackHorizontal)
            {
                if (toColumn > gridCell.Column)
                {
                    if (toRow > gridCell.Row)
                    {
                        return GridCell.ContentType.Switch3;
                    }
                    else if (toRow == gridCell.Row)
                    {
                        if (gridCell.MoveNorthEast().Content == GridCell.ContentType.TrackDiagonalEast)
                        {
                            return GridCell.ContentType.Switch3;
                        }
                        
                        return GridCell.ContentType.Switch1;
                    }
                    else //less
                    {

                        return GridCell.ContentType.Switch1;
                    }
                }
                else // less
                {
                    if (toRow > gridCell.Row)
                    {
                        return GridCell.ContentType.Switch5;
                    }
                    else if (toRow == gridCell.Row)
                    {
                        if (gridCell.MoveSouthEast().Content == GridCell.ContentType.TrackDiagonalWest)
                        {
                            return GridCell.ContentType.Switch5;
                        }
                        
                        return GridCell.ContentType.Switch6;
                    }
                    else //less
                    {
                        return GridCell.ContentType.Switch6;
                    }
                }
            }
            else if (gridCell.Content == GridCell.ContentType.TrackDiagonalEast)
            {
                // With both diagonal neighbours occupied the cell gets Switch4, with only the
                // north-east one Switch3, and with the north-east one empty Switch6.
                if (gridCell.MoveNorthEast().Content != GridCell.ContentType.Null)
                {
                    if (gridCell.MoveSouthWest().Content != GridCell.ContentType.Null)
                    {
                        return GridCell.ContentType.Switch4;
                    }
                    return GridCell.ContentType.Switch3;
                }

                return GridCell.ContentType.Switch6;
            }
            else if (gridCell.Content == GridCell.ContentType.TrackDiagonalWest)
            {
                // The west diagonal mirrors the case above, using the north-west and south-east
                // neighbours to choose Switch2, Switch5 or Switch1.
                if (gridCell.MoveNorthWest().Content != GridCell.ContentType.Null)
                {
                    if (gridCell.MoveSouthEast().Content != GridCell.ContentType.Null)
                    {
                        return GridCell.ContentType.Switch2;
                    }
                    return GridCell.ContentType.Switch5;
                }

                return GridCell.ContentType.Switch1;
            }

            Debug.Log("SWITCH DETERMINATION not implemented so FAR - puting some switch here.");

            return GridCell.ContentType.Switch9;
        }

        /// <summary>
        /// A zero row step gives horizontal track and a zero column step vertical track. Steps of
        /// the same sign give the east diagonal and opposite signs the west one; for example, (1,1)
        /// gives TrackDiagonalEast and (1,-1) gives TrackDiagonalWest.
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

            if ((columnStep > 0 && rowStep > 0) ||
                (columnStep < 0 && rowStep < 0))
            {
                return GridCell.ContentType.TrackDiagonalEast;
            }
            
            return GridCell.ContentType.TrackDiagonalWest;
        }

        /// <summary>
        /// Scans one ray per direction the origin cell allows. East permits rays with column step
        /// +1, plus the vertical ray with row step +1; West permits their opposites. With no
        /// Direction yet, both are scanned.
        /// </summary>
        private void UpdatePossibleBuildDestination(HashSet<GridCell.ContentType> possibleTrackTypes)
        {
            if (currentlyBuiltTrack == null)
            {
                return;
            }

            if (possibleTrackTypes.Contains(GridCell.ContentType.TrackDiagonalEast))
            {
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.East)
                {
                    FindBuildDestinations(-1, 1);
                }
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.West)
                {
                    FindBuildDestinations(1, -1);
                }
            }

            if (possibleTrackTypes.Contains(GridCell.ContentType.TrackDiagonalWest))
            {
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.East)
                {
                    FindBuildDestinations(1, 1);
                }
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.West)
                {
                    FindBuildDestinations(-1, -1);
                }
            }

            if (possibleTrackTypes.Contains(GridCell.ContentType.TrackHorizontal))
            {
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.East)
                {
                    FindBuildDestinations(0, 1);
                }
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.West)
                {
                    FindBuildDestinations(0, -1);
                }
            }

            if (possibleTrackTypes.Contains(GridCell.ContentType.TrackVertical))
            {
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.East)
                {
                    FindBuildDestinations(1, 0);
                }
                if (currentlyBuiltTrack.Direction == null || currentlyBuiltTrack.Direction == RailroadDirection.West)
                {
                    FindBuildDestinations(-1, 0);
                }
            }
        }

        /// <summary>
        /// Walks outward from the segment origin one step at a time, highlighting each cell that
        /// accepts the segment. It stops at the grid edge or at a cell where new track must end,
        /// and that cell is tested and possibly highlighted before the walk stops.
        /// </summary>
        private void FindBuildDestinations(int rowStep, int columnStep)
        {
            var row = currentlyBuiltTrack.OrigRow + rowStep;
            var column = currentlyBuiltTrack.OrigColumn + columnStep;
            while (row >= 0 && column >= 0 && row < cells.Length && column < cells[row].Length)
            {
                if (CanBuildNewTrackTo(cells[row][column], DetermineNewTrackFromSteps(rowStep, columnStep)))
                {
                    Highlight(cells[row][column]);
                }

                if (cells[row][column].NewTrackEndsHere())
                {
                    break;
                }
                column += columnStep;
                row += rowStep;
            }
        }

        /// <summary>
        /// Once a level is loaded this never returns null: any coordinate outside the grid gets the
        /// hidden void cell. Before loading it throws, because cells is null.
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

        public void SetTypeToBuild(TypeToBuild type)
        {
            typeToBuild = type;
        }

        /// <summary>
        /// The set ignores duplicates, so highlighting a cell twice only repaints it.
        /// </summary>
        private void Highlight(GridCell gridCell)
        {
            buildDestinations.Add(gridCell);
            gridCell.SetColor(GridColors.PossibleBuildColor);
        }

        /// <summary>
        /// Restores every highlighted cell's own color and empties the set. It leaves
        /// currentlyBuiltTrack alone, so callers that end a build set it to null themselves.
        /// </summary>
        private void StopTrackBuild()
        {
            foreach (var gridCell in buildDestinations)
            {
                gridCell.RefreshColor();
            }

            buildDestinations.Clear();
        }
    }
}
