/*
 * Provides a minimal level named "unitTest" with building enabled, no scoring, no trains, and a
 * Start that only activates the game board.
 */
using System;
using System.Collections.Generic;
using Game.Board.Build;
using Game.Railroad;
using Game.Schedule;

namespace Game.Level
{
    public class UnitTestLevel : LevelDefinition
    {
        private readonly GameController gameController;
        public UnitTestLevel(GameController gameController)
        {
            this.gameController = gameController;
        }

        public string Name => "unitTest";
        public bool IsEndless => true;
        public bool IsBuildingEnabled => true;
        public ScoringModel ScoringModel => ScoringModel.NONE;
        public bool IsAutoRouted => true;
        public int InitialScore => throw new NotImplementedException("LevelInstance not scored");

        /// <summary>
        /// Always returns an empty timetable, so no trains run in this level.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            return new List<ScheduledTrain>();
        }

        public void Start()
        {
            gameController.GameBoard.ActivateAll();
        }
    }
}
