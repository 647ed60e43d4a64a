/*
 * Holds one train's timetable: its visits, vehicles, speed and contract, with links to the train
 * it converts into or from. SetConversion joins two trains at a shared station and moves the
 * follow-on train's first visit so it begins when this train's last visit ends, on the same track.
 * The saved reference keeps only the reporting number and finds the train again through the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Schedule
{
    /// <summary>
    /// Scheduled train.
    /// Represents a train with its sped, stops (schedule) and triggering time,
    /// among other fields.
    /// </summary>
    public class ScheduledTrain
    {
        /// <summary>
        /// Saved version of a ScheduledTrain SavedScheduledTrainReference.
        /// </summary>
        [Serializable]
        public class SavedScheduledTrainReference
        {
            private readonly string reportingNumber;

            public SavedScheduledTrainReference(ScheduledTrain scheduledTrain)
            {
                reportingNumber = scheduledTrain.ReportingNumber;
            }

            /// <summary>
            /// The reporting number is the only key kept, so the repository must hold the train
            /// before this is called.
            /// </summary>
            public ScheduledTrain Load()
            {
                return GameController.ScheduledTrainRepository.GetTrainByName(reportingNumber);
            }
        }

        /// <summary>
        /// Train reporting number.
        /// </summary>
        public readonly string ReportingNumber;

        /// <summary>
        /// Max speed
        /// </summary>
        public readonly float MaxSpeed;
        
        /// <summary>
        /// Schedule.
        /// </summary>
        public readonly List<StationVisit> Visits;
        
        public string Origin;
        public string Destination;

        public List<Vehicle> Vehicles { get; private set; }

        /// <summary>
        /// Time the train is made ready: the first visit's From for a pass, or one minute earlier
        /// for a stop; a first stop at 08:10 gives 08:09.
        /// </summary>
        public TimeSpan PrepareTime => Visits[0].NonStop ? Visits[0].From : Visits[0].From.Subtract(TimeSpan.FromMinutes(1));

        public Track PrepareTrack => Visits[0].Track;

        public ScheduledTrain ConvertsTo;

        public ScheduledTrain ConvertsFrom;

        public readonly bool IsPrototype;
        
        public Contract.Contract Contract;

        public bool KeepAtTerminus;
        
        public bool Disposed;
        
        public ScheduledTrain(string reportingNumber, float maxSpeed, List<StationVisit> visits, List<Vehicle> vehicles, bool isPrototype, Contract.Contract contract)
        {
            // Visits are required because PrepareTime, PrepareTrack and SetConversion all read the
            // first or last visit.
            if (visits == null)
            {
                throw new ArgumentNullException(nameof(visits));
            }

            ReportingNumber = reportingNumber;
            MaxSpeed = maxSpeed;
            Visits = visits;
            Vehicles = vehicles;
            IsPrototype = isPrototype;
            Contract = contract;
        }

        public void SetConversion(ScheduledTrain convertsTo)
        {
            // Throws before the links are set, so a failed call leaves both trains unchanged.
            if (!convertsTo.Visits.First().Station.Equals(Visits.Last().Station))
            {
                throw new Exception("Bad station for conversion train.");
            }

            // The links are set both ways, and KeepAtTerminus is cleared once the train has a
            // follow-on.
            ConvertsTo = convertsTo;
            convertsTo.ConvertsFrom = this;
            KeepAtTerminus = false;

            // If this train's last visit ends at 09:30 on track 2, the follow-on's first visit
            // gets From 09:30 and track 2.
            convertsTo.Visits.First().From = Visits.Last().To;
            convertsTo.Visits.First().Track = Visits.Last().Track;
        }

        public override string ToString()
        {
            return "Schedule#" + ReportingNumber;
        }
    }
}
