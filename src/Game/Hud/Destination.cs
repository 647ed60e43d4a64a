/*
 * One row of a destination list, showing a station name and a time or stop length, with a trailing
 * separator that each setter turns on. One overload describes a train's scheduled stop and marks
 * it bold and underlined when it is the train's current stop. Another describes a contracted visit
 * with its stop duration. A third shows only custom text and removes the time field.
 */
using Game.Contract;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud {
    public class Destination : MonoBehaviour {
        public TextMeshProUGUI destination;
        public TextMeshProUGUI time;        
        
        public Transform Separator { get; private set; }

        private void Awake() {
            // The separator is looked up by child name, so the row's prefab needs a child called
            // Separator.
            Separator = transform.Find("Separator");
        }

        /// <summary>
        /// Display just custom text in destination. Hides time
        /// </summary>
        /// <param name="text">Text to be displayed</param>
        public void SetCustomDestination(string text) {
            destination.text = text;
            // The time label is destroyed, not hidden, so the row cannot show a time afterwards.
            Destroy(time.gameObject);
            Destroy(time);
            Separator.gameObject.SetActive(true);
        }

        public void SetDestination(Train.Train train, StationVisit stop) {                        
            var departedLastStation = train.LastStation != null && train.LastStation.Departed;
            var nextStation = train.NextStation();
            var lastStationByTimetable = train.LastStationBySchedule();
            // A stop is current if the train has left its last station and is heading to this
            // stop, or has not left and this is its last scheduled station.
            var stopIsCurrent = departedLastStation && nextStation != null && nextStation == stop || !departedLastStation && lastStationByTimetable != null && lastStationByTimetable == stop; 
            destination.text =
                $"{stop.Station.Name} ({(stop.Track == null ? "any" : stop.Track.StationNumber.ToString())})";
            if (stopIsCurrent) {
                destination.text = $"<u><b>{destination.text}</b></u>";
            }

            if (stop.NonStop) {
                time.text = $"<i>passing</i> {new System.DateTime(stop.From.Ticks):HH\\:mm}";
            }
            else {
                time.text =
                    $"{new System.DateTime(stop.From.Ticks):HH\\:mm} - {new System.DateTime(stop.To.Ticks):HH\\:mm}";
            }

            if (stopIsCurrent) {
                time.text = $"<u><b>{time.text}</b></u>";
            }

            Separator.gameObject.SetActive(true);
        }

        public void SetDestination(ContractedStationVisit visit) {
            destination.text = visit.Station.Name;
            if (visit.NonStop) {
                time.text = "<i>passing</i>";
            }
            else {
                // Below two hours the whole length is given in minutes, e.g. 90 min. From two
                // hours on it is split, e.g. 150 min becomes 2 h 30 min.
                if (visit.Duration < System.TimeSpan.FromHours(2)) {
                    time.text = $"stops for {visit.Duration.TotalMinutes} min";
                }
                else {
                    time.text = $"stops for {(int)visit.Duration.TotalHours} h {visit.Duration.Minutes} min";
                }
            }

            Separator.gameObject.SetActive(true);
        }
    }
}
