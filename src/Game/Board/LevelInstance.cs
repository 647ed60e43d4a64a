/*
 * Holds a level's stations by name and keeps the caller's dictionary by reference.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game.Board
{
    public class LevelInstance
    {
        public readonly Dictionary<string, Station> Stations;

        public LevelInstance(Dictionary<string, Station> stations)
        {
            Stations = stations;
        }
    }
}
