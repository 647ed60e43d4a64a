/*
 * Builds a ScheduledTrain by moving a time cursor forward from the spawn time. Each stop adds a
 * visit running from the cursor to the cursor plus its duration, a pass adds a zero-length visit
 * at the cursor, and WithTransit moves the cursor without adding a visit. Only the first visit
 * added gets the builder's direction. PrototypeForContract must be called before contracted visits
 * are added, and Build hands the collected visit and vehicle lists to the new train.
 */
using System;
using System.Collections.Generic;
using Game.Contract;
using Game.Railroad;
using Game.Train;

namespace Game.Schedule
{
    /// <summary>
    /// Scheduled train builder.
    /// Used to create a scheduled train (with its schedule).
    /// Fields corresponds with scheduled train fields.
    /// </summary>
    public class ScheduledTrainBuilder
    {
        public static readonly float DEFAULT_MAX_SPEED = 44.444447f;
        private readonly string reportingNumber;

        /// <summary>
        /// Time cursor holding the start of the next visit; only stops and WithTransit move it.
        /// </summary>
        private TimeSpan time;

        private RailroadDirection direction;

        private float maxSpeed;

        private string origin;

        private string destination;
        
        private bool prototype;

        private bool keepAtTerminus;
        
        private Contract.Contract contract;

        private List<StationVisit> visits = new List<StationVisit>();
        private List<Vehicle> Vehicles = new List<Vehicle>();

        /// <summary>
        /// True until the first visit is added, so only that visit records the direction.
        /// </summary>
        private bool firstStation = true;

        public ScheduledTrainBuilder(string reportingNumber, TimeSpan spawnTime, RailroadDirection direction)
        {
            this.reportingNumber = reportingNumber;
            time = spawnTime;
            this.direction = direction;
            maxSpeed = DEFAULT_MAX_SPEED;
        }

        #nullable disable
        /// <summary>
        /// Worked trace: with a spawn time of 08:00, a 2-minute stop at A gives 08:00 to 08:02, a
        /// 10-minute WithTransit moves the cursor to 08:12, and a pass at B is then placed at
        /// 08:12.
        /// </summary>
        private ScheduledTrainBuilder WithStop(Station station, int trackNumber, TimeSpan duration, bool terminus)
        {
            var from = time;
            time += duration;
            StationVisit stationVisit;
            Track track = StationTrack(station, trackNumber);
            if (firstStation)
            {
                stationVisit = new StationVisit(from, time, station, track, terminus, (RailroadDirection?) direction);
                firstStation = false;
            }
            else
            {
                stationVisit = new StationVisit(from, time, station, track, terminus, null);
            }
            
            visits.Add(stationVisit);
            return this;
        }

        public ScheduledTrainBuilder WithStop(Station station, int trackNumber,
            TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, false);
        }

        public ScheduledTrainBuilder WithTerminus(Station station, int trackNumber, 
            TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, true);
        }
        
        /// <summary>
        /// Uses the train controller's default stop duration.
        /// </summary>
        public ScheduledTrainBuilder WithStop(Station station, int trackNumber)
        {
            return WithStop(station, trackNumber, TrainController.DEFAULT_STOP_DURATION, false);
        }

        public ScheduledTrainBuilder WithTerminus(Station station, int trackNumber)
        {
            return WithStop(station, trackNumber, TrainController.DEFAULT_STOP_DURATION, true);
        }

        public ScheduledTrainBuilder WithPass(Station station, int trackNumber)
        {
            StationVisit stationVisit;
            Track track = StationTrack(station, trackNumber);
            if (firstStation)
            {
                stationVisit = new StationVisit(time, station, track, (RailroadDirection?) direction);
                firstStation = false;
            }
            else
            {
                stationVisit = new StationVisit(time, station, track, null);
            }
            
            visits.Add(stationVisit);
            return this;
        }

        /// <exception cref="Exception">If PrototypeForContract has not been called</exception>
        public ScheduledTrainBuilder WithContractedStationVisit(ContractedStationVisit visit, int trackNumber)
        {
            // contract is set only by PrototypeForContract, so a null value shows that call has
            // not been made.
            if (contract == null)
            {
                throw new Exception("WithContractedStationVisit can be called only after PrototypeForContract call.");
            }
            // Non-stop visits become passes and ignore the duration, terminus visits become
            // terminus stops, and all others become plain stops.
            if (visit.NonStop)
            {
                return WithPass(visit.Station, trackNumber);
            }
            else if (visit.IsTerminus)
            {
                return WithTerminus(visit.Station, trackNumber, visit.Duration);
            }
            return WithStop(visit.Station, trackNumber, visit.Duration);
        }

        /// <summary>
        /// Same as WithContractedStationVisit(visit, trackNumber) but without a fixed track (track number -1).
        /// </summary>
        /// <exception cref="Exception">If PrototypeForContract has not been called</exception>
        public ScheduledTrainBuilder WithContractedStationVisit(ContractedStationVisit visit)
        {
            if (contract == null)
            {
                throw new Exception("WithContractedStationVisit can be called only after PrototypeForContract call.");
            }
            if (visit.NonStop)
            {
                // Track -1 makes StationTrack return null, so the visit has no fixed track.
                return WithPass(visit.Station, -1);
            }
            else if (visit.IsTerminus)
            {
                return WithTerminus(visit.Station, - 1, visit.Duration);
            }
            return WithStop(visit.Station, -1, visit.Duration);
        }

        public ScheduledTrainBuilder WithTransit(TimeSpan duration)
        {
            time += duration;
            return this;
        }

        public ScheduledTrainBuilder Origin(string station)
        {
            origin = station;
            return this;
        }

        public ScheduledTrainBuilder Destination(string station)
        {
            destination = station;
            return this;
        }

        /// <summary>
        /// A count of zero or less adds no cars.
        /// </summary>
        public ScheduledTrainBuilder HavingPassengerCars(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new PassengerCar());
            }
            return this;
        }
        
        public ScheduledTrainBuilder HavingCargoCars(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new CargoCar());
            }
            return this;
        }

        public ScheduledTrainBuilder HavingLocomotive()
        {
            Vehicles.Add(new Locomotive());
            return this;
        }

        /// <summary>
        /// Converts km/h to metres per second; 72 km/h gives 20.
        /// </summary>
        public ScheduledTrainBuilder HavingMaxSpeed(int speedKmph)
        {
            maxSpeed = speedKmph / 3.6f;
            return this;
        }
        
        public ScheduledTrainBuilder PrototypeForContract(Contract.Contract contract)
        {
            prototype = true;
            this.contract = contract;
            // The train is kept at its terminus only when the contract's reuse mode is
            // ARRIVE_KEEP.
            keepAtTerminus = contract.ReuseMode == ReuseMode.ARRIVE_KEEP;
            return this;
        }

        #nullable enable
        /// <summary>
        /// Track numbers of zero or below mean no track and return null. A positive number the
        /// station lacks throws an exception naming the number and the station.
        /// </summary>
        private Track? StationTrack(Station station, int trackNumber)
        {
            Track? track = null;
            if (trackNumber > 0)
            {
                if (!station.Tracks.ContainsKey(trackNumber))
                {
                    throw new Exception("Wrong track number [" + trackNumber + "] for station: " + station.Name);
                }

                track = station.Tracks[trackNumber];
            }

            return track;
        }

        /// <summary>
        /// The built train shares this builder's visit and vehicle lists, so builder calls made
        /// after Build also change that train.
        /// </summary>
        public ScheduledTrain Build()
        {
            return new ScheduledTrain(reportingNumber, maxSpeed, visits, Vehicles, prototype, contract)
            {
                Destination = destination,
                Origin = origin,
                KeepAtTerminus = keepAtTerminus
            };
        }
    }
}
