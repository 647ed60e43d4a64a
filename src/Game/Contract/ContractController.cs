/*
 * Runs the lifecycle of rail contracts. Update enables generation once at least two stations are
 * active and every station with tracks has weights, builds three station distance matrices once,
 * adds two contracts, and after that adds one more with probability 0.00625 each time the clock's
 * seconds component changes. With auto-accept on, each new contract at once gets a trial run,
 * either as a waiting schedule or by converting a train that waits for reuse. Event callbacks do
 * the rest: a prototype schedule reaching its terminus leads to a payment offer or a revocation,
 * and acceptance turns the trial's stops into periodic timetable trains. The nested saved form
 * restores all of this, and its prototype step must run after Load because it finds contracts by
 * number in the restored list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Topology;
using Game.Train;
using UnityEngine;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;
using Station = Game.Railroad.Station;
using Track = Game.Railroad.Track;
using Game.Hud;
using UnityEngine.Events;

namespace Game.Contract
{
    public class ContractController : MonoBehaviour
    {
        public TimeController TimeController;
        public TrainController TrainController;
        public GameBoard GameBoard;
        public Timetable Timetable;
        public ModalDialog ModalDialog;
        public DetailPanel DetailPanel;
        /// <summary>
        /// Holds offered, trial, accepted and active contracts. Update removes EXPIRED entries each
        /// frame, and Reject removes a contract directly.
        /// </summary>
        public List<Contract> Contracts = new List<Contract>();

        private ContractGenerator contractGenerator;
        /// <summary>
        /// Gate state used by Update: 0 means not yet checked, 1 means fewer than two active
        /// stations, 2 means some station with tracks has no weights, and -1 means enabled. Only
        /// LevelStarted and a saved-game Load set it back to 0.
        /// </summary>
        private int disabledReason;
        private readonly DistanceMatrix<Station, AutoBlock> bidirectionalDistances = new DistanceMatrix<Station, AutoBlock>();
        private readonly DistanceMatrix<Station, AutoBlock> noShuntingDistances = new DistanceMatrix<Station, AutoBlock>();
        /// <summary>
        /// The three matrices are built from GameBoard.StationsTopology in Update before the first
        /// contracts, or in SavedContractController.Load. The Determine…Routing methods read them.
        /// </summary>
        private readonly DistanceMatrix<Station, AutoBlock> noReverseDistances = new DistanceMatrix<Station, AutoBlock>();
        /// <summary>
        /// Once set, Update no longer builds the matrices or creates the two starting contracts,
        /// even if Contracts later becomes empty.
        /// </summary>
        private bool initialized;

        private readonly Random random = new Random();
        /// <summary>
        /// Only its Seconds component is compared, so roughly one random contract draw happens per
        /// change of the game clock's seconds value.
        /// </summary>
        private TimeSpan previousExecution;

        private void Awake()
        {
            contractGenerator = new ContractGenerator(this);
            EventManager.StartListening("trainSpawned", TrainSpawned);
            EventManager.StartListening("trainAtTerminus", TrainScheduleFinished);
            EventManager.StartListening("LevelStarted", LevelStarted);
            // Auto-accept starts on, so every new contract goes straight to a trial run unless a
            // setter or a loaded save turns it off.
            AutoAccept = true;
        }

        private void LevelStarted(object[] args)
        {
            // Makes the next Update check the active-station count again for the new level.
            disabledReason = 0;
        }

        private void Update()
        {
            if (Stations == null)
            {
                return;
            }

            // The first check after a reset drops to state 1 and returns when fewer than two
            // stations are active. The frame ends, and later frames keep waiting in state 1.
            if (disabledReason == 0)
            {
                if (Stations.Count(station => station.Active) < 2)
                {
                    Debug.Log("Contracts disabled, at least 2 stations shall be active.");
                    disabledReason = 1;
                    return;
                }
            }

            if (disabledReason == 0 || disabledReason == 1)
            {
                // Turning to -1 also ends the frame, so contract processing starts on the next
                // Update. After this the active count is not checked again.
                if (Stations.Count(station => station.Active) >= 2)
                {
                    Debug.Log("Contracts enabled, at least 2 stations active.");
                    disabledReason = -1;
                    return;
                }
            }

            if (disabledReason > 0 || GameBoard.Stations == null)
            {
                return;
            }

            // cleanup old offered contracts
            Contracts.Where(contract => contract.Prototype == null && contract.Status == ContractStatus.NEW &&
            contract.OfferedUntil < TimeController.CurrentTime).ForEach(contract => { contract.Status = ContractStatus.EXPIRED; });
            // This removes the offers just marked expired together with any contract that was
            // already EXPIRED. Offers with a running prototype are never expired here.
            Contracts.RemoveAll(contract => contract.Status == ContractStatus.EXPIRED);

            // A station that has tracks but no weights stops the controller in state 2. The log
            // lists every station without weights, including those that have no tracks.
            if (Stations.Any(station => station.Tracks.Any() && !station.Weights.Any()))
            {
                string[] uninitialized = Stations.Where(station => !station.Weights.Any()).Select(station => station.Name).ToArray();
                Debug.Log("Contracts disabled, stations not initialized: " + string.Join(" ", uninitialized));
                disabledReason = 2;
                return;
            }

            // initial contracts
            if (!initialized && !Contracts.Any() && GameBoard.Stations.Any())
            {
                // The matrices are built before the two NewContract calls, so the routing lookups
                // on this controller have data when those contracts are made.
                noReverseDistances.ConstructWithoutReversing(GameBoard.StationsTopology);
                noShuntingDistances.ConstructWithoutShunting(GameBoard.StationsTopology);
                bidirectionalDistances.ConstructBidirectional(GameBoard.StationsTopology);
                for (int i = 0; i < 2; i++)
                {
                    NewContract();
                }
                initialized = true;
            }

            // once a epoch
            if (TimeController.CurrentTime.Seconds != previousExecution.Seconds)
            {
                previousExecution = TimeController.CurrentTime;

                // add new contract
                if (random.NextDouble() < 0.00625)
                {
                    NewContract();
                }

            }
        }

        public void NewContract()
        {
            // A null result means no contract could be made this time, and the call adds nothing.
            Contract contract = contractGenerator.RandomContract();

            if (contract == null)
            {
                return;
            }

            Contracts.Add(contract);
            if (!AutoAccept)
            {
                return;
            }

            List<int> tracksForReuse;
            if (contract.ReuseMode == ReuseMode.REUSE_EXIT)
            {
                // For REUSE_EXIT, only tracks where the first reuse-waiting train of some contract
                // stands are candidates, and they are given as station track numbers.
                tracksForReuse = TracksForConversion(contract.Origin.Station).Select(track => track.StationNumber).ToList();
            }
            else
            {
                tracksForReuse = contract.Origin.Station.Tracks.Keys.ToList();
            }

            // Sorting makes the fallback below pick the lowest track number.
            tracksForReuse.Sort();
            if (!tracksForReuse.Any())
            {
                return;
            }

            // Westbound trials prefer an even track and eastbound trials an odd one. With tracks
            // [1, 2, 3], West selects 2 and East selects 1. If no track has the wanted parity, the
            // lowest track is used.
            int remainder = contract.RoutingResult.InitialDirection == RailroadDirection.West ? 0 : 1;
            int? selected = tracksForReuse.Select(i => (int?)i).FirstOrDefault(track => (track % 2) == remainder && track != null);
            if (selected == null)
            {
                RunTrial(contract, tracksForReuse.First());
            }
            else
            {
                RunTrial(contract, (int)selected);
            }
        }

        public void RunTrial(Contract contract, int originTrack)
        {
            // Trial reporting numbers end in 0. For contract 12 this gives the prefix followed by
            // "120", while the regular trains made later in ScheduleFromPrototype get 121, 122 and
            // so on.
            string reportingNumber = TrainTypeConfig.Prefix(contract.TrainType) + contract.ContractNumber + "0";

            Track startTrack = contract.Origin.Station.Tracks[originTrack];
            // A null major direction means a bidirectional train type. Both locomotive checks
            // below then pass, so locomotives are added both before and after the cars.
            RailroadDirection? majorDirection = TrainTypeConfig.Bidirectional(contract.TrainType) ? (RailroadDirection?)null : contract.RoutingResult.MajorDirection;
            // On a sink track the train enters from the sink, so it heads away from it, not in the
            // routed initial direction.
            RailroadDirection direction = startTrack.IsSinkTrack
                ? startTrack.West is Sink ? RailroadDirection.East : RailroadDirection.West : contract.RoutingResult.InitialDirection;
            ScheduledTrainBuilder scheduledTrainBuilder = new ScheduledTrainBuilder(reportingNumber, TimeController.CurrentTime, direction)
                .PrototypeForContract(contract).HavingMaxSpeed(contract.MaxSpeed);
            scheduledTrainBuilder.WithContractedStationVisit(contract.Origin, originTrack);
            if (contract.MandatoryStop != null)
            {
                scheduledTrainBuilder.WithContractedStationVisit(contract.MandatoryStop);
            }
            scheduledTrainBuilder.WithContractedStationVisit(contract.Destination);
            // For a West major direction the locomotive is added before the cars, and for East
            // after them. This builder order sets where the locomotive sits in the consist.
            if (majorDirection == null ||majorDirection == RailroadDirection.West)
            {
                scheduledTrainBuilder.HavingLocomotive();
            }

            scheduledTrainBuilder.HavingCargoCars(TrainTypeConfig.CargoCars(contract.TrainType));
                scheduledTrainBuilder.HavingPassengerCars(TrainTypeConfig.PassengerCars(contract.TrainType));
            if (majorDirection == null || majorDirection == RailroadDirection.East)
            {
                scheduledTrainBuilder.HavingLocomotive();
            }

            ScheduledTrain trialSchedule = scheduledTrainBuilder.Build();

            if (contract.ReuseMode == ReuseMode.REUSE_EXIT)
            {
                // This requires that the start track holds a train waiting for reuse, which is how
                // TracksForConversion chose it. TrainForConversion returns null when there is
                // none.
                Train.Train earliestTrain = TrainForConversion(startTrack);
                earliestTrain.Schedule.SetConversion(trialSchedule);
                TrainController.ConvertTrain(earliestTrain);
            }
            else
            {
                // In normal mode the trial schedule is queued with the train controller. Either
                // way the contract is marked TRIAL at once.
                TrainController.AddWaiting(trialSchedule);
            }

            contract.Status = ContractStatus.TRIAL;
        }

        private void TrainScheduleFinished(params object[] args)
        {
            // The terminus event passes the train as its first argument. Trains without a contract
            // are ignored.
            Train.Train arrived = (Train.Train)args[0];

            if (arrived.Schedule == null || arrived.Schedule.Contract == null)
            {
                return;
            }

            Contract contract = arrived.Schedule.Contract;
            if (arrived.Schedule.IsPrototype)
            {
                // Only the prototype (trial) run leads to an offer. A regular contracted train
                // finishing its schedule just adds to the dispatched count.
                OfferFinalContract(contract);
            }
            else
            {
                contract.DispatchedCount++;
            }
        }

        private void OfferFinalContract(Contract contract)
        {
            // Compares the stops the prototype actually made with the contract's required
            // stations. The optional mandatory stop is skipped when null.
            HashSet<Station> visitedStations = new HashSet<Station>(contract.Prototype.Stops.Select(visit => visit.Station));

            List<Station> missedStations = new List<ContractedStationVisit>
            {
                contract.Origin,
                contract.MandatoryStop,
                contract.Destination
            }.Where(visit => visit != null).Select(visit => visit.Station).Where(station => !visitedStations.Contains(station)).ToList();

            if (missedStations.Any())
            {
                // Any required station that was not visited revokes the contract. DeclineContract
                // then runs only after the player presses Continue.
                string failureMessage = $"You failed in the trial for the contract #{contract.ContractNumber}.\n\nOmmited stations: {string.Join(", ", missedStations.Select(station=>station.Name))}";
                ModalDialog.ShowModalDialog("Contract Revoked", failureMessage, "Continue", () => DeclineContract(contract));
                DetailPanel.ShowContract(contract);
                return;
            }

            // Delay here is the whole trial time, from the prototype's first scheduled departure
            // until now.
            TimeSpan delay = TimeController.CurrentTime - contract.Prototype.Stops[0].From;
            double contractDurationMinutes = contract.Prototype.Stops.Sum(stop => (stop.To - stop.From).TotalMinutes);
            // Expected minutes are the travel time at MaxSpeed plus the dwell time at the trial's
            // stops. For example, distance 30 at speed 60 gives 30 minutes, and with 10 minutes of
            // dwell that is 40 minutes.
            double averageDurationMinutes = 60d * contract.RoutingResult.Distance / contract.MaxSpeed + contractDurationMinutes;

            int originalPaymentPerTrain = contract.PaymentPerTrain;
            averageDurationMinutes *= TrainTypeConfig.DurationFactor(contract.TrainType);
            // Payment scales with expected time divided by actual time. With 40 expected minutes,
            // a duration factor of 1.5 (giving 60), 50000 offered and an 80-minute trial, this is
            // 37500 before ContractGenerator.Round with 1000 is applied.
            int payment = ContractGenerator.Round(originalPaymentPerTrain * averageDurationMinutes / delay.TotalMinutes, 1000);
            payment = Math.Min(payment, originalPaymentPerTrain); // never reward better than expected
            contract.PaymentPerTrain = payment;

            // Auto-accept takes the adjusted payment without showing a dialog.
            if (AutoAccept)
            {
                AcceptContract(contract);
                return;
            }

            // The adjusted variant carries the {2:n0} placeholder for the original offer.
            // string.Format below fills it together with {3}–{6}.
            string optionalPartOfTheMessage = originalPaymentPerTrain == payment ? "According to your result, the offered payment for each train following the schedule without delays is\n\n" : "Offered payment was up to {2:n0} per train. According to your result, the adjusted payment for each train following the schedule without delays is\n\n";
            string conditionsMessage = $"You successfully completed the trial for the contract #{contract.ContractNumber} in {delay.TotalMinutes:n0} min.\n\n" +
                optionalPartOfTheMessage +
                     "<pos=20px><size=130%>{3:n0}</size> per train\n\n" +
                     "Penalizations:\n" +
                     "<pos=20px>delay: <size=130%>{4:n0}</size> per minute\n" +
                     "<pos=20px>wrong platform: <size=130%>{5:n0}</size>\n" +
                     "<pos=20px>missed station: <size=130%>{6:n0}</size>\n" +
                     "\n" +
                     "Do you accept this contract?";
            conditionsMessage = string.Format(conditionsMessage, contract.ContractNumber, delay.TotalMinutes, originalPaymentPerTrain, contract.PaymentPerTrain,
                contract.DelayPenalization, contract.WrongPlatformPenalization, contract.MissedStopPenalization);
            ModalDialog.ShowModalDialog("Contract Conditions", conditionsMessage, "Accept", () => AcceptContract(contract), "Decline", () => DeclineContract(contract));
            DetailPanel.ShowContract(contract);
        }

        private void AcceptContract(Contract contract)
        {
            // Regular trains are scheduled while Prototype is still set, because
            // ScheduleFromPrototype works from it. Clearing it afterwards stops later trial
            // handling.
            ScheduleFromPrototype(contract.Prototype);
            contract.Status = ContractStatus.ACCEPTED;
            contract.Prototype = null;
        }

        private void DeclineContract(Contract contract)
        {
            // Clearing KeepAtTerminus on the prototype's schedule stops the trial train from being
            // kept at its terminus once the contract is rejected.
            contract.Prototype.Schedule.KeepAtTerminus = false;
            contract.Prototype = null;
            contract.Status = ContractStatus.REJECTED;
            DetailPanel.Hide();
        }

        /// <summary>
        /// The getter is private, so outside code can switch auto-accept but only this class and
        /// its nested saved form can read it.
        /// </summary>
        public bool AutoAccept { private get; set; }

        private void ScheduleFromPrototype(Train.Train prototype)
        {
            // A contract that is no longer in the list, for example one rejected while its trial
            // ran, gets no regular trains.
            if (!Contracts.Contains(prototype.Schedule.Contract))
            {
                return;
            }

            ScheduledTrain oldSchedule = prototype.Schedule;
            Contract contract = oldSchedule.Contract;
            TimeSpan delta = TimeController.CurrentTime - prototype.Stops[0].From;
            // The first regular train is shifted by at least one period after the prototype. If
            // the trial ended later than that, it is shifted by the elapsed time. With a 30-minute
            // period and 45 minutes elapsed, the copies are shifted by 45, 75, 105 minutes and so
            // on.
            TimeSpan offset = delta < contract.Period ? contract.Period : delta;

            List<ScheduledTrain> convertsFrom = null;
            if (oldSchedule.ConvertsFrom != null)
            {
                // When the trial converted a train of another contract, each regular train is
                // paired with a live schedule of that contract, other than the prototype's own.
                // MandatoryCount is reduced to the number of such schedules.
                convertsFrom = Timetable.ByContract(oldSchedule.ConvertsFrom.Contract).Where(scheduledTrain => !scheduledTrain.Disposed)
                    .Where(scheduledTrain => prototype.Schedule != scheduledTrain).ToList();
                contract.MandatoryCount = Math.Min(convertsFrom.Count, contract.MandatoryCount);
            }

            for (int i = 0; i < contract.MandatoryCount; i++)
            {
                string reportingNumber = TrainTypeConfig.Prefix(contract.TrainType) + (contract.ContractNumber * 10 + i + 1);
                // Non-stop visits keep only an arrival time. Every time is moved by the current
                // offset and rounded up through Ceil.
                List<StationVisit> stops = prototype.Stops.Select(visit => visit.NonStop ?
                    new StationVisit(Ceil(visit.From,offset), visit.Station, visit.Track, visit.Direction) :
                    new StationVisit(Ceil(visit.From,offset), Ceil(visit.To,offset), visit.Station, visit.Track, visit.Terminus, visit.Direction)).ToList();
                ScheduledTrain scheduledTrain = new ScheduledTrain(reportingNumber, prototype.MaxSpeed, stops,
                    Vehicle.DeepCopy(oldSchedule.Vehicles), false, contract)
                {
                    Destination = oldSchedule.Destination,
                    Origin = oldSchedule.Origin,
                    KeepAtTerminus = oldSchedule.KeepAtTerminus
                };
                
                offset += contract.Period;
                // Copy i becomes the conversion target of the i-th remaining schedule of the
                // converted contract, when there is one.
                convertsFrom?[i].SetConversion(scheduledTrain);

                TimeSpan now = TimeController.CurrentTime;
                var first = scheduledTrain.Visits.First();
                // A first departure already in the past is moved to the current time, so the train
                // is not scheduled before now.
                if (first.From <= now)
                {
                    first.From = now;
                }

                Timetable.AddTrain(scheduledTrain);
            }
        }

        private void TrainSpawned(object[] args)
        {
            Train.Train spawned = (Train.Train)args[0];
            Contract contract = spawned.Schedule?.Contract;
            // The first spawned train of an accepted contract moves it to ACTIVE. Later spawns
            // leave the status as it is.
            if (contract != null && contract.Status == ContractStatus.ACCEPTED)
            {
                contract.Status = ContractStatus.ACTIVE;
            }
        }

        /// <summary>
        /// Adds the offset, then keeps only hours and minutes plus one minute. 10:20:30 plus 0:45
        /// gives 11:05:30, which becomes 11:06:00, and a result of 10:20:00 becomes 10:21:00. Any
        /// day part is dropped: 23:30 plus 1:00 gives 00:31. Minute 59 plus one rolls over through
        /// the TimeSpan constructor.
        /// </summary>
        public static TimeSpan Ceil(TimeSpan baseTime, TimeSpan offset)
        {
            TimeSpan result = baseTime + offset;
            return new TimeSpan(result.Hours, result.Minutes + 1, 0);
        }

        // reject the offered contract
        public void Reject(Contract contract)
        {
            // Contracts that are not rejectable are left unchanged, both their status and their
            // place in the list.
            if (!contract.IsRejectable)
            {
                return;
            }

            Contracts.Remove(contract);
            contract.Status = ContractStatus.REJECTED;

            if (contract.Prototype == null)
            {
                return;
            }

            bool originViaContractGeneration = contract.PrototypeInOrigin;
            // Only a prototype that came from contract generation is disposed. In either case its
            // schedule is detached from the contract, so terminus events stop treating it as a
            // trial.
            if (originViaContractGeneration)
            {
                // remove prototype
                TrainController.DisposeTrain(contract.Prototype);
            }
            contract.Prototype.Schedule.Contract = null;
            contract.Prototype = null;
        }

        public DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineNoShuntingRouting(Station origin, Station destination)
        {
            return noShuntingDistances.FindRoute(origin, destination);
        }

        public DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineNoShuntingRouting(Contract contract)
        {
            // The optional mandatory stop is passed as null when the contract has none.
            return noShuntingDistances.FindRoute(contract.Origin.Station, contract.MandatoryStop?.Station, contract.Destination.Station);
        }

        public DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineBidirectionalRouting(Contract contract)
        {
            return bidirectionalDistances.FindRoute(contract.Origin.Station, contract.MandatoryStop?.Station, contract.Destination.Station);
        }

        /// <summary>
        /// This is null until the game board has stations, which makes Update return early.
        /// </summary>
        public Dictionary<string, Station>.ValueCollection Stations => GameBoard.Stations?.Values;

        public void Clear()
        {
            Contracts.Clear();
        }

        public static Train.Train TrainForConversion(Track stationTrack)
        {
            // At most one train per track may wait for reuse, because SingleOrDefault throws when
            // it finds more than one.
            return stationTrack.Trains.SingleOrDefault(t => t.WaitingForReuse);
        }

        /// <summary>
        /// Select the track of the first train waiting for reuse for each contract.
        /// Trains sorted according to <see cref="ScheduledTrain.ReportingNumber"/> (see <see cref="StringComparer.Ordinal"/>).
        /// </summary>
        /// <param name="station">Station</param>
        /// <returns>List of tracks to use for contract trial</returns>
        public List<Track> TracksForConversion(Station station)
        {

            // Ordinal ordering of reporting numbers puts trains of one contract next to each other
            // when their numbers share the contract prefix. The loop below then keeps only the
            // first train of each run.
            var reuseWaitingAndReadyForTrial = station.Tracks.Values.Select(TrainForConversion).Where(t => t != null).OrderBy(t => t.Schedule.ReportingNumber, StringComparer.Ordinal).ToList();
            HashSet<Train.Train> firstTrainForEachContract = new HashSet<Train.Train>();
            Contract previous = null;
            foreach (Train.Train train in reuseWaitingAndReadyForTrial)
            {
                if (previous != null && previous == train.Schedule.Contract)
                {
                    continue;
                }
                firstTrainForEachContract.Add(train);
                previous = train.Schedule.Contract;
            }

            // Only trains whose head is a Track give a result, so the list may be shorter than the
            // number of contracts found.
            return firstTrainForEachContract.Select(train => train.Head).OfType<Track>().ToList();
        }

        [Serializable]
        public class SavedContractController
        {
            private readonly List<Contract.SavedContract> contracts;
            private readonly bool autoAccept;

            public SavedContractController(ContractController contractController)
            {
                // Captures each contract and the auto-accept flag. Prototype trains are restored
                // separately through LoadPrototypes.
                contracts = contractController.Contracts.Select(contract => new Contract.SavedContract(contract)).ToList();
                autoAccept = contractController.AutoAccept;
            }

            public void Load(ContractController contractController)
            {
                // Clearing the current list first empties it for any other code holding the same
                // list instance, before a new list replaces it.
                contractController.Contracts.Clear();
                contractController.noReverseDistances.ConstructWithoutReversing(contractController.GameBoard.StationsTopology);
                contractController.noShuntingDistances.ConstructWithoutShunting(contractController.GameBoard.StationsTopology);
                contractController.bidirectionalDistances.ConstructBidirectional(contractController.GameBoard.StationsTopology);
                // Setting this stops Update from adding the two starting contracts on top of the
                // loaded ones.
                contractController.initialized = true;
                // The loaded board's stations are checked again, as after LevelStarted.
                contractController.disabledReason = 0;
                contractController.Contracts = contracts.Select(savedContract => savedContract.Load()).ToList();
                // A new generator is built for this controller after the contracts are restored.
                contractController.contractGenerator = new ContractGenerator(contractController);
                contractController.AutoAccept = autoAccept;
                foreach (Contract contract in contractController.Contracts)
                {
                    // Routing results are recomputed from the rebuilt no-shunting matrix for every
                    // loaded contract.
                    contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
                }
            }

            public void LoadPrototypes(ContractController contractController, TrainController trainController)
            {
                // Must run after Load, because prototypes are attached to contracts found by
                // ContractNumber in the restored list. A saved prototype whose contract is missing
                // is only logged.
                contracts.ForEach(savedContract =>
                {
                    if (savedContract.Prototype == null)
                    {
                        return;
                    }

                    Contract existingContract = contractController.Contracts.FirstOrDefault(contract => contract.ContractNumber == savedContract.ContractNumber);
                    if (existingContract != null)
                    {
                        existingContract.Prototype = savedContract.Prototype.Load(trainController);
                    }
                    else
                    {
                        Debug.LogWarning($"Contract {savedContract.ContractNumber} not found.");
                    }
                });
            }
        }
    }
}
