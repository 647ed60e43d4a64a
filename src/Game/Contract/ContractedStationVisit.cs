/*
 * Describes one stop of a contract at a station, given by a stop duration and a terminus flag, and
 * provides a serializable form that restores it through a saved station reference.
 */
using System;
using Game.Railroad;
using JetBrains.Annotations;

namespace Game.Contract
{
    public class ContractedStationVisit
    {
        [NotNull]
        public readonly Station Station;
        public readonly TimeSpan Duration;
        public readonly bool IsTerminus;

        /// <summary>
        /// A non-stop visit gets a zero duration. Any other visit gets
        /// TrainController.DEFAULT_STOP_DURATION.
        /// </summary>
        public ContractedStationVisit([NotNull] Station station, bool nonStop, bool isTerminus)
            : this(station, nonStop ? TimeSpan.Zero : TrainController.DEFAULT_STOP_DURATION, isTerminus)
        {
            // empty
        }

        public ContractedStationVisit([NotNull] Station station, TimeSpan duration, bool isTerminus)
        {
            if (station == null) throw new ArgumentNullException("station");

            Station = station;
            Duration = duration;
            IsTerminus = isTerminus;
        }

        /// <summary>
        /// Derived from the duration, so a visit built with an explicit zero duration also counts
        /// as non-stop.
        /// </summary>
        public bool NonStop => Duration == TimeSpan.Zero;

        [Serializable]
        public class SavedContractedStationVisit
        {
            [NotNull]
            private readonly SavedStationReference stationReference;
            private readonly TimeSpan duration;
            private readonly bool isTerminus;

            public SavedContractedStationVisit(ContractedStationVisit contractedStationVisit)
            {
                stationReference = new SavedStationReference(contractedStationVisit.Station);
                duration = contractedStationVisit.Duration;
                isTerminus = contractedStationVisit.IsTerminus;
            }

            public ContractedStationVisit Load()
            {
                // Rebuilds the visit through the duration constructor, so a zero duration stays
                // non-stop. If the station reference cannot be resolved to a station, the
                // constructor throws.
                return new ContractedStationVisit(stationReference.Load(), duration, isTerminus);
            }
        }
    }
}
