/*
 * Builds the railroad board of a level and owns its nodes through an EndpointRegistry.
 * LoadLevelResource turns a text resource into a bottom-up character grid plus station builders.
 * LoadLevel scans that grid column by column, creating semaphores, sinks and switches from their
 * tokens and calling LookupTrackAhead to lay tracks or autoblocks from each one. Every new track
 * is registered at its last point, so the node created there later picks it up as a western
 * connection. SplitTrack cuts an existing track to insert a switch or semaphore, and ClearBoard
 * tears the board down and replaces the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class GameBoard : MonoBehaviour
    {
        /// <summary>
        /// ScalePoint multiplies grid coordinates by these ratios, so grid (2, 3) lands at world
        /// (192, elevation, 288), with grid y becoming world z.
        /// </summary>
        public const float ScaleRatioX = 96;
        public const float ScaleRatioY = 96;

        public BoardTrack TrackPrefab;
        public BoardSemaphore SemaphorePrefab;
        public BoardAutoBlock AutoBlockPrefab;
        public StationSign StationSignPrefab;

        /// <summary>
        /// Assigned only in LoadLevel and keyed by station name; it stays null until a level has
        /// been loaded.
        /// </summary>
        public Dictionary<string, Station> Stations { get; private set; }

        public EndpointRegistry Endpoints;

        public HashSet<Node> Nodes => Endpoints.Nodes;

        public LevelData LevelData { get; private set; }

        /// <summary>
        /// Needs a loaded level, because Stations is assigned only in LoadLevel. A node that has a
        /// board object only has that object cleared, and a node without one is destroyed. Station
        /// signs are cleared and passed to Destroy. The node repository and the registry are then
        /// reset, so the next load starts empty.
        /// </summary>
        public void ClearBoard()
        {
            Debug.Log("Clearing the board!");
            Endpoints.Nodes.ForEach(node =>
                {
                    if (node.GetBoardNode() != null)
                    {
                        node.GetBoardNode().Clear();
                    }
                    else
                    {
                        Destroy(node);
                    }
                }
            );
            foreach (var station in Stations.Values)
            {
                if (station.StationSign != null)
                {
                    station.StationSign.Clear();
                    Destroy(station.StationSign);
                }
            }

            GameController.NodeRepository.Clear();
            Endpoints = new EndpointRegistry();
        }

        public LevelInstance CreateLevel(string levelName)
        {
            LevelData levelData = LoadLevelResource(levelName);
            return LoadLevel(levelName, levelData);
        }

        /// <summary>
        /// Lines before the first line starting with ### form the grid, and every line after it is
        /// a station definition. The returned grid is flipped so that row 0 is the last grid line,
        /// and every row is padded to the longest line.
        /// </summary>
        private static LevelData LoadLevelResource(string levelName)
        {
            Debug.Log("Loading level: " + levelName);
            // Resources.Load returns null when no TextAsset of that name exists in a Resources
            // folder, and that case becomes an exception here.
            TextAsset res = Resources.Load<TextAsset>(levelName);

            if (res == null)
            {
                throw new Exception("LevelInstance data not found.");
            }

            string[] rows = res.text.Split('\n');
            int numRows = rows.Length;
            char[][] level = new char[numRows][];
            int maxNumCols = 0;
            Dictionary<char, StationBuilder> stationMap = new Dictionary<char, StationBuilder>();
            bool stationData = false;
            int rowNumber = 0;
            for (int i = 0; i < numRows; i++)
            {
                if (rows[i].StartsWith("###"))
                {
                    stationData = true;
                    continue;
                }

                if (!stationData)
                {
                    // Grid lines all come before the ### marker, so this ends holding the index of
                    // the last grid line.
                    rowNumber = i;
                    level[i] = rows[i].ToCharArray();
                    if (level[i].Length > maxNumCols) maxNumCols = level[i].Length;
                }
                else
                {
                    /*
                     * Definition of a station:
                     * name = station name | border semaphore | weights
                     */
                    string[] parts = rows[i].Split('=', '|');
                    // Lines are split on both '=' and '|'. "A = Central" gives two parts, and the
                    // form key = name | border | weights gives four. Blank lines and any other
                    // part count are skipped.
                    if (parts.Length != 2 && parts.Length != 4) continue;

                    // The text left of '=' must be exactly one character once trimmed, or
                    // Convert.ToChar throws FormatException; the text right of it is the station
                    // name.
                    StationBuilder builder = StationBuilder.Create(parts[1].Trim(), Convert.ToChar(parts[0].Trim()));
                    if (parts.Length == 4)
                    {
                        // Weights are split on runs of spaces and must be exactly four, taken as
                        // FREIGHT, IC, REG and COMMUTER in that order. With any other count,
                        // continue skips the stationMap.Add below, so the whole station is
                        // dropped. The border part is passed untrimmed.
                        string[] weights = System.Text.RegularExpressions.Regex.Split(parts[3].Trim(), " +");
                        if (weights.Length != 4) continue;
                        builder
                            .BeingBorder(parts[2])
                            .AddWeight(TrainType.FREIGHT, weights[0])
                            .AddWeight(TrainType.IC, weights[1])
                            .AddWeight(TrainType.REG, weights[2])
                            .AddWeight(TrainType.COMMUTER, weights[3]);
                    }

                    // Dictionary.Add throws ArgumentException if two definitions use the same
                    // letter.
                    stationMap.Add(Convert.ToChar(parts[0].Trim()), builder);
                }
            }

            // Turns the last index into a count: with grid lines at indices 0 to 2, rowNumber
            // becomes 3.
            rowNumber += 1;

            char[][] field = new char[rowNumber][];
            for (int i = 0; i < rowNumber; i++)
            {
                field[i] = new char[maxNumCols];
                Array.Copy(level[rowNumber -i - 1], field[i], level[rowNumber - i - 1].Length);
            }

            level = field;
            return new LevelData(level, stationMap, rowNumber, maxNumCols);
        }

        public LevelInstance LoadLevel(string levelName, LevelData levelData)
        {
            // Each load gets a new registry, but the nodes of an earlier board are left alone
            // here; removing them is ClearBoard's job.
            Endpoints = new EndpointRegistry();

            LevelData = levelData;
            Node levelStartNode = null;
            // The scan is column-major, so every cell of a column is handled before the next
            // column. Tracks are traced from a node toward E, Ne or Se and registered at their
            // last point. When the scan reaches that point, the node created there finds its
            // western tracks already in place; CreateSwitch throws if it finds none.
            for (int column = 0; column < LevelData.MaxColumns; column++)
            {
                for (int row = 0; row < LevelData.LevelRows; row++)
                {
                    // Rows from LoadLevelResource are all MaxColumns long, so this skip applies
                    // only to shorter rows in LevelData passed in directly.
                    if (column >= LevelData.Level[row].Length) continue; // uneven lines
                    char token = LevelData.Level[row][column];
                    // A letter with a space on either side is a station label. Its letter must be
                    // defined in StationMap, or the indexer throws KeyNotFoundException. The sign
                    // is attached to that builder, and no railroad node is created.
                    if (char.IsLetter(token) && ((column < LevelData.MaxColumns - 1 && LevelData.Level[row][column + 1] == ' ')
                        || (column > 0 && LevelData.Level[row][column - 1] == ' ')))
                    {
                        /* Station name - has the station name been set in the parsing before? */
                        var builder = LevelData.StationMap[token];
                        var stationSign = CreateStationSign(column, row, builder.Name);
                        builder.WithStationSign(stationSign);
                        continue;
                    }

                    // '<' and '(' create west-facing semaphores and '>' and ')' east-facing ones,
                    // the parenthesis forms being shunting semaphores. '~' creates a sink, and the
                    // arrow tokens create switches. Each of these then lays a track toward E.
                    switch (token)
                    {
                        // tracks and level border
                        case '<':
                            Semaphore westSemaphore = CreateSemaphore(column, row, RailroadDirection.West, false);
                            if (levelStartNode == null)
                            {
                                levelStartNode = westSemaphore;
                            }

                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        case '(':
                            Semaphore shuntingSemaphore = CreateSemaphore(column, row, RailroadDirection.West, true);
                            if (levelStartNode == null)
                            {
                                levelStartNode = shuntingSemaphore;
                            }

                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        case '>':
                            CreateSemaphore(column, row, RailroadDirection.East, false);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        case ')':
                            CreateSemaphore(column, row, RailroadDirection.East, true);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        case '~':
                            Sink sink = CreateSink(column, row);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            if (levelStartNode == null)
                            {
                                levelStartNode = sink;
                            }
                            break;
                        // These switch tokens also trace a branch along Se, besides the straight
                        // track.
                        case '↘':
                        case '⤡':
                            CreateSwitch(column, row);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Se, LevelData.StationMap);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        // Same as above, with the branch traced along Ne.
                        case '↗':
                        case '⤢':
                            CreateSwitch(column, row);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Ne, LevelData.StationMap);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                        // These switches trace only the straight track; any other connections come
                        // from the western tracks that CreateSwitch finds at this cell.
                        case '⤬':
                        case '↖':
                        case '↙':
                            CreateSwitch(column, row);
                            LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                            break;
                    }
                }
            }

            // Builders collect their signs and tracks during the scan, so they are built only
            // after it. ToDictionary throws ArgumentException if two stations share a name.
            Stations = LevelData.StationMap
                .Select(keyValuePair => keyValuePair.Value.Build())
                .ToDictionary(station => station.Name);

            return new LevelInstance(Stations);
        }

        /// <summary>
        /// LookupTrackBuilder.From takes the row before the column. The traced points become an
        /// autoblock, an X crossing split by a switch at its middle, or a plain track that can be
        /// attached to a station track number. With fewer than two points, nothing is built.
        /// </summary>
        private void LookupTrackAhead(char[][] level, int origColumn, int origRow, LookupTrackBuilder.Direction direction, Dictionary<char, StationBuilder> stationBuilders)
        {
            LookupTrackBuilder lookupTrackBuilder = LookupTrackBuilder.From(level, origRow, origColumn, direction);
            /* Return any points collected or start building */
            List<Vector2> points = lookupTrackBuilder.GetPoints();
            if (points.Count > 1)
            {
                // An autoblock takes precedence over crossing and station handling and uses only
                // the first and last points.
                if (lookupTrackBuilder.AutoBlock > 0)
                {
                    CreateAutoBlock(points, lookupTrackBuilder.AutoBlock);
                    return;
                }
                // Example: from (4, 2) heading Se, the middle switch goes at (4.5, 1.5), and any
                // other direction uses +0.5 on the row. The first half is registered at halfPoint,
                // so halfPoint must equal that position, or CreateSwitch finds no tracks and
                // throws.
                if (lookupTrackBuilder.XCross)
                {
                    // create track (first half) - split in half with a autoswitch
                    Vector2 halfPoint = Vector2.Lerp(points[0], points[1], 0.5f);
                    Track halfTrack = CreateTrack(new List<Vector2> { points[0], halfPoint });
                    // switch at halfpoint
                    float halfColumn = origColumn + 0.5f;
                    float halfRow = origRow + ((direction == LookupTrackBuilder.Direction.Se) ? -0.5f : 0.5f);
                    Switch swich;
                    bool addConnectionToSwitch = false;
                    Endpoint halfEndpoint = Endpoints.GetOrCreateEndpoint(new Vector2(halfColumn, halfRow));
                    // If a switch already stands at that point, the new halves join it explicitly,
                    // west then east. A newly created switch picks up the first half from the
                    // endpoint's western tracks instead.
                    if (halfEndpoint.Switch != null)
                    {
                        addConnectionToSwitch = true;
                        halfEndpoint.Switch.AddConnection(RailroadDirection.West, halfTrack);
                    }
                    else
                    {
                        swich = CreateSwitch(halfColumn, halfRow);
                    }
                    // The second half starts at the switch's point, so CreateTrack takes that
                    // switch as its root.
                    Track secondHalf = CreateTrack(new List<Vector2> { halfPoint, points[1] });
                    if (addConnectionToSwitch)
                    {
                        halfEndpoint.Switch.AddConnection(RailroadDirection.East, secondHalf);
                    }

                    return;
                }
                /* The LookupTrackBuilder built the track - create it here and "loop" back into GameBoard context */
                Track track = CreateTrack(points);
                // register stations / tracks which end in the station 
                if (lookupTrackBuilder.StationName != default(char) && lookupTrackBuilder.TrackNumber > 0)
                {
                    // Only a track traced into a station with a positive track number is attached,
                    // and its station letter must have a definition line.
                    if (!stationBuilders.ContainsKey(lookupTrackBuilder.StationName)) { throw new Exception("Station [" + lookupTrackBuilder.StationName + "] not found in station definitions."); }
                    stationBuilders[lookupTrackBuilder.StationName].AddTrack(lookupTrackBuilder.TrackNumber, track);
                }
            }
        }

        /// <summary>
        /// A start point where tracks already end, with no semaphore or switch there, is rejected,
        /// because tracks cannot be chained directly. The root is the semaphore there, else the
        /// switch, else the sink, and can be null. The track is registered at its last point, so
        /// the node created there later adopts it.
        /// </summary>
        private Track CreateTrack(List<Vector2> bendpoints)
        {
            // lookup endpoints
            Vector2 trackStarter = bendpoints.First();
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(trackStarter);
            if (endpoint.Semaphore == null
                && endpoint.Switch == null
                && endpoint.WesternTracks.Any())
            {
                throw new ArgumentException("Can not extend track justy by another track");
            }

            BoardTrack boardTrack = TrackPrefab.GetPooledInstance<BoardTrack>();

            boardTrack.transform.SetParent(transform);
            boardTrack.InitTrack(bendpoints);

            boardTrack.gameObject.isStatic = true;

            Node root = endpoint.Semaphore
                        ?? (Node)endpoint.Switch
                        ?? endpoint.Sink;
            var track = ScriptableObject.CreateInstance<Track>();
            track.InitTrack(root, boardTrack);

            track.SetName(bendpoints.First().x, bendpoints.First().y, bendpoints.Last().x,
                    bendpoints.Last().y);

            // register this new track at the end
            Endpoints.RegisterTrack(bendpoints.Last(), track);
            boardTrack.Refresh();
            return track;
        }

        public Switch SplitTrackWithSwitch(Vector2 point, BoardTrack boardTrack)
        {
            return (Switch)SplitTrack(point, boardTrack, CreateSwitch);
        }

        /// <summary>
        /// The two-argument CreateSemaphore overload is passed, so the inserted semaphore faces
        /// East and is not shunting.
        /// </summary>
        public Semaphore SplitTrackWithSemaphore(Vector2 point, BoardTrack boardTrack)
        {
            return (Semaphore)SplitTrack(point, boardTrack, CreateSemaphore);
        }

        /// <summary>
        /// Cuts the track at a point on one of its segments. The western part becomes a new Track,
        /// and createAction places a node at the cut. The existing Track object is reused for the
        /// eastern part, so its registration at the far end still holds. Example: points (0,0),
        /// (3,0), (3,2) split at (1,0) give [(0,0), (1,0)] and [(1,0), (3,0), (3,2)].
        /// </summary>
        private Node SplitTrack(Vector2 point, BoardTrack boardTrack, Func<float, float, Node> createAction)
        {
            int border = -1;
            Vector2 previous = Vector2.negativeInfinity;
            // A point lies on a segment when passing through it adds no length, within 0.01. The
            // first pass measures from negativeInfinity, which gives NaN and never matches. The
            // return leaves only the current callback, so the loop continues, previous is not
            // advanced, and a later match would overwrite border.
            boardTrack.GridTrackPoints.ForEach(actual =>
            {
                float oldLength = Vector2.Distance(previous, actual);
                float newLength = Vector2.Distance(previous, point) + Vector2.Distance(point, actual);
                if (Math.Abs(oldLength - newLength) < 0.01f)
                {
                    border = boardTrack.GridTrackPoints.IndexOf(previous);
                    Debug.LogFormat("Track will be split on point index [{0}] out of [{1}]", border, boardTrack.GridTrackPoints.Count);
                    return;
                }

                previous = actual;
            });

            if (border == -1)
            {
                throw new ArgumentException("Point [" + point + "] is not on the trackPoints of the track " + boardTrack.Track.Name);
            }

            // The western part keeps the points up to border and ends at the cut; the eastern part
            // starts at the cut and keeps the rest.
            var copyPoints1 = boardTrack.GridTrackPoints.GetRange(0, border + 1);
            copyPoints1.Add(point);

            var copyPoints2 = boardTrack.GridTrackPoints.GetRange(border + 1, boardTrack.GridTrackPoints.Count - border - 1);
            copyPoints2.Insert(0, point);

            // The western track is created before the node, so createAction finds it ending at the
            // cut point; a semaphore there accepts at most one such track.
            boardTrack.Track.West.RemoveEast(boardTrack.Track);
            var newTrack1 = CreateTrack(copyPoints1);
            newTrack1.Active = true;

            Node newNode = createAction(point.x, point.y);
            newNode.Active = true;

            // The reused eastern Track is linked to the new node from both sides: West on the
            // track and AddEast on the node.
            boardTrack.InitTrack(copyPoints2);
            boardTrack.Track.West = newNode;
            boardTrack.Refresh();
            newNode.AddEast(boardTrack.Track);

            return newNode;

        }

        /// <summary>
        /// A sink cannot share its point with a semaphore, switch or sink. It takes at most one
        /// incoming track and hands it to InitSink, or null when no track ends here.
        /// </summary>
        private Sink CreateSink(float x, float y)
        {
            Vector2 coords = new Vector2(x, y);
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(coords);
            if (endpoint.Semaphore != null || endpoint.Switch != null || endpoint.Sink != null)
            {
                throw new ArgumentException("Semaphore / switch / sink already present there");
            }

            if (endpoint.WesternTracks.Count > 1)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed");
            }

            Node node = endpoint.WesternTracks.Count == 0
                ? null
                : endpoint.WesternTracks[0];

            var sink = ScriptableObject.CreateInstance<Sink>();
            sink.InitSink(node);
            sink.SetName(x, y);
            Endpoints.RegisterSink(coords, sink);
            return sink;
        }

        private Node CreateSemaphore(float x, float y)
        {
            return CreateSemaphore(x, y, RailroadDirection.East, false);
        }

        /// <summary>
        /// Follows the same placement rules as a sink; the pooled visual sits at the scaled point
        /// at elevation 0.12.
        /// </summary>
        private Semaphore CreateSemaphore(float x, float y, RailroadDirection facing, bool isShunting)
        {
            Vector2 coords = new Vector2(x, y);
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(coords);
            if (endpoint.Semaphore != null || endpoint.Switch != null || endpoint.Sink != null)
            {
                throw new ArgumentException("Semaphore / switch / sink already present there");
            }

            if (endpoint.WesternTracks.Count > 1)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed");
            }

            Node node = endpoint.WesternTracks.Count == 0
                ? null
                : endpoint.WesternTracks[0];

            BoardSemaphore boardSemaphore = SemaphorePrefab.GetPooledInstance<BoardSemaphore>();

            boardSemaphore.transform.SetParent(transform);

            boardSemaphore.InitSempahre(ScalePoint(coords, 0.12f));

            boardSemaphore.gameObject.isStatic = true;

            var semaphore = ScriptableObject.CreateInstance<Semaphore>();
            semaphore.InitSemaphore(node, facing, isShunting, boardSemaphore);
            semaphore.SetName(x, y);
            Endpoints.RegisterSemaphore(coords, semaphore);

            boardSemaphore.Refresh();
            return semaphore;
        }

        /// <summary>
        /// Instantiated rather than pooled; the world position is set before parenting, and
        /// SetParent keeps world position by default.
        /// </summary>
        private StationSign CreateStationSign(float x, float y, string name)
        {
            Vector3 pos = ScalePoint(new Vector2(x, y));
            var stationSign = Instantiate(StationSignPrefab);
            stationSign.SetName(name);
            stationSign.transform.position = pos;
            stationSign.transform.SetParent(transform);

            stationSign.gameObject.isStatic = true;

            return stationSign;
        }

        /// <summary>
        /// Needs at least one track already ending at the point and connects each one on its West
        /// side, in registration order. Tracks leaving from here are created afterwards and take
        /// this switch as their root.
        /// </summary>
        private Switch CreateSwitch(float x, float y)
        {
            var endpointCoords = new Vector2(x, y);
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(endpointCoords);
            if (endpoint.Semaphore != null || endpoint.Switch != null || endpoint.Sink != null)
            {
                throw new ArgumentException("Semaphore / switch / sink already present there");
            }

            if (!endpoint.WesternTracks.Any())
            {
                throw new ArgumentException("No tracks found");
            }

            var switchNode = ScriptableObject.CreateInstance<Switch>();
            switchNode.Active = true;
            switchNode.SetName(x, y);
            endpoint.WesternTracks.ForEach(track => switchNode.AddConnection(RailroadDirection.West, track));
            Endpoints.RegisterSwitch(endpointCoords, switchNode);
            return switchNode;
        }


        /// <summary>
        /// The traced span must start at a semaphore. The autoblock and that semaphore are both set
        /// active, and the autoblock is registered at the last point like a track, so the node
        /// there takes it as its western connection.
        /// </summary>
        private void CreateAutoBlock(IList<Vector2> points, int blocks)
        {
            Vector2 firstPoint = points.First();
            Vector2 lastPoint = points.Last();

            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(firstPoint);
            if (endpoint.Semaphore == null)
            {
                throw new ArgumentException("Autoblock must be placed between semaphores.");
            }

            if (endpoint.WesternTracks.Count > 1)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed");
            }

            BoardAutoBlock boardAutoBlock = AutoBlockPrefab.GetPooledInstance<BoardAutoBlock>();
            boardAutoBlock.transform.SetParent(transform);
            boardAutoBlock.InitAutoBlock(ScalePoint(firstPoint), ScalePoint(lastPoint));

            boardAutoBlock.gameObject.isStatic = true;

            var autoBlock = ScriptableObject.CreateInstance<AutoBlock>();
            autoBlock.InitAutoBlock(endpoint.Semaphore, boardAutoBlock, blocks);
            autoBlock.SetName(firstPoint.x, lastPoint.y);
            autoBlock.Active = true;
            endpoint.Semaphore.Active = true;

            boardAutoBlock.Refresh();
            Endpoints.RegisterAutoBlock(lastPoint, autoBlock);
        }

        public static Vector3 ScalePoint(Vector2 point, float elevation = 0)
        {
            return new Vector3(point.x * GameBoard.ScaleRatioX, elevation, point.y * GameBoard.ScaleRatioY);
        }

        /// <summary>
        /// Calls Deselect on the node's board object when the node has one; otherwise the node is
        /// only flagged active.
        /// </summary>
        public void ActivateNode(Node node)
        {
            node.Active = true;
            if (node.GetBoardNode() != null)
            {
                node.GetBoardNode().Deselect();
            }
        }

        /// <summary>
        /// Iterates a fresh snapshot of the registry, so every registered node, track and autoblock
        /// is activated.
        /// </summary>
        public void ActivateAll()
        {
            foreach (Node node in Nodes)
            {
                ActivateNode(node);
            }
        }
    }
}
