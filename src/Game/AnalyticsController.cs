/*
 * Sends analytics for the level currently running, using game time from TimeController. It hears
 * level start, completion and failure through EventManager and reports each one. While a level
 * runs, Update sends a status event every ten minutes of game time with contract counts, and with
 * money for economy levels. The first train detach and first train attach are each reported once.
 * SavedAnalyticsController copies this state so a loaded game keeps its schedule and one-time
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Level;
using Game.Score;
using Game.Time;
using Game.Train;
using UnityEngine;
using UnityEngine.Analytics;

namespace Game {
    public class AnalyticsController : MonoBehaviour {
        /// <summary>
        /// Measured in game time from TimeController, not real time.
        /// </summary>
        private static readonly TimeSpan EVENT_PERIOD = TimeSpan.FromMinutes(10);

        public TimeController TimeController;
        public CryptoCurrencyWallet Wallet;
        public ContractController ContractController;
        public DecreasingScore DecreasingScore;

        /// <summary>
        /// Builds a new dictionary on each access, so callers can add keys to it without changing
        /// the data another event sends.
        /// </summary>
        private Dictionary<string, object> EventData => new Dictionary<string, object> {
            {"gametime", TimeController.CurrentTime}
        };

        private string currentLevel;
        private ScoringModel currentLevelScoringModel;
        private bool locomotiveDetached;
        private bool trainsMerged;
        /// <summary>
        /// Game time at which the next status event is due; it is set when a level starts.
        /// </summary>
        private TimeSpan nextStatusEvent;

        private void Awake() {
            EventManager.StartListening(EventManager.TrainDetached, TrainDetached);
            EventManager.StartListening(EventManager.TrainAttached, TrainAttached);
            EventManager.StartListening(EventManager.LevelStarted, LevelStarted);
            EventManager.StartListening(EventManager.LevelCompleted, LevelCompleted);
            EventManager.StartListening(EventManager.LevelFailed, LevelFailed);
        }

        private void Update() {
            // A null level means none is running, either before LevelStarted or after completion
            // or failure.
            if (currentLevel == null) {
                return;
            }

            if (TimeController.CurrentTime < nextStatusEvent) {
                return;
            }

            // Advances from the old due time, not from the current time. If game time jumps past
            // several periods, one event goes out per frame until it catches up. Example: due at
            // 10 min, time now 35 min, so events fire on the next frames and the due time moves to
            // 20, 30 and 40.
            nextStatusEvent += EVENT_PERIOD;

            var eventData = EventData;

            // Money is only sent for economy levels.
            if (currentLevelScoringModel == ScoringModel.ECONOMY) {
                eventData["money"] = Wallet.MoneyAmount;
            }

            eventData["contracts.trial"] =
                ContractController.Contracts.Count(contract => contract.Status == ContractStatus.TRIAL);
            eventData["contracts.active"] =
                ContractController.Contracts.Count(contract => contract.Status == ContractStatus.ACTIVE);
            eventData["contracts.rejected"] =
                ContractController.Contracts.Count(contract => contract.Status == ContractStatus.REJECTED);
            // Status is sent as a LevelUp event under the current level's name.
            AnalyticsEvent.LevelUp(currentLevel, eventData);
        }

        private void TrainDetached(object[] args) {
            // Unsubscribes on the first call. The flag also covers a loaded game whose first
            // detach was already reported, so nothing is sent twice.
            EventManager.StopListening(EventManager.TrainDetached, TrainDetached);
            if (locomotiveDetached) {
                return;
            }

            AnalyticsEvent.FirstInteraction(EventManager.TrainDetached, EventData);
            locomotiveDetached = true;
        }

        private void TrainAttached(object[] args) {
            // Same one-time pattern as TrainDetached, for the first merge of trains.
            EventManager.StopListening(EventManager.TrainAttached, TrainAttached);
            if (trainsMerged) {
                return;
            }

            AnalyticsEvent.FirstInteraction(EventManager.TrainAttached, EventData);
            trainsMerged = true;
        }


        private void LevelStarted(object[] args) {
            // Expects the LevelDefinition as the first argument of the event.
            var levelDefinition = (LevelDefinition) args[0];
            currentLevel = levelDefinition.Name;
            currentLevelScoringModel = levelDefinition.ScoringModel;
            AnalyticsEvent.LevelStart(currentLevel);
            // The first status event is due one period after the start.
            nextStatusEvent = TimeController.CurrentTime + EVENT_PERIOD;
        }


        private void LevelCompleted(object[] args) {
            var customEventData = new Dictionary<string, object>();
            // Score is only sent for decreasing-score levels.
            if (currentLevelScoringModel == ScoringModel.DECREASING_SCORE) {
                customEventData.Add("score", DecreasingScore.Score);
            }

            AnalyticsEvent.LevelComplete(currentLevel, customEventData);
            // Clearing the level stops the periodic status events in Update.
            currentLevel = null;
        }

        private void LevelFailed(object[] args) {
            AnalyticsEvent.LevelFail(currentLevel);
            currentLevel = null;
        }

        /// <summary>
        /// Serializable snapshot of this controller's private fields; Load writes them back onto an
        /// existing controller.
        /// </summary>
        [Serializable]
        public class SavedAnalyticsController {
            private readonly string currentLevel;
            private readonly bool locomotiveDetached;
            private readonly ScoringModel currentLevelScoringModel;
            private readonly bool trainsMerged;
            private readonly TimeSpan nextStatusEvent;

            public SavedAnalyticsController(AnalyticsController analyticsController) {
                currentLevel = analyticsController.currentLevel;
                currentLevelScoringModel = analyticsController.currentLevelScoringModel;
                locomotiveDetached = analyticsController.locomotiveDetached;
                trainsMerged = analyticsController.trainsMerged;
                nextStatusEvent = analyticsController.nextStatusEvent;
            }

            public void Load(AnalyticsController analyticsController) {
                analyticsController.currentLevel = currentLevel;
                analyticsController.currentLevelScoringModel = currentLevelScoringModel;
                analyticsController.locomotiveDetached = locomotiveDetached;
                analyticsController.trainsMerged = trainsMerged;
                analyticsController.nextStatusEvent = nextStatusEvent;
            }
        }
    }
}
