/*
 * Keeps the player's money and experience points for contracted trains and shows them on the score
 * display. Once Enable subscribes it, each train stop is charged for lateness and a wrong platform
 * at the contract's rates. Reaching the terminus either charges a missed stop or pays the contract
 * price; if no stop was late or on the wrong track, it also grants a point and advances research.
 * Charges never take the balance below zero, and a purchase goes through only when the balance
 * covers the price.
 */
using System;
using System.Linq;
using Game.Hud;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Score
{
    public class CryptoCurrencyWallet : MonoBehaviour
    {
        public ScoreInfo ScoreInfo;
        public ResearchController ResearchController;

        public int MoneyAmount { get; private set; }
        
        private int experiencePoints;

        /// <summary>
        /// Gates both event handlers and decides whether a load redraws the score text.
        /// </summary>
        private bool economyEnabled;

        [Serializable]
        public class SavedCryptoCurrencyWallet
        {
            private readonly int moneyAmount;
            private readonly int experiencePoints;

            public SavedCryptoCurrencyWallet(CryptoCurrencyWallet wallet)
            {
                moneyAmount = wallet.MoneyAmount;
                experiencePoints = wallet.experiencePoints;
            }

            public void Load(CryptoCurrencyWallet wallet)
            {
                wallet.MoneyAmount = moneyAmount;
                wallet.experiencePoints = experiencePoints;
                // The score text is shared with DecreasingScore, so it is written only while the
                // economy is on.
                if (wallet.economyEnabled)
                {
                    wallet.UpdateText();
                }
            }
        }

        public void InitWallet(int initialAmount)
        {
            MoneyAmount = initialAmount;
            ScoreInfo.ClearMessages();
            UpdateText();
        }

        public void Enable()
        {
            economyEnabled = true;
            ScoreInfo.Enable();
            EventManager.StartListening("trainStopped", TrainStopped);
            EventManager.StartListening("trainAtTerminus", TrainScheduleFinished);
        }

        public void Disable()
        {
            economyEnabled = false;
            ScoreInfo.Disable();
            EventManager.StopListening("trainStopped", TrainStopped);
            EventManager.StopListening("trainAtTerminus", TrainScheduleFinished);
        }


        /// <summary>
        /// The price grows with the stations already bought: 500 for the first, then 1000, then
        /// 1500. When the balance falls short, nothing is deducted.
        /// </summary>
        public bool BuyStation(int boughtStationCount)
        {
        	var price = 500 * (boughtStationCount + 1);
        	if (MoneyAmount >= price)
            {
                Minus(price);
                return true;
            }
            return false;
        }

        public bool BuyAutoBlock()
        {
            if (MoneyAmount >= 1000)
            {
                Minus(1000);
                return true;
            }
            return false;
        }

        private void TrainScheduleFinished(object[] args)
        {
            Train.Train train = (Train.Train) args[0];
            if (!IsEligible(train))
            {
                return;
            }
            // Read before the missed-stop check, but paid only when the train did stop at its last
            // station.
            int paymentPerTrain = train.Schedule.Contract.PaymentPerTrain;
            //Did not stop in last station
            if (train.NextStation() != null)
            {
                // A train with a station still ahead is charged and gets neither the payment nor a
                // point.
                int missedStopPenalization = train.Schedule.Contract.MissedStopPenalization;
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{missedStopPenalization} for missing {train.NextStation().Station.Name}");
                Minus(missedStopPenalization);
                return;
            }
            NewMessage(train, $"{train.Schedule.ReportingNumber}: +{paymentPerTrain} for train {train.Schedule.ReportingNumber}");
            Plus(paymentPerTrain);
            // Actual and scheduled stops are paired in order, and the walk ends with the shorter
            // list. These penalties only decide the point; no money is taken here, since charging
            // happens in TrainStopped.
            var actualStop = train.Stops.GetEnumerator();
            var scheduledStop = train.Schedule.Visits.GetEnumerator();
            var advance = true;
            while (actualStop.MoveNext() && scheduledStop.MoveNext())
            {
                var delayPenalty = ComputeDelayPenalty(train, actualStop.Current, scheduledStop.Current);
                var badPlatformPenalty = ComputeBadPlatformPenalty(train, actualStop.Current, scheduledStop.Current);
                if (delayPenalty > 0 || badPlatformPenalty > 0)
                {
                    advance = false;
                    break;
                }
            }
            actualStop.Dispose();
            scheduledStop.Dispose();
            
            //All right!
            if (advance)
            {
                ++ experiencePoints;
                ResearchController.Advance();
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // The n0 format adds group separators and drops decimals for the current culture; for
            // example, 12500 shows as 12,500 under English cultures.
            ScoreInfo.Text = $"Money: {MoneyAmount:n0}\tPoints: {experiencePoints:n0}";
        }

        private void TrainStopped(object[] args)
        {
            Train.Train train = (Train.Train) args[0];
            if (!IsEligible(train))
            {
                return;
            }
            // A null scheduled stop means nothing is compared or charged.
            var scheduledStop = train.LastStationBySchedule();
            if (scheduledStop == null)
            {
                return;
            }
            var actualStop = train.LastStation;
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
            // Both penalties go through one Minus call, so the zero clamp applies once; 3 minutes
            // late at a delay rate of 10 plus a platform penalty of 50 takes 80.
            var subtrahend = delayPenalty + badPlatformPenalty;
            if (subtrahend > 0)
            {
                Minus(subtrahend);
            }
        }

        /// <summary>
        /// Only contracted, non-prototype trains count, and only while the economy is on.
        /// </summary>
        private bool IsEligible(Train.Train train)
        {
            if (!economyEnabled)
            {
                return false;
            }

            if (train.Schedule.Contract == null)
            {
                return false;
            }

            if (train.Schedule.IsPrototype)
            {
                return false;
            }

            return true;
        }

        private void NewMessage(Train.Train train, string message)
        {
            ScoreInfo.DisplayAndAddMessage(train, message);
        }

        private void Plus(int addend)
        {
            MoneyAmount += addend;
            UpdateText();
        }

        /// <summary>
        /// Clamped at zero: a balance of 100 charged 250 becomes 0.
        /// </summary>
        private void Minus(int subtrahend)
        {
            MoneyAmount = Math.Max(0, MoneyAmount - subtrahend);
            UpdateText();
        }

        /// <summary>
        /// No platform charge applies when the actual track equals the scheduled one, or when the
        /// scheduled visit is a pass or the terminus.
        /// </summary>
        private static int ComputeBadPlatformPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            if (actualStop.Track.Equals(scheduledStop.Track)
                || scheduledStop.NonStop || scheduledStop.Terminus)
            {
                return 0;
            }

            Debug.Log("Bad platform for train " + train.Schedule.ReportingNumber);
            return train.Schedule.Contract.WrongPlatformPenalization;
        }

        /// <summary>
        /// Lateness is the difference between arrival times in whole minutes, truncated toward
        /// zero: 150 seconds late gives 2, 59 seconds gives 0, and early arrivals give nothing. The
        /// charge is those minutes times the contract's delay rate.
        /// </summary>
        private static int ComputeDelayPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            var secondsInMinute = 60;
            var minutes = (int)actualStop.From.Subtract(scheduledStop.From).TotalSeconds / secondsInMinute;
            Debug.Log("Difference in minutes for train " +
                      train.Schedule.ReportingNumber + " [" + actualStop.Station.Name + "]:" + minutes);

            return minutes <= 0 ? 0 : minutes * train.Schedule.Contract.DelayPenalization;
        }
    }
}
