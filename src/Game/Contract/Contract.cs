/*
 * Holds the terms of one train contract: type, reuse mode, route visits, schedule, payments and
 * status. Routing result, prototype train and payments are set after construction. Two nested
 * serializable classes support saving. SavedContract snapshots the terms and rebuilds a new
 * Contract. SavedContractReference stores only the contract number and looks the contract up again
 * in a ContractController.
 */
using System;
using System.Linq;
using Game.Railroad;
using Game.Topology;
using Game.Train;
using UnityEngine;

namespace Game.Contract
{
    public class Contract
    {
        public readonly TrainType TrainType;

        public readonly ReuseMode ReuseMode;

        public readonly int ContractNumber;

        public readonly ContractedStationVisit Origin;
        public readonly ContractedStationVisit Destination;
        public readonly ContractedStationVisit MandatoryStop;

        public readonly bool StopsAtEveryStation;

        //Repeated contract data
        public readonly TimeSpan Period;
        /// <summary>
        /// Neither this count nor DispatchedCount is readonly. DispatchedCount starts at zero and
        /// is not part of the saved snapshot.
        /// </summary>
        public int MandatoryCount;
        public int DispatchedCount;

        //maximum TimeSpan when the contract still can be accepted
        public readonly TimeSpan OfferedUntil;

        public Contract(TrainType trainType, ReuseMode reuseMode, int contractNumber, ContractedStationVisit origin, ContractedStationVisit destination, ContractedStationVisit mandatoryStop, bool stopsAtEveryStation, TimeSpan period,
            int mandatoryCount, TimeSpan offeredUntil)
        {
            TrainType = trainType;
            ReuseMode = reuseMode;
            ContractNumber = contractNumber;
            Origin = origin;
            Destination = destination;
            MandatoryStop = mandatoryStop;
            StopsAtEveryStation = stopsAtEveryStation;
            Period = period;
            MandatoryCount = mandatoryCount;
            OfferedUntil = offeredUntil;

            // Every new contract starts as NEW. Loading overrides this with the saved status.
            Status = ContractStatus.NEW;
        }

        public DistanceMatrix<Station, AutoBlock>.RoutingResult RoutingResult { get; set; }
        public int PaymentPerTrain { get; set; }
        public int DelayPenalization { get; set; }
        public int WrongPlatformPenalization { get; set; }
        /// <summary>
        /// Derived rather than stored, so it follows the payment. A payment of 150 per train gives
        /// 300.
        /// </summary>
        public int MissedStopPenalization => 2 * PaymentPerTrain;

        public Train.Train Prototype { get; set; }
        public ContractStatus Status { get; set; }
        /// <summary>
        /// Comes from the per-type table. An IC contract gives 200.
        /// </summary>
        public int MaxSpeed => TrainTypeConfig.MaxSpeed(TrainType);

        /// <summary>
        /// Only NEW, TRIAL and ACCEPTED contracts can be rejected. Any other status returns false.
        /// </summary>
        public bool IsRejectable => new[] {ContractStatus.NEW, ContractStatus.TRIAL, ContractStatus.ACCEPTED}.Contains(Status);

        public bool PrototypeInOrigin
        {
            get
            {
                // True only if a prototype exists and every node it occupies is a track of the
                // origin station. A single auto block or a track of another station makes it
                // false. An empty occupied list makes it true, because All holds on empty
                // sequences.
                return Prototype != null &&
                       Prototype.occupiedNodes.All(node =>
                       {
                           if (node is Track track)
                           {
                               return track.Station == Origin.Station;
                           }

                           return false;
                       });
            }
        }

        [Serializable]
        public class SavedContract
        {
            private readonly TrainType trainType;
            private readonly ReuseMode reuseMode;
            public readonly int ContractNumber;

            private readonly ContractedStationVisit.SavedContractedStationVisit origin;
            private readonly ContractedStationVisit.SavedContractedStationVisit destination;
            private readonly ContractedStationVisit.SavedContractedStationVisit mandatoryStop;

            private readonly bool stopsAtEveryStation;
            private readonly TimeSpan period;
            private readonly int count;
            private readonly TimeSpan offeredUntil;

            private readonly int paymentPerTrain;
            private readonly int delayPenalization;
            private readonly int wrongPlatformPenalization;

            /// <summary>
            /// Public so that it can be resolved separately. Load does not set Prototype, and
            /// RoutingResult is not stored at all.
            /// </summary>
            public readonly Train.Train.SavedTrainReference Prototype;

            private readonly ContractStatus status;

            public SavedContract(Contract contract)
            {
                trainType = contract.TrainType;
                reuseMode = contract.ReuseMode;
                ContractNumber = contract.ContractNumber;
                period = contract.Period;
                count = contract.MandatoryCount;
                offeredUntil = contract.OfferedUntil;

                if (contract.Prototype != null)
                {
                    Prototype = new Train.Train.SavedTrainReference(contract.Prototype);
                }

                origin = new ContractedStationVisit.SavedContractedStationVisit(contract.Origin);
                destination = new ContractedStationVisit.SavedContractedStationVisit(contract.Destination);

                // Null stays null here, and Load turns it back into a null mandatory stop.
                if (contract.MandatoryStop != null)
                {
                    mandatoryStop = new ContractedStationVisit.SavedContractedStationVisit(contract.MandatoryStop);
                }

                stopsAtEveryStation = contract.StopsAtEveryStation;
                status = contract.Status;

                paymentPerTrain = contract.PaymentPerTrain;
                delayPenalization = contract.DelayPenalization;
                wrongPlatformPenalization = contract.WrongPlatformPenalization;
            }

            public Contract Load()
            {
                var originVisit = origin.Load();
                var destinationVisit = destination.Load();
                var mandatoryStopVisit = mandatoryStop != null ? mandatoryStop.Load() : null;

                // Status and payments go through the object initializer because the constructor
                // does not take them. The saved count refills MandatoryCount.
                return new Contract(trainType, reuseMode, ContractNumber, originVisit, destinationVisit, mandatoryStopVisit, stopsAtEveryStation, period, count, offeredUntil)
                {
                    Status = status,
                    PaymentPerTrain = paymentPerTrain,
                    DelayPenalization = delayPenalization,
                    WrongPlatformPenalization = wrongPlatformPenalization
                };
            }
        }

        [Serializable]
        public class SavedContractReference
        {
            private readonly int contractNumber;

            public SavedContractReference(Contract contract)
            {
                contractNumber = contract.ContractNumber;
            }

            public Contract Load(ContractController contractController)
            {
                // If several contracts share the number, the first one wins. If none has it, a
                // warning is logged and null is returned, so callers must handle null.
                var result = contractController.Contracts.FirstOrDefault(c => c.ContractNumber == contractNumber);

                if (result == null)
                {
                    Debug.LogWarning("Contract " + contractNumber + " not found.");
                }

                return result;
            }
        }
    }
}
