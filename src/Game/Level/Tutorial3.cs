/*
 * Runs a shunting tutorial driven by one step counter. Each handler checks the current step
 * together with a station LevelChar or train head node and a reporting number before it advances.
 * CreateTimetable provides train Os1000, and a second train, Os1001, is added once Os1000 reaches
 * its destination. The steps then walk Os1001 through a locomotive detach, two shunting moves of
 * "Lo0", a reversal, a reattach and a final run. The trainStopped handler serves several steps; it
 * is removed only at step 11, when the next-level dialog is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Board.Build;
using Game.Schedule;
using Game.Time;

namespace Game.Level
{
    public class Tutorial3 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly Timetable timetable;
        private readonly NodeRepository nodeRepository;
        /// <summary>
        /// Progress counter that every handler reads and increments. Start sets it to 1,
        /// TrainDetached brings it to 7, and TrainAttached brings it to 11, the value the final
        /// trainStopped branch expects.
        /// </summary>
        private int step = 0;
        /// <summary>
        /// Track where Os1001 stopped at station 'c' when the detach step began; it anchors the
        /// dialog at step 9.
        /// </summary>
        private Railroad.Track detachedTrainTrack;
        private readonly TimeController timeController;

        public string Name => "tutorial3";
        public bool IsEndless => true;
        public bool IsBuildingEnabled => false;
        public ScoringModel ScoringModel => ScoringModel.NONE;
        public bool IsAutoRouted => true;
        public int InitialScore => throw new NotImplementedException("LevelInstance not scored");

        /// <summary>
        /// levelStations is accepted but not stored; CreateTimetable receives the stations
        /// separately.
        /// </summary>
        public Tutorial3(GameController gameController, Timetable timetable, NodeRepository nodeRepository, TimeController timeController, Dictionary<string, Railroad.Station> levelStations)
        {
            this.timeController = timeController;
            this.gameController = gameController;
            this.timetable = timetable;
            this.nodeRepository = nodeRepository;
        }

        /// <summary>
        /// TrainLibray.Setup is given the stations first, before EastToIronFalls builds a train
        /// from the library.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Railroad.Station> stations)
        {
            TrainLibray.Setup(stations);
            var trains = new List<ScheduledTrain>();
            var train = TrainLibray.EastToIronFalls("Os1000", new TimeSpan(8, 01, 0));
            // Overrides the To time of the second visit, index 1, to 8:06; Visits needs at least
            // two entries, or this indexer throws.
            train.Visits[1].To = new TimeSpan(8, 06, 0);
            trains.Add(train);
            return trains;
        }

        public void Start()
        {
            gameController.GameBoard.ActivateAll();
            var nextComponent = nodeRepository.GetNodeByName("Node:Track:2:30,2-37,2");
            gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(),
                "Create path for this train to its next station. Be aware of the correct platform.");
            EventManager.StartListening("trainStopped", TrainStopped);
            // Moves step from 0 to 1, which arms the first TrainStopped branch.
            step++;
            
        }

        private void TrainStopped(object[] args)
        {
            // args[0] is the train and args[1] the track it stopped on; each branch also matches
            // the station LevelChar and reporting number, so stops by other trains or in other
            // places are ignored.
            var track = (Railroad.Track)args[1];
            var train = (Game.Train.Train)args[0];
            if (step == 1 && track.Station.LevelChar == 'c' && train.Schedule.ReportingNumber == "Os1000")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(),
                    "Good. The next station is in the opposite direction. You can change train's direction by right clicking the train. Note that you can only change the direciton when train is stopped.");
                EventManager.StartListening("trainDirectionChanged", TrainDirectionChanged);
                step++;
            }
            else if (step == 3 && track.Station.LevelChar == 'f' && train.Schedule.ReportingNumber == "Os1000")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(), "Train arrived but late. We'll do better next time not sending train there with locomotive at the back.");
                // Departure for Os1001 is 10 seconds from now, rounded up to a whole minute:
                // 8:14:35 becomes 8:14:45 and then 8:15:00. At minute 59 the TimeSpan(h, 60, 0)
                // constructor carries into the next hour.
                TimeSpan departure = timeController.CurrentTime.Add(TimeSpan.FromSeconds(10));
                if (departure.Seconds != 0)
                {
                    departure = new TimeSpan(departure.Hours, departure.Minutes + 1, 0);
                }
                var train2 = TrainLibray.EastToIronFalls("Os1001", departure);
                timetable.AddTrain(train2);
                step++;
            }
            else if (step == 4 && track.Station.LevelChar == 'e' && train.Schedule.ReportingNumber == "Os1001")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(), "Send this train to next station according schedule. We'll change the locomotive there.");
                step++;
            }
            else if (step == 5 && track.Station.LevelChar == 'c' && train.Schedule.ReportingNumber == "Os1001")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(), "Ok, now detach the locomotive by clicking 'Detach' in the train detail.");
                // Saved here because TrainDirectionChanged needs this track at step 9, after the
                // train has been split.
                detachedTrainTrack = track;
                step++;
                // Listening starts only now, so a detach before step 6 is not seen.
                EventManager.StartListening("trainDetached", TrainDetached);
            }
            else if (step == 11 && track.Station.LevelChar == 'f' && train.Schedule.ReportingNumber == "Os1001")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(track.BoardTrack.GetPosition(), "Good! Now you can use shunting to modify the trains composition. Let's proceed to another level.");
                EventManager.StopListening("trainStopped", TrainStopped);
                // Passes 5000 to the next-level dialog; this branch is the one that ends the
                // tutorial.
                gameController.ShowNextLevelDialog(5000);
            }    
        }

        /// <summary>
        /// Handles two reversals: Os1000 at step 2, and the detached locomotive "Lo0" at step 9.
        /// The listener is removed after each one and subscribed again for the second.
        /// </summary>
        private void TrainDirectionChanged(object[] args)
        {
            var train = (Game.Train.Train)args[0];
            if (step == 2 && train.Schedule.ReportingNumber == "Os1000")
            {
                // Step 2 needs Os1000 reversed at station 'c', which the previous TrainStopped
                // branch asked for.
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(),
                    "Nice. Train will depature according schedule. Build its path to the destination. Notice how slow is train when locomotive is at the back. You can increase the speed of time with '>>' / '>>>' buttons in rigth upper corner (Space Bar cycles through them).");
                step++;
                EventManager.StopListening("trainDirectionChanged", TrainDirectionChanged);
            }
            else if (step == 9 && train.Schedule.ReportingNumber == "Lo0")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(detachedTrainTrack.GetBoardNode().GetPosition(),
                    "Once close enough, locomotive will automatically attach to the train on the shunting track.");
                step++;
                EventManager.StopListening("trainDirectionChanged", TrainDirectionChanged);
                // The locomotive now moves toward the track saved in detachedTrainTrack, and the
                // next progress event is trainAttached.
                EventManager.StartListening("trainAttached", TrainAttached);
            }
        }

        /// <summary>
        /// Takes the first trainDetached event without reading its arguments, moving step from 6 to
        /// 7.
        /// </summary>
        private void TrainDetached(object[] args)
        {
            var node = nodeRepository.GetNodeByName("Node:Track:2:0,2-4,2");
            timeController.TimeNormal();
            gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(),
                "This track segment is enclosed by shunting semaphores (you can skip them when building normal paths). Send locomotive to the shunting segment.");
            step++;
            EventManager.StopListening("trainDetached", TrainDetached);
            // Stops at semaphores are tracked by where the locomotive's head node ends up, not by
            // station.
            EventManager.StartListening("trainStoppedAtSemaphore", TrainStoppedAtSemaphore);
        }

        private void TrainStoppedAtSemaphore(object[] args)
        {
            var train = (Game.Train.Train)args[0];
            // The first stop of the locomotive on track 0,2-4,2 only moves to step 8; the listener
            // stays on for the stop at track 19,2-23,2.
            if (step == 7 && train.Head.Name == "Node:Track:2:0,2-4,2")
            {
                var node = nodeRepository.GetNodeByName("Node:Track:2:19,2-23,2");
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(),
                    "Now send the locomotive to opposite shunting segemnt. Don't forget the locomotive is facing the opposite direction so you need to reverse it by the right click.");
                step++;
            }
            else if (step == 8 && train.Head.Name == "Node:Track:2:19,2-23,2")
            {
                timeController.TimeNormal();
                gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(),
                    "Now we needs to send this locomotive back to its train. As the track is occupied, normal path can not be built to it, we shall switch the semaphore to the shunting mode.\nClick the semaphore to start building the path and then hold CTRL to highligh possible shunting tracks the locomotive can be sent to. Click the track with the train to finish building the path.\nThen reverse the locomotive to move back to its train.");
              
                // trainDirectionChanged was unsubscribed at step 2; it is subscribed again here so
                // the step 9 branch for "Lo0" can run.
                EventManager.StopListening("trainStoppedAtSemaphore", TrainStoppedAtSemaphore);
                EventManager.StartListening("trainDirectionChanged", TrainDirectionChanged);

                step++;
            }
        }

        /// <summary>
        /// Moves step from 10 to 11, so the TrainStopped branch for Os1001 at station 'f' can fire.
        /// </summary>
        private void TrainAttached(object[] args)
        {
            var train = (Game.Train.Train)args[0];
            timeController.TimeNormal();
            gameController.DisplayBoardDialog(train.Head.GetBoardNode().GetPosition(),
                "Great, now send train to its final destination – full speed ahead!");
            EventManager.StopListening("trainAttached", TrainAttached);
            EventManager.StartListening("trainStopped", TrainStopped);
            step++;
        }
    }
}
