/*
 * Describes a level: its name, flags for endless play, building and auto routing, its scoring
 * model and initial score, plus building a timetable from stations keyed by name and starting.
 */
using System.Collections.Generic;
using Game.Schedule;
using Game.Train;

namespace Game.Level
{
    /// The scoring models
    public enum ScoringModel
    {
        DECREASING_SCORE, ECONOMY, NONE
    }

    public interface LevelDefinition
    {
        string Name { get; }

        bool IsEndless { get; }

        bool IsBuildingEnabled { get; }

        bool IsAutoRouted { get; }

        ScoringModel ScoringModel { get; }

        int InitialScore { get; }

        List<ScheduledTrain> CreateTimetable(Dictionary<string, Game.Railroad.Station> stations);

        void Start();
    }
}
