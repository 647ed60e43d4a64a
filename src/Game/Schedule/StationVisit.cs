/*
 * Represents one timed call of a train at a station: a stop spans From to To, while a non-stop
 * pass has From equal to To. The direction is optional and is stored as a flag plus a value. The
 * nested saved form copies these fields one by one and rebuilds the visit through the matching
 * constructor.
 */
using System;
using System.Linq;
using Game.Railroad;

namespace Game.Schedule
{
    public class StationVisit
    {
        public TimeSpan From;
        public TimeSpan To;
        public Station Station;

        /// <summary>
        /// Track where the train should arrive at the station.
        /// </summary>
        public Track Track;

        /// <summary>
        /// True only for visits built by the pass constructor.
        /// </summary>
        public bool NonStop;

        public bool Terminus;

        private RailroadDirection direction;

        /// <summary>
        /// Marks whether direction holds a real value; the builder sets one only on a train's first
        /// visit.
        /// </summary>
        private bool hasDirection;

        public bool Departed;

        public StationVisit(TimeSpan from, TimeSpan to, Station station, Track track, bool terminus, RailroadDirection? direction = null)
        {
            From = from;
            To = to;
            Station = station;
            Track = track;
            Terminus = terminus;
            Direction = direction;
            NonStop = false;
        }

        public StationVisit(TimeSpan at, Station station, Track track, RailroadDirection? direction = null)
        {
            From = at;
            To = at;
            Station = station;
            Track = track;
            Terminus = false;
            Direction = direction;
            NonStop = true;
        }

        public RailroadDirection? Direction
        {
            get => hasDirection ? direction : (RailroadDirection?) null;
            set
            {
                if (value == null)
                {
                    // East is only a placeholder; hasDirection false hides it from the getter.
                    direction = RailroadDirection.East;
                    hasDirection = false;
                }
                else
                {
                    hasDirection = true;
                    direction = value ?? RailroadDirection.East;
                }
            }
        }

        /// <summary>
        /// Replaces the track by looking the number up in Station.Tracks, so the number must be a
        /// key there.
        /// </summary>
        public void ChangeTrackNumber(int newTrackNumber)
        {
            Track = Station.Tracks[newTrackNumber];
        }

        [Serializable]
        public class SavedStationVisit
        {
            private readonly TimeSpan from;
            private readonly TimeSpan to;
            private readonly SavedStationReference stationReference;
            private readonly SavedNodeReference track;
            private readonly RailroadDirection direction;
            /// <summary>
            /// Copied from hasDirection; the saved direction is used on load only when this is
            /// true.
            /// </summary>
            private readonly bool firstVisit;
            private readonly bool departed;
            private readonly bool nonStop;
            private readonly bool terminus;

            public SavedStationVisit(StationVisit stationVisit)
            {
                from = stationVisit.From;
                to = stationVisit.To;
                stationReference = new SavedStationReference(stationVisit.Station);
                // A visit without a fixed track is saved with a null track reference and loads
                // back with a null Track.
                if (stationVisit.Track != null)
                {
                    track = new SavedNodeReference(stationVisit.Track);
                }

                direction = stationVisit.direction;
                firstVisit = stationVisit.hasDirection;
                departed = stationVisit.Departed;
                nonStop = stationVisit.NonStop;
                terminus = stationVisit.Terminus;
            }

            public StationVisit Load()
            {
                StationVisit stationVisit;
                RailroadDirection? newDirection;
                if (firstVisit)
                {
                    newDirection = direction;
                }
                else
                {
                    newDirection = null;
                }

                // A non-stop visit is rebuilt with the pass constructor, which takes a single
                // time, so a differing from and to are rejected with ArgumentException.
                if (nonStop)
                {
                    if (from != to)
                    {
                        throw new ArgumentException("If nonStop = true, from == to must be");
                    }

                    stationVisit = new StationVisit(from, stationReference.Load(), track != null ? (Track) track.GetNode() : null, newDirection);
                }
                else
                {
                    stationVisit = new StationVisit(from, to, stationReference.Load(), track != null ? (Track) track.GetNode() : null, terminus, newDirection);
                }


                // Departed is set afterwards because neither constructor takes it.
                stationVisit.Departed = departed;
                return stationVisit;
            }
        }
    }
}
