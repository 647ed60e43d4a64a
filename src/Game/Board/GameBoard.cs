/*
 * Builds and edits the railway board for a level. LoadBoardForLevel walks the level's character
 * grid, creates a node at each marker character and then traces the track leaving it. Every track,
 * semaphore, switch, sink and autoblock is registered by grid point in the shared EndpointRegistry
 * and added to GameController.NodeRepository. Once the grid is done, the station builders are
 * built into Stations, and a station topology is made from the level's topology and the autoblocks
 * collected per reference character. The split, join and remove methods later edit this linked
 * graph in place. ClearBoard empties the board before the next level is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Topology;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Board
{
    public class GameBoard : MonoBehaviour
    {
        /// <summary>
        /// Grid-to-world scale: one grid cell spans 96 world units on each axis; see ScalePoint.
        /// </summary>
        public const float ScaleRatioX = 96f;
        public const float ScaleRatioY = 96f;

        #region Prefabs
        public BoardTrack TrackPrefab;
        public BoardSemaphore SemaphorePrefab;
        public BoardAutoBlock AutoBlockPrefab;
        public BoardSwitch SwitchPrefab;
        public StationSign StationSignPrefab;
        #endregion

        public Dictionary<string, Station> Stations { get; private set; }
        public Dictionary<char, Station> StationsByRef { get; private set; }
        /// <summary>
        /// Autoblocks grouped by the reference character that the track trace reported, so several
        /// autoblocks can share one character. LoadBoardForLevel fills it and
        /// ConstructStationsTopology reads it to attach autoblocks to station connections.
        /// </summary>
        private Dictionary<char, List<AutoBlock>> AutoBlockByRef { get; } = new Dictionary<char, List<AutoBlock>>();

        public TopologyGraph<Station, AutoBlock> StationsTopology { get; private set; }

        // The root endpoint registry object, that will manage all the game nodes lifecycle.
        public EndpointRegistry Endpoints;

        /// <summary>
        /// Reads straight through Endpoints, so it throws a NullReferenceException while Endpoints
        /// is null.
        /// </summary>
        public HashSet<Node> Nodes { get { return Endpoints.Nodes; } }

        public LevelData LevelData { get; private set; }

        /// <summary>
        /// Nodes that have a board object get that object cleared, and nodes without one are
        /// destroyed. Station signs are cleared and destroyed, the autoblock index and node
        /// repository are emptied, and a new registry is installed.
        /// </summary>
        public void ClearBoard()
        {
            Debug.Log("Clearing the board!");
            if (Endpoints != null)
                Endpoints.Nodes.ForEach(node =>
                {
                    if (node.GetBoardNode() != null)
                        node.GetBoardNode().Clear();
                    else
                        Destroy(node);
                });

            if (Stations != null)
                foreach (var station in Stations.Values)
                {
                    if (station.StationSign == null)
                        continue;
                    station.StationSign.Clear();
                    Destroy(station.StationSign);
                }

            // Stations and StationsByRef are not reset here; the autoblock lists are emptied, so
            // the next level's topology gets only its own autoblocks.
            AutoBlockByRef.Clear();
            if (GameController.NodeRepository != null)
                GameController.NodeRepository.Clear();
            // A fresh registry replaces the old one, so no lookup made for the next level can see
            // endpoints from the cleared one.
            Endpoints = new EndpointRegistry();
        }


        /// <summary>
        /// Scans column by column, handling every row of a column before moving to the next one.
        /// Creators such as CreateSwitch read the tracks already registered as ending at their
        /// point (WesternTracks), so a track arriving from the west must be traced from an earlier
        /// column. Starting afresh with a new registry means nodes from a previous load are not
        /// reachable from here.
        /// </summary>
        public void LoadBoardForLevel(LevelData levelData)
        {
            // initialize endpoints
            Endpoints = new EndpointRegistry();
            LevelData = levelData;
            for (var column = 0; column < LevelData.MaxColumns; ++column)
            {
                for (var row = 0; row < LevelData.LevelRows; ++row)
                {
                    // Rows may be ragged, so a cell past the end of its row is treated as absent.
                    if (column >= LevelData.Level[row].Length)
                        continue;

                    // A lowercase letter with a space directly to its left or right gets a station
                    // sign from the builder keyed by that letter; a letter not defined in
                    // StationMap throws. A lowercase letter with non-space characters on both
                    // sides is skipped. No switch case matches a letter.
                    var cellChar = LevelData.Level[row][column];

                    // If the cell is station name and its beginning, we create the sign on that spot
                    if (GameBoard.IsStationIndication(cellChar))
                        if (column < LevelData.Level[row].Length - 1 && LevelData.Level[row][column + 1] == ' ' ||
                            column > 0 && LevelData.Level[row][column - 1] == ' ')
                        {
                            // [column + 1] is the first letter of the name, row is the position of the name (in grid)
                            var station = LevelData.StationMap[cellChar];
                            var sign = CreateStationSign(column, row, station.Name);
                            station.WithStationSign(sign);
                        }
                        else
                        {
                            // this character is just noise in the name feld, skip
                            continue;
                        }

                    // Each marker first creates its node at the cell, then traces track away from
                    // it. Brackets and parentheses make semaphores facing west or east, with the
                    // parenthesis forms flagged as shunting, and all of them trace eastward.
                    switch (cellChar)
                    {
                        case '<':
                            {
                                CreateSemaphore(column, row, RailroadDirection.West, false);

                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                        case '(':
                            {
                                CreateSemaphore(column, row, RailroadDirection.West, /*isShunting*/ true);

                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }

                        case '>':
                            {
                                CreateSemaphore(column, row, RailroadDirection.East, false);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                        case ')':
                            {
                                CreateSemaphore(column, row, RailroadDirection.East, true);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                        case '~':
                            {
                                CreateSink(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E,
                                    LevelData.StationMap);
                                break;
                            }
                        // These switch characters trace a branch to the south-east as well as
                        // straight track to the east.
                        case '\u03b4':
                        case '\u03b5':
                        case '\u03b7':
                            {
                                CreateSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Se, LevelData.StationMap);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                        // These switch characters trace a branch to the north-east as well as
                        // straight track to the east.
                        case '\u03b3':
                        case '\u03b8':
                        case '\u03b9':
                            {
                                CreateSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Ne, LevelData.StationMap);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                        // This switch character traces only a north-east branch.
                        case '\u03ba':
                            {
                                CreateSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Ne, LevelData.StationMap);
                                break;
                            }
                        // This switch character traces only a south-east branch.
                        case '\u03b6':
                            {
                                CreateSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Se, LevelData.StationMap);
                                break;
                            }
                        // The vertical switch traces both diagonals in strict mode. It traces
                        // straight south only when it reports no southern connection after those
                        // two lookups.
                        case '*':
                            {
                                var vSwitch = CreateVerticalSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Ne, LevelData.StationMap, true);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.Se, LevelData.StationMap, true);
                                if (!vSwitch.AnySouth)
                                    LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.S, LevelData.StationMap, true);
                                break;
                            }
                        // These switch characters trace only eastward.
                        case '\u03b1':
                        case '\u03b2':
                        case '\u00d7':
                            {
                                CreateSwitch(column, row);
                                LookupTrackAhead(LevelData.Level, column, row, LookupTrackBuilder.Direction.E, LevelData.StationMap);
                                break;
                            }
                    }
                }
            }
            // After the board is loaded, construct station topologies
            Stations = LevelData.StationMap.Select(keyValuePair => keyValuePair.Value.Build()).ToDictionary(station => station.Name, station => station);
            StationsByRef = Stations.Values.ToDictionary(station => station.LevelChar, station => station);
            // This call depends on StationsByRef and AutoBlockByRef being filled, so it must come
            // last.
            ConstructStationsTopology();
        }

        /// <summary>
        /// Returns true only for 'a' through 'z'; uppercase letters, digits and spaces are not
        /// station indications.
        /// </summary>
        public static bool IsStationIndication(char cellChar)
        {
            // Any lowercase letter
            if (cellChar >= 'a' && cellChar <= 'z')
                return true;

            return false;
        }

        /// <summary>
        /// Traces from a marker cell (LookupTrackBuilder.From takes the row before the column) and
        /// turns the result into one of three things. It makes an autoblock if the trace counted
        /// autoblock cells, two half-tracks around a switch at an X crossing, or otherwise one
        /// plain track, which may be attached to a station track. A trace with fewer than two
        /// points creates nothing.
        /// </summary>
        private void LookupTrackAhead(char[][] level, int origColumn, int origRow, LookupTrackBuilder.Direction direction, Dictionary<char, StationBuilder> stationBuilders, bool strict = false)
        {
            var result = LookupTrackBuilder.From(level, origRow, origColumn, direction, strict);
            var trackPoints = result.GetPoints();

            if (trackPoints.Count > 1)
            {
                if (result.AutoBlockCount > 0)
                {
                    var autoBlock = CreateAutoBlock(trackPoints, result.AutoBlockCount);
                    // A NodeName of '\0' means no reference character, so such an autoblock is
                    // created but is not indexed for the station topology.
                    if (result.NodeName != '\0')
                    {
                        if (!AutoBlockByRef.ContainsKey(result.NodeName))
                            AutoBlockByRef[result.NodeName] = new List<AutoBlock>();

                        AutoBlockByRef[result.NodeName].Add(autoBlock);
                    }
                }
                else if (result.XCross)
                {
                    // splits the track on the X-cross, be sure its called in a proper order
                    var splitPoint = Vector2.Lerp(trackPoints[0], trackPoints[1], 0.5f);
                    var track1 = CreateTrack(new List<Vector2> { trackPoints[0], splitPoint });
                    // x will be at middle of the track ~ x + 0.5f , but we need y tweaked up for the first half of X
                    var x = origColumn + 0.5f;
                    var y = origRow + (direction == LookupTrackBuilder.Direction.Se ? -0.5f : +0.5f);
                    var reusingSwitch = false;
                    // endpoint of the first line will be a switch
                    var endpoint = Endpoints.GetOrCreateEndpoint(new Vector2(x, y));
                    if (endpoint.Switch != null)
                    {
                        reusingSwitch = true;
                        endpoint.Switch.AddConnection(RailroadDirection.West, track1);
                    }
                    else
                    {
                        CreateSwitch(x, y);
                    }
                    var track2 = CreateTrack(new List<Vector2> { splitPoint, trackPoints[1] });
                    if (reusingSwitch)
                        endpoint.Switch.AddConnection(RailroadDirection.East, track2);
                }
                else
                {
                    var track = CreateTrack(trackPoints);
                    // A track counts as a station track only when it has both a reference
                    // character and a positive track number; a character missing from the station
                    // definitions throws.
                    if (result.NodeName != '\0' && result.TrackNumber > 0)
                    {
                        if (!stationBuilders.ContainsKey(result.NodeName))
                            throw new Exception(string.Format("Station [{0}] not found in station definitions.", result.NodeName));
                        stationBuilders[result.NodeName].AddTrack(result.TrackNumber, track);
                    }
                }
            }
        }

        // Creates the track and registers it in endpoint registry
        private Track CreateTrack(List<Vector2> bendpoints)
        {
            // The new track is linked to whatever node sits at its first point, and it is
            // registered as ending at its last point.
            var startEndpoint = Endpoints.GetOrCreateEndpoint(bendpoints.First());

            // Refuses to start a track where another track already ends unless a semaphore, switch
            // or vertical switch sits there, since a track cannot continue directly from a track.
            if (startEndpoint.Semaphore == null && startEndpoint.Switch == null && startEndpoint.VerticalSwitch == null &&
                startEndpoint.WesternTracks.Any())
            {
                throw new ArgumentException("Can not extend track justy by another track");
            }

            var phyTrack = TrackPrefab.GetPooledInstance<BoardTrack>();
            phyTrack.transform.SetParent(transform);
            phyTrack.InitTrack(bendpoints);
            phyTrack.gameObject.isStatic = true;

            // lookup for nearest object before track or before dead end
            var prevNode = startEndpoint.Semaphore ?? startEndpoint.Switch ?? (Node)startEndpoint.VerticalSwitch ?? startEndpoint.Sink;

            // create backend track logical object
            var track = ScriptableObject.CreateInstance<Track>();
            track.InitTrack(prevNode, phyTrack);

            // associated track as an end to a last endpoint
            Endpoints.RegisterTrack(bendpoints.Last(), track);
            GameController.NodeRepository.AddNode(track);
            phyTrack.Refresh();
            return track;
        }

        public Switch SplitTrackWithSwitch(Vector2 point, BoardTrack boardTrack)
        {
            // The cast holds because CreateSwitch returns a Switch.
            return (Switch)SplitTrack(point, boardTrack, CreateSwitch);
        }

        public Semaphore SplitTrackWithSemaphore(Vector2 point, BoardTrack boardTrack, bool shunting)
        {
            // Uses the three-argument overload, so a semaphore inserted by splitting always faces
            // east.
            return (Semaphore)SplitTrack(point, boardTrack, (x, y) => CreateSemaphore(x, y, shunting));
        }


        // Splits the track at a given point to two separate tracks and puts a node (switch, semaphore) between
        private Node SplitTrack(Vector2 point, BoardTrack boardTrack, Func<float, float, Node> createAction)
        {
            // Splits the track at the segment that contains the point. Points up to the segment
            // start, plus the split point, become a new western track. The remaining points, plus
            // the split point, stay in the existing BoardTrack, which is re-initialised and hung
            // east of the new node. Example: points (0,0),(2,0),(4,0) split at (3,0) give index 1,
            // a western part (0,0),(2,0),(3,0) and an eastern part (3,0),(4,0).
            var borderIndex = GetTrackPointIndex(boardTrack, point);

            if (borderIndex == -1)
                throw new ArgumentException(String.Concat("Point [", point, "] is not on the trackPoints of the track ", boardTrack.Track.Name));

            var pointsForOld = boardTrack.GridTrackPoints.GetRange(0, borderIndex + 1);
            // Contains guards against duplicating the split point when it already equals one of
            // the track's points.
            if (!pointsForOld.Contains(point))
                pointsForOld.Add(point);

            var pointsForNew = boardTrack.GridTrackPoints.GetRange(borderIndex + 1, boardTrack.GridTrackPoints.Count - borderIndex - 1);
            if (!pointsForNew.Contains(point))
                pointsForNew.Insert(0, point);

            // The old logical track is detached from its western neighbour and from the repository
            // before the halves are built, so neither half ends up with a stale link.
            if (boardTrack.Track.West != null)
                boardTrack.Track.West.RemoveEast(boardTrack.Track);

            GameController.NodeRepository.RemoveNode(boardTrack.Track);

            // first create the western half.
            if (pointsForOld.Count > 1)
            {
                // The western half is created before the node because CreateTrack registers it at
                // the split point, where the node's creator then finds it as a western track.
                var newWesternTrack = CreateTrack(pointsForOld);
                newWesternTrack.Active = true;
                Endpoints.ReplaceEndOfTrack(boardTrack.Track, newWesternTrack);
            }

            // then create the middle node
            var newNode = createAction(point.x, point.y);
            newNode.Active = true;

            // then put the rest of the track to the track
            if (pointsForNew.Count > 1)
            {
                boardTrack.InitTrack(pointsForNew);
                boardTrack.Track.West = newNode;
                boardTrack.Refresh();
                newNode.AddEast(boardTrack.Track);
                if (newNode.GetBoardNode() != null)
                    newNode.GetBoardNode().Refresh();
                GameController.NodeRepository.AddNode(boardTrack.Track);
            }
            else
            {
                // With only one point left on the eastern side there is no track, so the board
                // object is cleared.
                boardTrack.Clear();
            }
            return newNode;
        }

        /// <summary>
        /// Returns the index of the first point of the segment the point lies on, or -1 if it lies
        /// on none. A point is on a segment when the distances from both segment ends to the point
        /// add up to the segment's length, within 0.01. On the first pass previous is negative
        /// infinity, which gives NaN distances and never matches. Example: for (2,0) to (4,0) and
        /// point (3,0), 2 equals 1 + 1, so the result is the index of (2,0).
        /// </summary>
        public static int GetTrackPointIndex(BoardTrack boardTrack, Vector2 point)
        {
            int border = -1;
            Vector2 previous = Vector2.negativeInfinity;
            boardTrack.GridTrackPoints.ForEach(actual =>
            {
                var distance = Vector2.Distance(previous, actual);
                var mergedDistance = Vector2.Distance(previous, point) + Vector2.Distance(point, actual);
                if (Math.Abs(distance - mergedDistance) < 0.01f)
                {
                    border = boardTrack.GridTrackPoints.IndexOf(previous);
                    Debug.LogFormat("Track will be split on point index [{0}] out of [{1}]", border, boardTrack.GridTrackPoints.Count);
                    return;
                }
                previous = actual;
            });
            return border;
        }

        /// <summary>
        /// Merges both point lists into newTrack, removing duplicates and ordering the points by x.
        /// oldTrack's neighbour on the joined side is relinked to newTrack, then the joining
        /// endpoint and oldTrack are removed.
        /// </summary>
        public void JoinTracks(BoardTrack newTrack, BoardTrack oldTrack, Vector2 point)
        {
            var path = new List<Vector2>();

            var newStart = newTrack.GridTrackPoints.First();
            var oldStart = oldTrack.GridTrackPoints.First();

            // oldTrack counts as lying east when newTrack's first point has a smaller x, or a
            // smaller y, than oldTrack's first point.
            var toEast = newStart.x < oldStart.x || newStart.y < oldStart.y;

            // The name is read before InitTrack re-initialises the board track, then handed to the
            // repository together with the track once the merged path is set.
            var newNodeName = newTrack.Track.Name;
            path.AddRange(newTrack.GridTrackPoints);
            path.AddRange(oldTrack.GridTrackPoints);

            path = path.Distinct().ToList();
            path.Sort((v1, v2) => v1.x.CompareTo(v2.x));

            newTrack.InitTrack(path);
            newTrack.Refresh();

            GameController.NodeRepository.RenameNode(newNodeName, newTrack.Track);

            if (toEast)
            {
                // this makes extension
                if (oldTrack.Track.East != null)
                {
                    // if there's a right neighbour, we change its pointer
                    newTrack.Track.East = oldTrack.Track.East;
                    newTrack.Track.East.ReplaceWest(oldTrack.Track, newTrack.Track);
                    Endpoints.ReplaceTrack(oldTrack.Track, newTrack.Track);
                }
            }
            else
            {
                // the forepart of the track is cut, we need to remove the old end
                if (oldTrack.Track.West != null)
                {
                    newTrack.Track.West = oldTrack.Track.West;
                    newTrack.Track.West.RemoveEast(oldTrack.Track);
                    newTrack.Track.West.AddEast(newTrack.Track);
                }
            }
            Endpoints.RemoveEndpoint(point);

            RemoveTrack(oldTrack);
        }

        /// <summary>
        /// Takes the semaphore out and links its neighbours across the gap. With both sides
        /// present, two tracks are joined and null is returned. With one side, that side loses its
        /// link and a fresh endpoint is returned at the semaphore's point. With neither side, the
        /// semaphore is simply removed and null is returned.
        /// </summary>
        public Endpoint RemoveSemaphore(BoardSemaphore boardSemaphore)
        {
            // creates a border node between a single track and nothing (sink)
            if (boardSemaphore.Semaphore.East != null)
                boardSemaphore.Semaphore.East.ReplaceWest(boardSemaphore.Semaphore, boardSemaphore.Semaphore.West);

            if (boardSemaphore.Semaphore.West != null)
            {
                boardSemaphore.Semaphore.West.RemoveEast(boardSemaphore.Semaphore);
                boardSemaphore.Semaphore.West.AddEast(boardSemaphore.Semaphore.East);
            }

            if (boardSemaphore.Semaphore.East != null && boardSemaphore.Semaphore.West != null)
            {
                var east = boardSemaphore.Semaphore.East as Track;
                var west = boardSemaphore.Semaphore.West as Track;

                if (east != null && west != null)
                    JoinTracks(west.BoardTrack, east.BoardTrack, boardSemaphore.Point);

                RemoveSemaphoreObject(boardSemaphore);
                return null;
            }

            if (boardSemaphore.Semaphore.West == null && boardSemaphore.Semaphore.East != null)
            {
                var east = boardSemaphore.Semaphore.East as Track;
                // With no west side, an east track gets no western node and the point becomes its
                // track end; an autoblock there is no track and leaves no track end.
                if (east != null)
                    east.West = null;

                RemoveSemaphoreObject(boardSemaphore);

                // RemoveSemaphoreObject has just removed the old endpoint, so this call creates a
                // clean one holding only the track end.
                var newEndpoint = Endpoints.GetOrCreateEndpoint(boardSemaphore.Point);
                newEndpoint.EndOfTrack = east;
                return newEndpoint;
            }

            if (boardSemaphore.Semaphore.East == null && boardSemaphore.Semaphore.West != null)
            {
                var west = boardSemaphore.Semaphore.West as Track;
                // A west track gets no eastern node and the point becomes its track end; an
                // autoblock is no track and stays registered at the point, where it ends.
                if (west != null)
                    west.East = null;

                RemoveSemaphoreObject(boardSemaphore);
                var newEndpoint = Endpoints.GetOrCreateEndpoint(boardSemaphore.Point);
                newEndpoint.EndOfTrack = west;
                if (west == null)
                    newEndpoint.WesternTracks.Add(boardSemaphore.Semaphore.West);
                return newEndpoint;
            }

            RemoveSemaphoreObject(boardSemaphore);
            return null;
        }

        /// <summary>
        /// This teardown is shared by the remove paths: repository entry, endpoint at the point,
        /// then the board object.
        /// </summary>
        private void RemoveSemaphoreObject(BoardSemaphore boardSemaphore)
        {
            GameController.NodeRepository.RemoveNode(boardSemaphore.Semaphore);
            Endpoints.RemoveEndpoint(boardSemaphore.Point);
            boardSemaphore.Clear();
        }

        /// <summary>
        /// Every connected node drops its link to the switch before the switch itself is removed;
        /// the connected tracks remain on the board.
        /// </summary>
        public void RemoveSwitch(BoardSwitch boardSwitch)
        {
            foreach (Node switchConnection in boardSwitch.Switch.GetConnections())
            {
                switchConnection.RemoveConnection(boardSwitch.Switch);
            }

            RemoveSwitchObject(boardSwitch);
        }

        private void RemoveSwitchObject(BoardSwitch boardSwitch)
        {
            GameController.NodeRepository.RemoveNode(boardSwitch.Switch);
            Endpoints.RemoveEndpoint(boardSwitch.Point);
            boardSwitch.Clear();
        }

        /// <summary>
        /// The track is unlinked from both neighbours first, so neither neighbour keeps a reference
        /// to the removed track.
        /// </summary>
        public void RemoveTrack(BoardTrack boardTrack)
        {
            Debug.Log("Removing track: " + boardTrack.Track.Name);
            if (boardTrack.Track.East != null)
                boardTrack.Track.East.RemoveConnection(boardTrack.Track);

            if (boardTrack.Track.West != null)
                boardTrack.Track.West.RemoveConnection(boardTrack.Track);

            GameController.NodeRepository.RemoveNode(boardTrack.Track);
            Endpoints.RemoveTrack(boardTrack.Track);

            boardTrack.Clear();
        }

        /// <summary>
        /// Applies the same checks as a semaphore: the point must be free and at most one track may
        /// end there, and that track becomes the sink's western track. No board object is created
        /// for a sink.
        /// </summary>
        private Sink CreateSink(float x, float y)
        {
            var point = new Vector2(x, y);
            var registeredPoint = Endpoints.GetOrCreateEndpoint(point);

            if (registeredPoint.IsOccupied)
                throw new ArgumentException("Semaphore / switch / sink already present there:" + point);

            if (registeredPoint.WesternTracks.Count > 1)  // there is a problem, no trackend should end here
                throw new ArgumentException("Multiple tracks merge here - switch needed: " + point);

            var lastTrack = registeredPoint.WesternTracks.Count == 0 ? null : registeredPoint.WesternTracks[0];

            var sink = ScriptableObject.CreateInstance<Sink>();
            sink.InitSink(lastTrack);
            sink.SetName(x, y);

            Endpoints.RegisterSink(point, sink);

            GameController.NodeRepository.AddNode(sink);
            return sink;
        }

        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <param name="shunting">shunting or main semaphore</param>
        private Node CreateSemaphore(float x, float y, bool shunting)
        {
            return CreateSemaphore(x, y, RailroadDirection.East, shunting);
        }

        private Semaphore CreateSemaphore(float x, float y, RailroadDirection facing, bool isShunting)
        {
            var point = new Vector2(x, y);
            var registeredPoint = Endpoints.GetOrCreateEndpoint(point);

            // A semaphore can only close a single track end, so an occupied point or several
            // arriving tracks throw.
            if (registeredPoint.IsOccupied)
                throw new ArgumentException("Semaphore / switch / verticalSwitch / sink already present there: " + point);

            if (registeredPoint.WesternTracks.Count > 1)  // there is a problem, no trackend should end here
                throw new ArgumentException("Multiple tracks merge here - switch needed: " + point);

            var lastTrack = registeredPoint.WesternTracks.Count == 0 ? null : registeredPoint.WesternTracks[0];

            // The board object comes from the prefab's pool and is parented under the board before
            // the logical semaphore is bound to it.
            var phySem = SemaphorePrefab.GetPooledInstance<BoardSemaphore>();
            phySem.transform.SetParent(transform);
            phySem.InitSemaphore(point);
            phySem.gameObject.isStatic = true;

            var sem = ScriptableObject.CreateInstance<Semaphore>();
            sem.InitSemaphore(lastTrack, facing, isShunting, phySem);
            sem.SetName(x, y);

            Endpoints.RegisterSemaphore(point, sem);
            GameController.NodeRepository.AddNode(sem);
            phySem.Refresh();
            return sem;
        }

        private StationSign CreateStationSign(float x, float y, string name)
        {
            // The sign sits at the scaled grid cell and stays disabled until ActivateNode
            // activates a track of its station. Unlike other board objects, it is instantiated
            // rather than taken from a pool.
            var pos = ScalePoint(new Vector2(x, y));
            var stationSign = Instantiate(StationSignPrefab);
            stationSign.SetName(name);
            stationSign.transform.position = pos;
            stationSign.transform.SetParent(transform);
            stationSign.gameObject.isStatic = true;
            stationSign.SignEnabled = false;
            return stationSign;
        }

        private Switch CreateSwitch(float x, float y)
        {
            var point = new Vector2(x, y);
            var registeredPoint = Endpoints.GetOrCreateEndpoint(point);

            // Unlike a semaphore, a switch needs at least one arriving track and accepts several,
            // each connected on its western side.
            if (registeredPoint.IsOccupied)
                throw new ArgumentException("Semaphore / switch / sink already present there: " + point);

            if (!registeredPoint.WesternTracks.Any())
                throw new ArgumentException("No tracks found: " + point);

            var phySw = SwitchPrefab.GetPooledInstance<BoardSwitch>();
            phySw.transform.SetParent(transform);
            phySw.InitSwitch(point);
            phySw.gameObject.isStatic = true;

            var sw = ScriptableObject.CreateInstance<Switch>();
            sw.InitSwitch(phySw);
            sw.SetName(x, y);
            registeredPoint.WesternTracks.ForEach(track => sw.AddConnection(RailroadDirection.West, track));

            Endpoints.RegisterSwitch(point, sw);
            GameController.NodeRepository.AddNode(sw);
            return sw;
        }

        private VerticalSwitch CreateVerticalSwitch(float x, float y)
        {
            var point = new Vector2(x, y);
            // Accepts up to two arriving tracks. It creates no board object and marks the node
            // active as soon as it is created.
            var registeredPoint = Endpoints.GetOrCreateEndpoint(point);

            if (registeredPoint.IsOccupied)
                throw new ArgumentException("Semaphore / switch / verticalSwitch / sink already present there");

            if (registeredPoint.WesternTracks.Count > 2)
                throw new ArgumentException("More than 2 allowed tracks found");

            var verticalsw = ScriptableObject.CreateInstance<VerticalSwitch>();

            verticalsw.Active = true;
            verticalsw.SetName(x, y);
            registeredPoint.WesternTracks.ForEach(track => verticalsw.AddWest(track));

            Endpoints.RegisterVerticalSwitch(point, verticalsw);

            GameController.NodeRepository.AddNode(verticalsw);

            return verticalsw;
        }

        private AutoBlock CreateAutoBlock(IList<Vector2> points, int blocks)
        {
            var first = points.First();
            var last = points.Last();

            // The first point must hold a semaphore, which becomes the autoblock's western node.
            // The autoblock is registered at its last point, so the node created there finds it
            // among the western tracks.
            var registeredPoint = Endpoints.GetOrCreateEndpoint(first);

            if (registeredPoint.Semaphore == null)
                throw new ArgumentException("Autoblock must be placed between semaphores.");

            if (registeredPoint.WesternTracks.Count > 1)  // there is a problem, no trackend should end here
                throw new ArgumentException("Multiple tracks merge here - switch needed");

            var phyBlk = AutoBlockPrefab.GetPooledInstance<BoardAutoBlock>();
            phyBlk.transform.SetParent(transform);
            phyBlk.InitAutoBlock(ScalePoint(first), ScalePoint(last));
            phyBlk.gameObject.isStatic = true;

            var blk = ScriptableObject.CreateInstance<AutoBlock>();
            blk.InitAutoBlock(registeredPoint.Semaphore, phyBlk, blocks);
            // The name mixes the first point's x with the last point's y.
            blk.SetName(first.x, last.y);
            phyBlk.Refresh();
            Endpoints.RegisterAutoBlock(last, blk);

            GameController.NodeRepository.AddNode(blk);

            return blk;
        }

        public static Vector3 ScalePoint(Vector2 point, float elevation = 0)
        {
            // Grid y is placed on the world Z axis and elevation on Y. Example: grid (2, 3) maps
            // to (192, 0, 288).
            return new Vector3(point.x * ScaleRatioX, elevation, point.y * ScaleRatioY);
        }

        /// <summary>
        /// Puts the node from the construction overlay to an active game scene.
        /// </summary>
        public void ActivateNode(Node node)
        {
            // Activation also deselects the node's board object, and for a station track it
            // enables that station's sign.
            node.Active = true;
            if (node.GetBoardNode() != null)
                node.GetBoardNode().Deselect();

            // if the node is track and it has a station set, enable it
            var track = node as Track;
            if (track != null && track.Station != null)
                track.Station.StationSign.SignEnabled = true;
        }

        public void ActivateAll()
        {
            foreach (var node in Nodes)
            {
                ActivateNode(node);
            }
        }

        /// <summary>
        /// Recreates the level's character-based topology over built stations. Each level node maps
        /// to the station whose LevelChar matches it, and a missing character throws. Each
        /// connection's autoblock characters are replaced by every autoblock indexed under them,
        /// and an unknown character throws an ArgumentException. Both end directions are reversed
        /// with Opposite() before the connection is added.
        /// </summary>
        private void ConstructStationsTopology()
        {
            StationsTopology = new TopologyGraph<Station, AutoBlock>(null);

            var stationNodeByLevelNode = new Dictionary<TopologyNode<char, char>, TopologyNode<Station, AutoBlock>>();
            // A connection appears in the neighbour lists of both of its ends, and collecting
            // connections in a set lets each one be added to the new graph once.
            var originConnections = new HashSet<TopologyConnection<char, char>>();
            foreach (var node in LevelData.StationsTopology.Nodes)
            {
                stationNodeByLevelNode[node] = StationsTopology.CreateNodeIfAbsent(StationsByRef[node.Value]);
                node.Neighbours.Values.ForEach(connection =>
                {
                    originConnections.Add(connection);
                });
            }

            foreach (var connection in originConnections)
            {
                TopologyNode<Station, AutoBlock> first = stationNodeByLevelNode[connection.Ends[0]];
                TopologyNode<Station, AutoBlock> second = stationNodeByLevelNode[connection.Ends[1]];
                List<AutoBlock> autoBlocks = connection.Values.SelectMany(c =>
                {
                    if (!AutoBlockByRef.ContainsKey(c)) 
                        throw new ArgumentException(string.Format("Autoblock '{0}' not found in the game board.", c));

                    return AutoBlockByRef[c];
                }).ToList();
                first.AddConnection(second,
                        connection.EndDirections[0].Opposite(), connection.EndDirections[1].Opposite(), connection.Length,
                        autoBlocks);
            }
        }
    }
}
