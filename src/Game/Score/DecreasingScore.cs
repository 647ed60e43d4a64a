/*
 * Keeps a score that only falls. It starts at the value given to InitScore and loses points for
 * lateness and wrong platforms at each stop, for disposed trains that missed a stop, and one point
 * for each full 30 seconds of time reported through UpdateRealTime. Enable subscribes the handlers
 * and turns charging on, and while scoring is enabled IsGameOver reports a score of zero. Saves
 * record the seconds since the last time charge rather than an absolute time.
 */
using System;
using Game.Hud;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Score
{
    public class DecreasingScore : MonoBehaviour
    {
        //Interval of time between penalizations
        private const int SecondsForPoint = 30;

        public ScoreInfo ScoreInfo;

        // Penalización por tiempo transcurrido
        private int penalizationFromTime;

        //To calculate penalization from Time
        private int lastTimeInSeconds;
        
        private bool scoringEnabled;

        /// <summary>
        /// Summary text joining the display's message summary with the total time charge.
        /// </summary>
        public String Resume =>
            "Score overview:\n" + ScoreInfo.Resume + $"\nTime: -{penalizationFromTime}\n";

        public int Score { get; private set; }

        [Serializable]
        public class SavedDecreasingScore
        {
            private readonly int score;
            private readonly int penalizationFromTime;
            private readonly int secondsSinceLastPoint;

            public SavedDecreasingScore(DecreasingScore decreasingScore)
            {
                score = decreasingScore.Score;
                penalizationFromTime = decreasingScore.penalizationFromTime;
                // Worked numbers: saving at fixed time 500 with the last charge at 480 stores 20,
                // and loading at fixed time 100 then sets the last charge to 80.
                secondsSinceLastPoint = (int) UnityEngine.Time.fixedTime - decreasingScore.lastTimeInSeconds;
            }

            /// <summary>
            /// The time charge counts fixed time since the program started, so the last charge is
            /// put back relative to the current fixed time.
            /// </summary>
            public void Load(DecreasingScore decreasingScore)
            {
                decreasingScore.Score = score;
                decreasingScore.penalizationFromTime = penalizationFromTime;
                decreasingScore.lastTimeInSeconds = (int) UnityEngine.Time.fixedTime - secondsSinceLastPoint;
                if (decreasingScore.scoringEnabled)
                {
                    decreasingScore.UpdateText();
                }
            }
        }

        /// <summary>
        /// initialTime is the baseline for time charges, in the same seconds that UpdateRealTime
        /// receives.
        /// </summary>
        public void InitScore(int score, int initialTime)
        {
            Score = score;
            ScoreInfo.ClearMessages();
            lastTimeInSeconds = initialTime;
            UpdateText();
        }

        public void Enable()
        {
            scoringEnabled = true;
            ScoreInfo.Enable();
            EventManager.StartListening("trainStopped", TrainStopped);
            EventManager.StartListening("trainDisposed", TrainDisposed);
        }

        public void Disable()
        {
            scoringEnabled = false;
            ScoreInfo.Disable();
            EventManager.StopListening("trainStopped", TrainStopped);
            EventManager.StopListening("trainDisposed", TrainDisposed);
        }

        private void TrainDisposed(object[] args)
        {
            Train.Train train = (Train.Train) args[0];
            if (!scoringEnabled)
            {
                return;
            }

            if (train.Schedule.IsPrototype)
            {
                return;
            }

            //Did not stop in last station
            if (train.NextStation() != null)
            {
                // A missed stop costs SecondsForPoint, which is 30 points.
                var penalization = SecondsForPoint;
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{penalization} for missing {train.NextStation().Station.Name}");
                Minus(penalization);
                // Minus here does not redraw the text, so each caller does that itself.
                UpdateText();
            }
            //All right!
        }

        private void UpdateText()
        {
            ScoreInfo.Text = $"Score: {Score}";
        }

        /// <summary>
        /// Unlike the wallet, this scores any non-prototype train, with or without a contract.
        /// </summary>
        public void TrainStopped(object[] args)
        {
            Train.Train train = (Train.Train) args[0];
            if (!scoringEnabled)
            {
                return;
            }


            if (train.Schedule.IsPrototype)
            {
                return;
            }

            var scheduledStop = train.LastStationBySchedule();
            if (scheduledStop == null)
            {
                return;
            }

            UpdateScore(train, train.LastStation, scheduledStop);
        }

        private void UpdateScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            var delayPenalty = ComputeDelayPenalty(train, actualStop, scheduledStop);
            if (delayPenalty > 0)
            {
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{delayPenalty} for delay in {actualStop.Station.Name}");
            }

            var badPlatformPenalty = ComputeBadPlatformPenalty(train, actualStop, scheduledStop);
            if (badPlatformPenalty > 0)
            {
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{badPlatformPenalty} for bad platform in {actualStop.Station.Name}");
            }

            var subtrahend = delayPenalty + badPlatformPenalty;
            if (subtrahend > 0)
            {
                Minus(subtrahend);
                UpdateText();
            }
        }

        private void NewMessage(Train.Train train,string message)
        {
            ScoreInfo.DisplayAndAddMessage(train, message);                    
        }

        private void Minus(int subtrahend)
        {
            Score = Math.Max(0, Score - subtrahend);
        }

        /// <summary>
        /// A wrong platform costs one point; passes and terminus visits are never charged.
        /// </summary>
        private static int ComputeBadPlatformPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            if (actualStop.Track.Equals(scheduledStop.Track)
                || scheduledStop.NonStop || scheduledStop.Terminus)
            {
                return 0;
            }

            Debug.Log("Bad platform for train " + train.Schedule.ReportingNumber);
            return 1;
        }

        /// <summary>
        /// The charge is the lateness in whole minutes, truncated toward zero: 150 seconds late
        /// costs 2 points, and early arrivals cost nothing.
        /// </summary>
        private static int ComputeDelayPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            var secondsInMinute = 60;
            var minutes = (int)actualStop.From.Subtract(scheduledStop.From).TotalSeconds / secondsInMinute;
            Debug.Log("Difference in minutes for train " +
                      train.Schedule.ReportingNumber + " [" + actualStop.Station.Name + "]:" + minutes);

            return minutes <= 0 ? 0 : minutes;
        }

        public void UpdateRealTime(int timeInSeconds)
        {
            // While disabled, no time is charged and the baseline does not move, so after
            // re-enabling the whole gap is charged at once.
            if (!scoringEnabled)
            {
                return;
            }
            var secondsElapsed = timeInSeconds - lastTimeInSeconds;
            // The remainder is kept, because lastTimeInSeconds moves only by the seconds charged,
            // for example 75 seconds charges 2 and keeps 15.
            var penalization = secondsElapsed / SecondsForPoint;
            if (penalization > 0)
            {
                penalizationFromTime += penalization;
                Minus(penalization);
                UpdateText();
                lastTimeInSeconds += penalization * SecondsForPoint;
                // The time message belongs to no train, so null is passed.
                ScoreInfo.DisplayMessage(null, $"-{penalization} for time played");
            }
        }

        /// <summary>
        /// Minus never lets the score drop below zero, so this means the score has reached exactly
        /// zero while scoring is on.
        /// </summary>
        public bool IsGameOver()
        {
            return scoringEnabled && Score <= 0;
        }
    }
}
