/*
 * Runs the train simulation once per frame and manages every train's lifecycle: spawning scheduled
 * trains onto free station tracks, logging station stops, releasing departures, disposing or
 * converting finished trains, and splitting or merging trains during shunting. Tick fixes the
 * order of these steps each frame, and they all share the Trains list, the queue of schedules
 * waiting for a track and the history that maps each schedule to its spawned train. Other
 * components learn of changes only through EventManager events such as "trainSpawned",
 * "trainStopped" and "trainDisposed". SavedTrainController captures this shared state and rebuilds
 * it on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Scene component that owns the live Train objects and their BoardTrain views; other code
    /// reaches trains through Trains, TrainHistory and the public spawn, dispose and shunting
    /// methods.
    /// </summary>
    public class TrainController : MonoBehaviour
    {
        /// <summary>
        /// Minimum dwell for a scheduled, non-prototype stop: LogVisit never sets a departure
        /// earlier than arrival plus this.
        /// </summary>
        public static readonly TimeSpan SHORTEST_POSSIBLE_STOP = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Dwell given to implicit stops, and the minimum dwell for prototype schedules in
        /// LogVisit.
        /// </summary>
        public static readonly TimeSpan DEFAULT_STOP_DURATION = TimeSpan.FromMinutes(1);
        public Timetable Timetable;
        public GameBoard GameBoard;
        public BoardTrain TrainPrefab;
        public TimeController TimeController;
        public ModalDialog ModalDialog;
        /// <summary>
        /// Maps each scheduled train to the Train spawned for it, or to null while it has not been
        /// spawned; InitTrainHistory seeds it and SpawnTrain fills it.
        /// </summary>
        private readonly Dictionary<ScheduledTrain, Train.Train> trainHistory = new Dictionary<ScheduledTrain, Train.Train>();
        /// <summary>
        /// Counter for the "Lo" reporting numbers of ad hoc locomotives; it is saved and restored
        /// so names keep counting after a load.
        /// </summary>
        private int locomotiveNumber = 0;


        public List<Train.Train> Trains { get; private set; } = new List<Train.Train>();
        public Dictionary<ScheduledTrain, Train.Train> TrainHistory => trainHistory;
        /// <summary>
        /// Schedules that are due but found no free track; SpawnWaiting retries them every frame.
        /// </summary>
        private List<ScheduledTrain> waitingForTrack = new List<ScheduledTrain>();


        private void Awake()
        {
            // The "shortShunting" event is answered with a modal dialog naming the stopped train.
            EventManager.StartListening("shortShunting", ShortShunting);
        }


        private void Update()
        {
            Tick();
        }


        private void Tick()
        {
            // Order matters: visits are logged before departures are checked, and finished trains
            // are disposed before spawning, because DisposeTrain releases the nodes they held and
            // a track freed this frame can then take a new train at once. Queued schedules get a
            // track before newly due ones.
            LogVisits();
            Depart();
            DisposeFinishedTrains();
            SpawnWaiting();
            SpawnNew();
            MoveTrains();
            MergeTrains();
        }


        /// <summary>
        /// Clears board trains and the live list, the track queue and the locomotive counter, but
        /// leaves TrainHistory untouched; the save loader rebuilds the history separately.
        /// </summary>
        public void Clear()
        {
            Trains.ForEach(train =>
            {
                if (train.BoardTrain != null)
                {
                    train.BoardTrain.Clear();
                }
            });
            Trains.Clear();
            waitingForTrack.Clear();
            locomotiveNumber = 0;
        }


        /// <summary>
        /// Every scheduled train starts mapped to null, so TrainsToDispatchCount counts it until it
        /// is spawned and later disposed.
        /// </summary>
        public void InitTrainHistory(List<ScheduledTrain> scheduledTrains)
        {
            TrainHistory.Clear();
            scheduledTrains.ForEach(train => TrainHistory.Add(train, null));
        }


        public Train.Train GetTrainByReportingNumber(string reportingNumber)
        {
            // Returns the first live train with that reporting number, or null when none is on the
            // board.
            return Trains.Find(train => train.Schedule.ReportingNumber == reportingNumber);
        }


        private void MoveTrains()
        {
            Trains.ForEach(train => train.BoardTrain.Move());
        }


        /// <summary>
        /// A visit is logged only when the whole train sits on one node (head and tail equal) and
        /// that node is a station track the train should visit.
        /// </summary>
        private void LogVisits()
        {
            if (Trains == null)
            {
                return;
            }

            Trains.ForEach(train =>
            {
                if (train.Head == null || train.Tail == null)
                {
                    return;
                }
                if (train.Head != train.Tail)
                {
                    return;
                }
                
                if (train.StationTrackToVisit(train.Head))
                {
                    LogVisit(train, (Track) train.Head);
                }
            });
        }




        /// <summary>
        /// Decides whether a train on a station track records a stop. A moving train records only a
        /// scheduled non-stop pass; a stopped train records an implicit stop, a non-stop pass or a
        /// regular stop, and each recorded visit raises "trainStopped".
        /// </summary>
        private void LogVisit(Train.Train train, Track track)
        {
            Station station = track.Station;
            StationVisit scheduledVisit = train.Schedule.Visits.Find(stop => Equals(stop.Station, station));
            bool implicitStop = train.ImplicitUnvisited(track);

            // Neither scheduled at this station nor an implicit stop: nothing to record.
            if (scheduledVisit == null && !implicitStop)
            {
                Debug.Log("Destination not found in train schedule");
                return;
            }
            
            // Past this check, a moving train that is not an implicit stop must have a scheduled
            // visit, since the null case already returned above.
            if (train.CurrentVelocity != 0)
            {
                if (implicitStop)
                {
                    return;
                }

                if (!scheduledVisit.NonStop)
                {
                    return;
                }
            }
            
            StationVisit nextStop;
            if (implicitStop)
            {
                // Implicit stops get a fixed dwell, e.g. arrival at 10:00:00 gives departure at
                // 10:01:00, and are never a terminus.
                TimeSpan to = TimeController.CurrentTime + DEFAULT_STOP_DURATION;
                nextStop = new StationVisit(TimeController.CurrentTime, to, station, track, false, train.Direction);
            }
            else if (scheduledVisit.NonStop)
            {
                // Non-stop passes are logged with the arrival time only.
                nextStop = new StationVisit(TimeController.CurrentTime, station, track, train.Direction);
            }
            else
            {
                TimeSpan scheduledDeparture = scheduledVisit.To;
                // The departure is the later of the scheduled time and the earliest allowed one.
                // Example: now 10:00:00, scheduled departure 10:00:20, non-prototype minimum
                // 10:00:30, so the stop ends 10:00:30; a late train cannot shorten its dwell below
                // the minimum.
                TimeSpan minimumDeparture = TimeController.CurrentTime + (train.Schedule.IsPrototype ? DEFAULT_STOP_DURATION : SHORTEST_POSSIBLE_STOP);

                TimeSpan newVisitTo = scheduledDeparture.CompareTo(minimumDeparture) > 0 ? scheduledDeparture : minimumDeparture;

                nextStop = new StationVisit(TimeController.CurrentTime, newVisitTo, station, track, scheduledVisit.Terminus, train.Direction);
            }
            train.AddVisit(nextStop);
            EventManager.TriggerEvent("trainStopped", train, track);
        }


        /// <summary>
        /// Marks the last logged stop as departed once its end time is strictly before the current
        /// time; a train with no further station raises "trainAtTerminus" first.
        /// </summary>
        private void Depart()
        {
            if (Trains == null)
            {
                return;
            }

            // ToList snapshots the matching trains before the loop, so each is handled once per
            // frame.
            Trains.Where(train => train.LastStation != null && !train.LastStation.Departed && train.LastStation.To.CompareTo(TimeController.CurrentTime) < 0).ToList().ForEach(train =>
            {
                if (train.NextStation() == null)
                {
                    EventManager.TriggerEvent("trainAtTerminus", train);
                }
                train.LastStation.Departed = true;
                // A train waiting for reuse keeps its station stop reason and stays put even
                // though the stop is marked departed.
                if (!train.WaitingForReuse)
                {
                    train.StopReasons.Remove(StopReason.Station);
                }
            });
        }


        
        /// <summary>
        /// Replaces a train by the schedule it converts to, on the same head track and with the
        /// same BoardTrain, which is kept because disposal here skips destroying it. Position, stop
        /// reasons, velocity, vehicles and direction are copied so the conversion causes no jump on
        /// the board.
        /// </summary>
        public void ConvertTrain(Train.Train train)
        {
            // Read before disposal, which releases the nodes the old train occupied.
            Track head = (Track)train.Head;
            DisposeTrain(train, false);
            Train.Train newTrain = SpawnTrain(train.Schedule.ConvertsTo, head, train.BoardTrain);
            newTrain.HeadPosition = train.HeadPosition;
            newTrain.StopReasons = new HashSet<StopReason>(train.StopReasons);
            newTrain.CurrentVelocity = train.CurrentVelocity;
            newTrain.Vehicles = new List<Vehicle>(train.Vehicles);
            newTrain.Direction = train.Direction;
            train.BoardTrain.Refresh();
            // The new schedule is also registered with the repository so it is known like any
            // other scheduled train.
            GameController.ScheduledTrainRepository.AddTrain(train.Schedule.ConvertsTo);
        }

        
        /// <summary>
        /// A train is finished when head and tail are both on a Sink, or when its last stop is a
        /// terminus it has already departed and the schedule does not keep it there.
        /// </summary>
        private void DisposeFinishedTrains()
        {
            if (Trains == null)
            {
                return;
            }

            // && binds tighter than ||, so the two Sink tests form one case and the terminus tests
            // the other.
            Trains.Where(train => train.Head is Sink && train.Tail is Sink || (train.Stops.Any() && train.Stops.Last().Terminus
                                                                                                  && train.Stops.Last().Departed
                                                                                                  && !train.Schedule.KeepAtTerminus))
                .ToList().ForEach(train =>
                {
                    if (train.Schedule.ConvertsTo == null)
                    {
                        DisposeTrain(train);
                    }
                    else
                    {
                        ConvertTrain(train);
                    }
                });
        }


        /// <summary>
        /// Takes at most one due schedule from the timetable per frame; if no track is free it
        /// joins the waiting queue instead of being dropped.
        /// </summary>
        private void SpawnNew()
        {
            ScheduledTrain newTrain = Timetable.NextToPrepare(TimeController.CurrentTime);
            if (newTrain == null)
            {
                return;
            }

            // Schedules with ConvertsFrom set are never spawned here; in this class such a
            // schedule enters play only through ConvertTrain.
            if (newTrain.ConvertsFrom != null)
            {
                return;
            }

            Track trackToPut = FindFreeTrack(newTrain);
            if (trackToPut == null)
            {
                waitingForTrack.Add(newTrain);
            }
            else
            {
                SpawnTrain(newTrain, trackToPut);
            }
        }


        /// <summary>
        /// Registers a schedule from outside the timetable and queues it; it appears on the board
        /// in a later SpawnWaiting once a track is free.
        /// </summary>
        public void AddWaiting(ScheduledTrain scheduledTrain)
        {
            GameController.ScheduledTrainRepository.AddTrain(scheduledTrain);
            waitingForTrack.Add(scheduledTrain);
        }


        private void SpawnWaiting()
        {
            if (waitingForTrack == null)
            {
                return;
            }

            // Spawned schedules are collected and removed after the loop, since removing from a
            // List while ForEach runs over it throws.
            HashSet<ScheduledTrain> spawned = new HashSet<ScheduledTrain>();
            waitingForTrack.ForEach(train =>
            {
                Track trackToPut = FindFreeTrack(train);
                if (trackToPut != null)
                {
                    SpawnTrain(train, trackToPut);
                    spawned.Add(train);
                }
            });
            
            waitingForTrack.RemoveAll(spawned.Contains);
        }


        [DebugMethod]
        public void SpawnDebugTrain(Track trackToPut)
        {
            // Builds a fixed eastbound test train that stops at the repository's first station and
            // ends there as terminus.
            ScheduledTrain newTrain = new ScheduledTrainBuilder("xxxx", TimeController.CurrentTime, RailroadDirection.East)
                .HavingMaxSpeed(200)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .WithStop(GameController.StationRepository.GetFirst(), 1, TimeSpan.FromMinutes(1))
                .WithTransit(TimeSpan.FromSeconds(30))
                .WithTerminus(GameController.StationRepository.GetFirst(), 1)
                .Build();

            SpawnTrain(newTrain, trackToPut);
        }


        /// <summary>
        /// Creates the board view under the game board with local transform values kept, then
        /// builds the train around it.
        /// </summary>
        private Train.Train SpawnTrain(ScheduledTrain newTrain, Track trackToPut)
        {
            BoardTrain boardTrain = Instantiate(TrainPrefab);
            boardTrain.transform.SetParent(GameBoard.transform, false);

            return SpawnTrain(newTrain, trackToPut, boardTrain);
        }


        /// <summary>
        /// Shared by normal spawning and ConvertTrain: the history entry for the schedule is
        /// overwritten with the new Train, which is added to the live list before "trainSpawned" is
        /// raised.
        /// </summary>
        private Train.Train SpawnTrain(ScheduledTrain newTrain, Track trackToPut, BoardTrain boardTrain)
        {
            Train.Train newTrainObject = ScriptableObject.CreateInstance<Train.Train>();
            newTrainObject.InitTrain(newTrain, trackToPut, boardTrain);
            TrainHistory[newTrainObject.Schedule] = newTrainObject;
            Trains.Add(newTrainObject);
            EventManager.TriggerEvent("trainSpawned", newTrainObject);
            return newTrainObject;
        }

        /// <summary>
        /// Gives an already built Train (a detached locomotive) its board view and links both sides
        /// before the first Refresh.
        /// </summary>
        private void SpawnLoadedTrain(Train.Train train)
        {
            BoardTrain boardTrain = Instantiate(TrainPrefab);
            boardTrain.transform.SetParent(GameBoard.transform, false);

            train.BoardTrain = boardTrain;
            boardTrain.Train = train;
            train.BoardTrain.Refresh();
        }


        public void DisposeTrain(Train.Train train)
        {
            DisposeTrain(train, true);
        }


        /// <summary>
        /// Removes the train from play: it leaves the live list, every occupied node releases it,
        /// and both the train and its schedule are flagged disposed so the history counts it as
        /// done. ConvertTrain passes false to keep the board view for the replacement train.
        /// </summary>
        private void DisposeTrain(Train.Train train, bool destroyBoardTrain)
        {
            Trains.Remove(train);
            train.OccupiedNodes.ForEach(node => node.ReleaseTrain(train));
            train.Disposed = true;
            train.Schedule.Disposed = true;
            if (destroyBoardTrain)
            {
                Destroy(train.BoardTrain.gameObject);
            }
            EventManager.TriggerEvent("trainDisposed", train);
        }


        /// <summary>
        /// Uses the schedule's preparation track when free; otherwise the last free track in the
        /// station's Tracks values in iteration order, or null when the station has none.
        /// </summary>
        private static Track FindFreeTrack(ScheduledTrain newTrain)
        {
            Track trackToPut = null;
            if (newTrain.PrepareTrack.AllocationState == Node.State.Free)
            {
                trackToPut = newTrain.PrepareTrack;
            }
            else
            {
                foreach (Track track in newTrain.PrepareTrack.Station.Tracks.Values)
                {
                    if (track.AllocationState == Node.State.Free)
                    {
                        trackToPut = track;
                    }
                }
            }
            return trackToPut;
        }


        /// <summary>
        /// Splits one end locomotive off a train as a new ad hoc train. A locomotive only at the
        /// front leaves westward and only at the rear eastward; with locomotives at both ends it
        /// leaves opposite to the train's direction. A train with no end locomotive is left
        /// unchanged.
        /// </summary>
        public void DetachLocomotive(Train.Train originalTrain)
        {
            RailroadDirection newTrainDirection;
            if (originalTrain.Vehicles.First() is Locomotive && originalTrain.Vehicles.Last() is Locomotive)
            {
                newTrainDirection = originalTrain.Direction.Opposite();
            }
            else if (originalTrain.Vehicles.First() is Locomotive)
            {
                newTrainDirection = RailroadDirection.West;
            }
            else if (originalTrain.Vehicles.Last() is Locomotive)
            {
                newTrainDirection = RailroadDirection.East;
            }
            else
            {
                return;
            }

            const float safeDistance = 0f;
            // West takes the first vehicle and East the last, matching the cases above.
            Vehicle detachedLocomotive = newTrainDirection == RailroadDirection.West ? originalTrain.Vehicles.First() : originalTrain.Vehicles.Last();
            float newHeadPosition;
            float newHeadPositionFromRear;
            // Leaving in the opposite direction is only handled when the whole train is on one
            // node, since the new head position is measured from the other end of that node.
            if (newTrainDirection != originalTrain.Direction)
            {
                if (originalTrain.Head != originalTrain.Tail)
                {
                    return;
                }
                // Example: node length 100, train head at 70 and length 40, so the rear is at 30
                // and the locomotive's head, measured from the far end, is 100 - 30 = 70; the
                // original train keeps its head at 70.
                float rearPosition = originalTrain.HeadPosition - originalTrain.Length;
                float totalLength = originalTrain.Head.Length;
                float remainingLength = totalLength - rearPosition;
                newHeadPosition = remainingLength + safeDistance;
                newHeadPositionFromRear = originalTrain.HeadPosition;
            }
            else
            {
                newHeadPosition = originalTrain.HeadPosition + safeDistance;
                // Same direction: the locomotive keeps the head position and the rest of the
                // train's head moves back one piece, e.g. 70 becomes 70 - PieceLength.
                newHeadPositionFromRear = originalTrain.HeadPosition - TrainMetrics.PieceLength;
            }

            Train.Train newTrain = ScriptableObject.CreateInstance<Train.Train>();
            // The new train gets its own numbered locomotive schedule with no stops.
            newTrain.Schedule = CreateLocomotiveSchedule();
            newTrain.StopReasons = new HashSet<StopReason>();
            newTrain.Direction = newTrainDirection;
            newTrain.Stops = new List<StationVisit>();
            newTrain.Vehicles = new List<Vehicle> {detachedLocomotive};
            newTrain.HeadPosition = newHeadPosition;
            newTrain.CurrentVelocity = originalTrain.CurrentVelocity;
            newTrain.AdHoc = true;
            // Only the original head node is recorded as occupied by the new train.
            newTrain.OccupiedNodes = new List<Node> { originalTrain.Head };

            originalTrain.HeadPosition = newHeadPositionFromRear;
            originalTrain.Vehicles.Remove(detachedLocomotive);
            originalTrain.BoardTrain.Refresh();

            SpawnLoadedTrain(newTrain);
            Trains.Add(newTrain);
            EventManager.TriggerEvent("trainDetached", originalTrain, newTrain);
        }


        /// <summary>
        /// Places a lone ad hoc locomotive on a shunting track. The preparation visit is needed for
        /// spawning, then the visit list is cleared so the locomotive carries no station stops.
        /// </summary>
        public Train.Train SpawnFreeLocomotive(Track shuntingTrack, RailroadDirection direction)
        {
            
            StationVisit preparationVisit = new StationVisit(TimeController.CurrentTime, shuntingTrack.Station, shuntingTrack, direction);
            ScheduledTrain schedule = CreateLocomotiveSchedule(preparationVisit);
            Train.Train locomotive = SpawnTrain(schedule, shuntingTrack);
            locomotive.AdHoc = true;
            locomotive.Schedule.Visits.Clear();
            return locomotive;
        }


        /// <summary>
        /// Builds an ad hoc schedule named "Lo" plus the counter (the first is "Lo0"), holding the
        /// given origin visit and vehicle or, by default, no visits and one new Locomotive, and
        /// registers it with the repository.
        /// </summary>
        private ScheduledTrain CreateLocomotiveSchedule([CanBeNull] StationVisit origin = null, [CanBeNull] Vehicle vehicle = null)
        {
            ScheduledTrain schedule = new ScheduledTrain($"Lo{locomotiveNumber++}",
                55.555556f,
                origin != null ? new List<StationVisit>{ origin } : new List<StationVisit>(),
                vehicle != null ? new List<Vehicle>{ vehicle } : new List<Vehicle>{ new Locomotive() },
                false,
                null);
            GameController.ScheduledTrainRepository.AddTrain(schedule);
            return schedule;
        }


        /// <summary>
        /// Collects the distinct shunting operations on tracks occupied by trains that have a board
        /// view, and joins each pair the shunting reports ready. The ad hoc train's vehicles are
        /// added to the other train, which lives on, and the ad hoc one is disposed.
        /// </summary>
        private void MergeTrains()
        {
            List<Shunting> shuntings = Trains
                .Where(train => train.BoardTrain != null)
                .SelectMany(train => train.OccupiedNodes)
                .OfType<Track>()
                .Where(track => track.AllocationState == Node.State.Shunting)
                .Distinct()
                .Select(track => track.Shunting)
                .ToList();

            shuntings.ForEach(shunting =>
            {
                // Null means the shunting has no pair ready to join this frame; otherwise the
                // array holds the two trains in order.
                Train.Train[] toMerge = shunting.TrainsToMerge();
                if (toMerge == null)
                {
                    return;
                }

                Train.Train firstTrain = toMerge[0];
                Train.Train secondTrain = toMerge[1];
                if (!firstTrain.AdHoc && !secondTrain.AdHoc)
                {
                    throw new NotImplementedException("if both trains not being ad hoc, merging does not work yet");
                }
                // If both are ad hoc, the first train is the one kept.
                Train.Train destinationTrain = firstTrain.AdHoc ? secondTrain : firstTrain;
                Train.Train mergedTrain = destinationTrain == firstTrain ? secondTrain : firstTrain;

                if (mergedTrain == secondTrain)
                {
                    // destinationTrain is the first train, add after
                    destinationTrain.Vehicles.AddRange(mergedTrain.Vehicles);
                }
                else
                {
                    // destinationTrain is the second train, add before
                    destinationTrain.Vehicles.InsertRange(0, mergedTrain.Vehicles);
                }

                // The head moves forward by the added length when the added vehicles end up ahead
                // in travel direction. Example: eastbound first train with head at 50 taking a
                // 30-long train behind it ends with head at 80.
                if ((destinationTrain.Direction == RailroadDirection.East && destinationTrain == firstTrain) ||
                    (destinationTrain.Direction == RailroadDirection.West && destinationTrain == secondTrain))
                {
                    destinationTrain.HeadPosition += mergedTrain.Length;
                }

                // After joining, matching directions trigger ChangeDirection on the kept train;
                // otherwise only its view is refreshed.
                if (destinationTrain.Direction == mergedTrain.Direction)
                {
                    destinationTrain.ChangeDirection();
                }
                else
                {
                    destinationTrain.BoardTrain.Refresh();
                }
                // The kept train may move again once the shunting stop reason is gone.
                destinationTrain.StopReasons.Remove(StopReason.Shunting);
                EventManager.TriggerEvent("trainAttached", destinationTrain);

                DisposeTrain(mergedTrain);
            });
        }


        public void ChangeTrainDirection(Train.Train train)
        {
            train.ChangeDirection();
            EventManager.TriggerEvent("trainDirectionChanged", train);
        }
        
        
        /// <summary>
        /// Total count of scheduled trains (that should be reported in the game result screen).
        /// </summary>
        public int TotalTrainsCount()
        {
            return TrainHistory.Count;
        }
        
        /// <summary>
        /// Counts schedules not yet spawned (null entry) plus spawned trains not yet disposed.
        /// </summary>
        public int TrainsToDispatchCount()
        {
            return TrainHistory.Values.Count(train => train == null || !train.Disposed);
        }

        /// <summary>
        /// Handler for "shortShunting"; the first event argument is the train that stopped.
        /// </summary>
        private void ShortShunting(params object[] attributes)
        {
            Train.Train train = (Train.Train) attributes[0];
            ModalDialog.ShowModalDialog("Invalid Shunting", $"Not enough space on shunting track. Train {train.Schedule.ReportingNumber} stopped until resolved");
        }
        
        /// <summary>
        /// Serializable snapshot of the controller: full state of live trains, references to
        /// waiting and historical schedules, and the locomotive counter.
        /// </summary>
        [Serializable]
        public class SavedTrainController
        {
            private readonly List<SavedTrainFull> trains;
            private readonly List<ScheduledTrain.SavedScheduledTrainReference> waitingForTrack;
            private readonly int locomotiveNumber;
            private readonly List<ScheduledTrain.SavedScheduledTrainReference> history;

            public SavedTrainController(TrainController trainController)
            {
                trains = trainController.Trains.Select(train => new SavedTrainFull(train)).ToList();
                waitingForTrack = trainController.waitingForTrack.Select(train => new ScheduledTrain.SavedScheduledTrainReference(train)).ToList();
                locomotiveNumber = trainController.locomotiveNumber;
                // Only the history keys are saved; the Train values are rebuilt on load from the
                // schedules' disposed flags and the restored live trains.
                history = trainController.TrainHistory.Keys.Select(train => new ScheduledTrain.SavedScheduledTrainReference(train)).ToList();
            }


            /// <summary>
            /// Rebuilds live trains with fresh board views, the waiting queue, the history and the
            /// counter from the snapshot.
            /// </summary>
            public void Load(TrainController trainController)
            {
                trainController.Clear();
                // Clear runs first, so old board trains are removed and the counter is reset
                // before the saved values are applied.
                trainController.Trains = trains.Select(savedTrain =>
                {
                    BoardTrain boardTrain = Instantiate(trainController.TrainPrefab);
                    boardTrain.transform.SetParent(trainController.GameBoard.transform, false);
                    Train.Train train = savedTrain.Load(boardTrain);
                    train.BoardTrain.Refresh();
                    return train;
                })
                .ToList();

                trainController.waitingForTrack = waitingForTrack.Select(train => train.Load()).ToList();

                // The history is keyed by the restored schedules. A disposed schedule gets a
                // disposed stand-in train, so it does not count as still to dispatch.
                trainController.TrainHistory.Clear();
                history.Select(reference => reference.Load()).ForEach(schedule =>
                {
                    // Schedules neither disposed nor among the live trains are restored with a
                    // null entry, i.e. not yet spawned.
                    Train.Train disposed = schedule.Disposed ? ScriptableObject.CreateInstance<Train.Train>() : null;
                    if (disposed != null)
                    {
                        disposed.Schedule = schedule;
                        disposed.Disposed = true;
                    }
                    trainController.TrainHistory[schedule] = disposed;
                });
                // Live trains replace their history entries so the history points at the restored
                // objects.
                trainController.Trains.ForEach(train => trainController.TrainHistory[train.Schedule] = train);
                trainController.locomotiveNumber = locomotiveNumber;
            }
        }

        /// <summary>
        /// Serializable full state of one live train; only its head node is kept, so a restored
        /// train occupies just that node until it moves.
        /// </summary>
        [Serializable]
        private class SavedTrainFull
        {
            private readonly RailroadDirection direction;
            private readonly float headPosition;
            private readonly float targetVelocity;
            private readonly List<StopReason> stopReasons;
            private readonly int currentStopIndex;
            private readonly List<StationVisit.SavedStationVisit> stops;
            private readonly float currentVelocity;
            private readonly SavedNodeReference head;
            private readonly ScheduledTrain.SavedScheduledTrainReference schedule;
            private readonly List<Vehicle.SavedVehicle> savedVehicles;
            private readonly bool adHoc;

            public SavedTrainFull(Train.Train train)
            {
                direction = train.Direction;
                headPosition = train.HeadPosition;
                targetVelocity = train.TargetVelocity;
                stopReasons = new List<StopReason>(train.StopReasons);
                currentStopIndex = train.CurrentStopIndex;
                stops = train.Stops.Select(stop => new StationVisit.SavedStationVisit(stop)).ToList();
                currentVelocity = train.CurrentVelocity;
                //may be one of two nodes, depending on train direction
                head = new SavedNodeReference(train.Head);
                savedVehicles = train.Vehicles.Select(vehicle => new Vehicle.SavedVehicle(vehicle)).ToList();
                schedule = new ScheduledTrain.SavedScheduledTrainReference(train.Schedule);
                adHoc = train.AdHoc;
            }

            /// <summary>
            /// Recreates the train and links it to the given board view both ways; the caller
            /// refreshes the view afterwards.
            /// </summary>
            public Train.Train Load(BoardTrain boardTrain)
            {
                Train.Train train = ScriptableObject.CreateInstance<Train.Train>();
                train.Direction = direction;
                train.HeadPosition = headPosition;
                train.TargetVelocity = targetVelocity;
                train.StopReasons = new HashSet<StopReason>(stopReasons);
                train.CurrentStopIndex = currentStopIndex;
                train.Stops = stops.Select(stop => stop.Load()).ToList();
                train.CurrentVelocity = currentVelocity;
                train.Schedule = schedule.Load();
                train.Vehicles = savedVehicles.Select(vehicle => vehicle.Load()).ToList();
                train.BoardTrain = boardTrain;
                train.AdHoc = adHoc;
                boardTrain.Train = train;

                // A head node that cannot be resolved leaves the train with no occupied nodes and
                // logs a warning instead of failing the load.
                if (head.GetNode() == null)
                {
                    Debug.LogWarning("Not found node: " + head.Name);
                    train.OccupiedNodes = new List<Node>();
                }
                else
                {
                    train.OccupiedNodes = new List<Node> {head.GetNode()};
                }

                return train;
            }
        }
    }
}
