/*
 * Builds a level from a text resource with up to three sections, each started by a line beginning
 * with "+++": a character grid, a station table and a list of station connections.
 * LoadLevelResource reads the lines once and uses two flags to pick the section. It fills grid
 * rows, one StationBuilder per station key and a TopologyGraph of stations. The grid is then
 * flipped so that its last text row becomes row 0, padded to the widest row, and passed with the
 * rest to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Contract;
using Game.Railroad;
using Game.Topology;
using JetBrains.Annotations;
using UnityEngine;

namespace Game {
    public class LevelData {
        /// <summary>
        /// Indexed [row][column]; every row has MaxColumns entries, with '\0' where the source line
        /// was shorter.
        /// </summary>
        public readonly char [][] Level;
        public readonly Dictionary<char, StationBuilder> StationMap;

        public readonly TopologyGraph<char, char> StationsTopology;
        public readonly int LevelRows, MaxColumns;

        public LevelData(char[][] level, Dictionary<char, StationBuilder> stationMap, TopologyGraph<char,char> stationsTopology, int levelRows, int maxColumns) {
            Level = level;
            StationMap = stationMap;
            StationsTopology = stationsTopology;
            LevelRows = levelRows;
            MaxColumns = maxColumns;
        }

        public static LevelData LoadLevelResource(string levelName) {
            Debug.Log("Loading level: " + levelName);

            var levelText = Resources.Load<TextAsset>(levelName);
            if (levelText == null) {
                throw new Exception("LevelInstance data not found.");
            }
            
            // The first "+++" line switches to station entries and any later one switches to
            // connections.
            var lines = levelText.text.Split('\n');

            var levelRows = lines.Length;
            var level = new char[levelRows][];

            var maxColumns = 0;
            
            Dictionary<char, StationBuilder> stationMap = new Dictionary<char, StationBuilder>();
            var loadingStationMap = false;
            var loadingDistance = false;
            
            var stationsTopology = new TopologyGraph<char, char>(null);
            var levelEndRow = 0;
            for (var row = 0; row < levelRows; ++row) {
                if (lines[row].StartsWith("+++") && !loadingStationMap) {
                    loadingStationMap = true;
                }
                else if (lines[row].StartsWith("+++") && loadingStationMap) {
                    loadingDistance = true;
                } else if (!loadingStationMap) {
                    levelEndRow = row;
                    level[row] = lines[row].ToCharArray();
                    if (level[row].Length > maxColumns) {
                        maxColumns = level[row].Length;
                    }
                } else if (!loadingDistance) {
                    // A station line splits on '=' and '|' into 2 parts (key = name) or 4 parts
                    // (key = name | two words | four weights); any other count skips the line.
                    var segments = lines[row].Split('=', '|');
                    if (segments.Length != 2 && segments.Length != 4) {                        
                        continue;
                    }

                    var stationBuilder = StationBuilder
                        .Create(segments[1].TrimFull(), Convert.ToChar(segments[0].TrimFull()));
                    if (segments.Length == 4) {
                        // The two words are split on runs of spaces: the first goes to
                        // BeingBorder, and the second is a one-character station key.
                        var coachYardInfo = Regex.Split(segments[2].TrimFull(), " +");
                        if (coachYardInfo.Length != 2) {
                            continue;
                        }
                        var coachYardRef = Convert.ToChar(coachYardInfo[1].TrimFull());
                        // The coach yard is linked only if that key was added on an earlier line,
                        // so referenced stations must be listed first.
                        if (stationMap.ContainsKey(coachYardRef)) {
                            stationBuilder.ClosestCoachYardRef = coachYardRef;
                        }
                        var trainWeights = Regex.Split(segments[3].TrimFull(), " +");
                        // Weights are in the order freight, IC, regional, commuter; with any other
                        // count the whole station is dropped.
                        if (trainWeights.Length != 4) {
                            continue;
                        }
                        stationBuilder
                            .BeingBorder(coachYardInfo[0])
                            .AddWeight(TrainType.FREIGHT, trainWeights[0])
                            .AddWeight(TrainType.IC, trainWeights[1])
                            .AddWeight(TrainType.REG, trainWeights[2])
                            .AddWeight(TrainType.COMMUTER, trainWeights[3]);
                    }
                    // Add throws on a repeated key, and Convert.ToChar throws unless the trimmed
                    // key is exactly one character.
                    stationMap.Add(Convert.ToChar(segments[0].TrimFull()), stationBuilder);
                } else {
                    // Tokens are station, other station, distance, type letter and an optional
                    // comma list counted by first characters, e.g. "A B 3 S F,R" joins A's east
                    // side to B's west side over 3 for trains F and R.
                    var distanceInfo = Regex.Split(lines[row].TrimFull(), " +");
                    if (distanceInfo.Length <= 1)
                        continue;
                    if (distanceInfo.Length != 5 && distanceInfo.Length != 4)
                        Debug.LogWarning("Cannot parse distance matrix from: " + string.Join(", ", distanceInfo));
                    else {
                        var station = distanceInfo[0][0];
                        var another = distanceInfo[1][0];
                        var distance = int.Parse(distanceInfo[2]);
                        var connectionType = distanceInfo[3][0];
                        var trains = distanceInfo.Length == 5 ? distanceInfo[4].Split(',') : new string[0];
                        var trainList = trains.Select(s => s[0]).ToList();
                        
                        // Both nodes exist after this even when the type letter is not S, E or W;
                        // in that case no connection is added.
                        stationsTopology.CreateNodeIfAbsent(station);
                        stationsTopology.CreateNodeIfAbsent(another);

                        switch (connectionType) {
                            case 'S':
                                stationsTopology.NodesIdx[station]
                                    .AddConnection(stationsTopology.NodesIdx[another], 
                                        RailroadDirection.East, RailroadDirection.West, 
                                        distance, trainList);
                                break;
                            case 'E':
                                stationsTopology.NodesIdx[station]
                                    .AddConnection(stationsTopology.NodesIdx[another], 
                                        RailroadDirection.East, RailroadDirection.East, 
                                        distance, trainList);
                                break;
                            
                            case 'W':
                                stationsTopology.NodesIdx[station]
                                    .AddConnection(stationsTopology.NodesIdx[another], 
                                        RailroadDirection.West, RailroadDirection.West, 
                                        distance, trainList);
                                break;
                        }
                        
                    }
                }
            }
            levelEndRow++;
            var buf = new char[levelEndRow][];
            for (var i = 0; i < levelEndRow; ++i) {
                buf[i] = new char[maxColumns];
                // Rows are copied bottom-up: with 3 rows, buf[0] gets level[2] and buf[2] gets
                // level[0], and each new row keeps '\0' past the copied length.
                Array.Copy(level[levelEndRow - i - 1], buf[i], level[levelEndRow - i - 1].Length);
            }
            level = buf;
            
            return new LevelData(level, stationMap, stationsTopology, levelEndRow, maxColumns);
        }
    }
}
