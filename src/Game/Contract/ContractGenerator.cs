/*
 * Builds random freight, IC and commuter contracts by making weighted random choices of routing,
 * stations and stops, then asks ContractController for each contract's routing and prices it with
 * rounded Gaussian amounts. RandomContract is the entry point: it sets a distance cap,
 * RandomByType fixes a train type, and the per-type methods pick stations through RouletteWheel. A
 * failed attempt shows up as a null result or a WheelFailedException, and GenerateWithRetries
 * makes up to ten attempts in either case. One Random instance and the growing maxKnownDistance
 * are shared by every call.
 */
using Game.Railroad;
using Game.Train;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Contract
{
    public class ContractGenerator
    {
        /// <summary>
        /// The single source of randomness for every choice below, so all draws come from one
        /// sequence.
        /// </summary>
        private readonly System.Random random = new System.Random();
        private readonly ContractController contractController;

        /// <summary>
        /// The largest routing distance seen so far, starting at 20. It only grows, so later
        /// distance caps can reach longer contracts.
        /// </summary>
        private int maxKnownDistance = 20;


        public ContractGenerator(ContractController contractController)
        {
            this.contractController = contractController;
        }
        enum TrainRouting { BORDER2BORDER, BORDER2STATION, STATION2BORDER, STATION2STATION }
        /// <summary>
        /// Returns a contract whose routed distance is at most a randomly drawn cap, or null after
        /// ten rejected attempts.
        /// </summary>
        public Contract RandomContract()
        {
            // The cap is drawn uniformly from 1 to maxKnownDistance inclusive. With the starting
            // value of 20, random.Next(20) gives 0–19, so the cap is 1–20.
            int maxDistance = random.Next(maxKnownDistance) + 1;
            Contract c = GenerateWithRetries(() =>
            {
                var contract = RandomByType();
                if (contract == null)
                {
                    return null;
                }
                // This is updated before the cap check, so even rejected contracts widen the range
                // of future caps.
                maxKnownDistance = Math.Max(maxKnownDistance, contract.RoutingResult.Distance);

                // With a cap of 4, a contract routed over distance 7 is discarded and the outer
                // loop tries again. Each of its attempts may itself retry up to ten times inside
                // RandomByType.
                if (contract.RoutingResult.Distance > maxDistance)
                {
                    return null;
                }

                return contract;
            });
            if (c != null)
            {
                Debug.Log(string.Format("Random contract with distance of {0} for maxDistance {1}", c.RoutingResult.Distance, maxDistance));
            }
            return c;
        }

        private Contract RandomByType()
        {
            // The cumulative weights are 0.3, 0.58, 0.58 and 1.0. The zero weight means index 2
            // (regional) is never drawn, and a roll of 0.6 gives 3 (commuter). The type is drawn
            // once outside the retry lambda, so every retry keeps the same type.
            int type = RouletteWheel(0.3, 0.28, 0, 0.42);
            return GenerateWithRetries(() =>
            {
                switch (type)
                {
                    case 0:
                        return RandomFreightContract();
                    case 1:
                        return RandomICContract();
                    case 2:
                        return RandomRegContract();
                    default:
                        return RandomCommuterContract();
                }
            });
        }

        private Contract RandomFreightContract()
        {
            // Border-to-border 50%, border-to-station 20%, station-to-border 20%,
            // station-to-station 10%. The cast relies on the TrainRouting enum order matching
            // these indices.
            var routing = (TrainRouting)RouletteWheel(0.5, 0.2, 0.2, .1);
            /**
             * Routings :
             * 
             * 0 Border 2 Border
             * 1 Border 2 Station
             * 
             * 2 Station 2 Border
             * 3 Station 2 Station
            */
            ReuseMode reuseMode;
            switch (routing)
            {
                case TrainRouting.BORDER2BORDER:
                    reuseMode = ReuseMode.ARRIVE_EXIT;
                    break;
                case TrainRouting.BORDER2STATION:
                    reuseMode = ReuseMode.ARRIVE_DISAPPEAR;
                    break;
                case TrainRouting.STATION2BORDER:
                    reuseMode = ReuseMode.SPAWN_EXIT;
                    break;
                case TrainRouting.STATION2STATION:
                    reuseMode = ReuseMode.SPAWN_DISAPPEAR;
                    break;
                default:
                    throw new NotImplementedException("Unknown routing: " + routing);
            }
            // The origin is a border point only for the routings that start at a border.
            Station originStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.BORDER2STATION, TrainType.FREIGHT);
            if (originStation == null)
            {
                return null;
            }
            // The second visit argument is true exactly when this end is at a border; a
            // destination at a station also gets true as its third argument.
            bool originIsStation = routing == TrainRouting.STATION2BORDER || routing == TrainRouting.STATION2STATION;
            var origin = new ContractedStationVisit(originStation, !originIsStation, false);

            Station destinationStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.STATION2BORDER, TrainType.FREIGHT);
            if (destinationStation == null)
            {
                return null;
            }
            bool destinationIsStation = routing == TrainRouting.BORDER2STATION || routing == TrainRouting.STATION2STATION;
            var destination = new ContractedStationVisit(destinationStation, !destinationIsStation, destinationIsStation);

            ContractedStationVisit optionalStop = null;
            // A stop is added half the time, and always when both ends are the same station. That
            // can happen for border-to-border or station-to-station, because both ends are drawn
            // from the same pool.
            if (random.NextDouble() < .5 || originStation == destinationStation)
            {
                optionalStop = GenerateWithRetries(() =>
                {
                    Station stop = RandomStation(false, TrainType.FREIGHT);
                    if (stop == null || stop == originStation || stop == destinationStation)
                    {
                        return null;
                    }
                    return new ContractedStationVisit(stop, TimeSpan.FromMinutes(15), false);
                });
                // A round trip with no distinct intermediate stop is rejected, so the caller can
                // retry.
                if (optionalStop == null && originStation == destinationStation)
                {
                    return null;
                }
            }
            // delay is 3–12 minutes and serves as the step handed to ContractController.Ceil with
            // the current time.
            int delay = random.Next(10) + 3;
            var latestTime = ContractController.Ceil(contractController.TimeController.CurrentTime, TimeSpan.FromMinutes(delay));
            // random.Next(100, 999) yields 100–998, since the upper bound is exclusive.
            var contract = new Contract(TrainType.FREIGHT, reuseMode, random.Next(100, 999), origin, destination, optionalStop,
                false, TimeSpan.FromMinutes(60), 5, latestTime);
            // The routing must be set before pricing, because the payment is derived from its
            // distance.
            contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
            // A contract of distance 5 gets a payment centred on 5000 with a spread of 2000,
            // rounded to a multiple of 1000 and never below 1000.
            contract.PaymentPerTrain = GaussianRounded(1000 * contract.RoutingResult.Distance, 1000);
            contract.DelayPenalization = GaussianRounded(200, 50);
            contract.WrongPlatformPenalization = GaussianRounded(100, 50);
            return contract;
        }

        private Contract RandomICContract()
        {
            // Only three weights are given, so STATION2STATION is never drawn: 60%
            // border-to-border and 20% each for the two mixed routings.
            var routing = (TrainRouting)RouletteWheel(0.6, 0.2, 0.2);
            ReuseMode reuseMode;
            switch (routing)
            {
                case TrainRouting.BORDER2BORDER:
                    reuseMode = ReuseMode.ARRIVE_EXIT;
                    break;
                case TrainRouting.BORDER2STATION:
                    reuseMode = ReuseMode.ARRIVE_EXIT;
                    break;
                case TrainRouting.STATION2BORDER:
                    reuseMode = ReuseMode.ARRIVE_EXIT;
                    break;
                default:
                    throw new NotImplementedException("Unknown / unsupported routing: " + routing);
            }
            Station originStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.BORDER2STATION, TrainType.IC);
            if (originStation == null)
            {
                return null;
            }
            bool originIsStation = routing == TrainRouting.STATION2BORDER;
            var origin = new ContractedStationVisit(originStation, !originIsStation, false);

            Station destinationStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.STATION2BORDER, TrainType.IC);
            if (destinationStation == null)
            {
                return null;
            }
            bool destinationIsStation = routing == TrainRouting.BORDER2STATION || routing == TrainRouting.STATION2STATION;
            var destination = new ContractedStationVisit(destinationStation, !destinationIsStation, false);

            // Unlike freight, IC rejects identical ends outright instead of trying to find a stop.
            if (originStation == destinationStation)
            {
                return null;
            }

            ContractedStationVisit optionalStop = null;
            if (routing == TrainRouting.BORDER2BORDER)
            {
                // Index 0 has weight 0.9, so a deviation from the direct route is allowed in 90%
                // of cases.
                bool allowDeviation = RouletteWheel(0.9, 0.1) == 0;
                // With deviation allowed, any station can be the via station; otherwise only
                // stations on the direct no-shunting route between the ends are considered.
                var candidateStations = allowDeviation
                    ? new List<Station>(contractController.Stations)
                    : contractController.DetermineNoShuntingRouting(originStation, destinationStation).Route;
                // Only logs the first station missing an IC weight; the filter below skips such
                // stations anyway.
                if (contractController.Stations.Any(station => !station.Weights.ContainsKey(TrainType.IC)))
                {
                    Station stationWithoutWeight = contractController.Stations.First(station => !station.Weights.ContainsKey(TrainType.IC));
                    Debug.Log("Station without ic weigth" + stationWithoutWeight.Name);
                }
                // The choice here is not random: it takes the eligible non-border station with the
                // highest positive IC weight. If none qualifies, the contract has no stop.
                var viaStation = candidateStations.Where((station => station != originStation && station != destinationStation && !station.BorderStation && station.Weights.ContainsKey(TrainType.IC)))
                    .OrderByDescending(station => station.Weights[TrainType.IC])
                    .FirstOrDefault(station => station.Weights[TrainType.IC] > 0);
                if (viaStation != null)
                {
                    optionalStop = new ContractedStationVisit(viaStation, false, false);
                }
            }
            else
            {
                // For mixed routings the station end becomes the stop, and the end itself is
                // replaced by that station's closest coach yard. The train therefore runs between
                // the yard and the border via the station.
                optionalStop = routing == TrainRouting.STATION2BORDER ? origin : destination;
                Station coachYard = contractController.GameBoard.StationsByRef[optionalStop.Station.ClosestCoachYardRef];
                var optionalStopCoachYard = new ContractedStationVisit(coachYard, true, false);
                if (routing == TrainRouting.STATION2BORDER)
                {
                    origin = optionalStopCoachYard;
                }
                else
                {
                    destination = optionalStopCoachYard;
                }
            }
            int delay = random.Next(10) + 3;
            var latestTime = ContractController.Ceil(contractController.TimeController.CurrentTime, TimeSpan.FromMinutes(delay));
            var contract = new Contract(TrainType.IC, reuseMode, random.Next(100, 999), origin, destination, optionalStop,
                false, TimeSpan.FromMinutes(60), 10, latestTime);
            contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
            contract.PaymentPerTrain = GaussianRounded(1000 * contract.RoutingResult.Distance, 1000);
            contract.DelayPenalization = GaussianRounded(1000, 100);
            contract.WrongPlatformPenalization = GaussianRounded(1000, 100);
            return contract;
        }


        private Contract RandomRegContract()
        {
            return null;
        }
        private Contract RandomCommuterContract()
        {
            // Only the border-to-station (40%) and station-to-border (60%) routings can be drawn.
            // The routing is fixed outside the retry lambda, so retries keep it.
            var routing = (TrainRouting)RouletteWheel(.0, .4, .6, .0);
            return GenerateWithRetries(() =>
            {
                ReuseMode reuseMode;
                ContractedStationVisit origin;
                ContractedStationVisit destination;

                switch (routing)
                {
                    case TrainRouting.BORDER2STATION:
                        {
                            // The train arrives from a border and is kept at the destination,
                            // which gets true as its third visit argument.
                            reuseMode = ReuseMode.ARRIVE_KEEP;


                            Station originStation = RandomStation(true, TrainType.COMMUTER);
                            if (originStation == null)
                            {
                                return null;
                            }
                            origin = new ContractedStationVisit(originStation, false, false);
                            Station destinationStation = RandomStation(false, TrainType.COMMUTER);
                            if (destinationStation == null)
                            {
                                return null;
                            }
                            destination = new ContractedStationVisit(destinationStation, false, true);
                            break;
                        }
                    case TrainRouting.STATION2BORDER:
                        {
                            reuseMode = ReuseMode.REUSE_EXIT;

                            // Station-to-border needs an origin holding a commuter train waiting
                            // for reuse, which the REUSE_EXIT mode relies on.
                            Station originStation = RandomStationWithFreeTrain(TrainType.COMMUTER);
                            if (originStation == null)
                            {
                                return null;
                            }
                            origin = new ContractedStationVisit(originStation, false, false);
                            Station destinationStation = RandomStation(true, TrainType.COMMUTER);
                            if (destinationStation == null)
                            {
                                return null;
                            }
                            destination = new ContractedStationVisit(destinationStation, false, false);
                            break;
                        }
                    default:
                        throw new NotImplementedException("Commuter contract for routing " + routing);
                }
                int delay = random.Next(10) + 3;

                var latestTime = ContractController.Ceil(contractController.TimeController.CurrentTime, TimeSpan.FromMinutes(delay));
                // Commuter contracts have no optional stop and pass true where freight and IC pass
                // false. Their routing comes from the bidirectional search instead of the
                // no-shunting one.
                var contract = new Contract(TrainType.COMMUTER, reuseMode, random.Next(100, 999), origin, destination, null, true, TimeSpan.FromMinutes(60), 10, latestTime);
                contract.RoutingResult = contractController.DetermineBidirectionalRouting(contract);
                contract.PaymentPerTrain = GaussianRounded(1000 * contract.RoutingResult.Distance, 1000);
                contract.DelayPenalization = GaussianRounded(1000, 100);
                contract.WrongPlatformPenalization = GaussianRounded(1000, 100);
                return contract;
            });
        }

        /// <summary>
        /// Makes at most ten calls and returns the first non-null result, or default (null for
        /// contracts) when every call failed. A WheelFailedException counts as a failed attempt;
        /// any other exception escapes to the caller.
        /// </summary>
        private static T GenerateWithRetries<T>(Func<T> resultGenerator)
        {
            for (int i = 0; i < 10; i++)
            {
                T result;
                try
                {
                    result = resultGenerator.Invoke();
                }
                catch (WheelFailedException)
                {
                    continue;
                }
                if (result != null)
                {
                    return result;
                }
            }
            return default;
        }

        /// <summary>
        /// Draws a normally distributed amount centred on mean, with a standard deviation of 2 ×
        /// range. It rounds the amount to a multiple of range and raises it to at least range.
        /// </summary>
        private int GaussianRounded(int mean, int range)
        {
            // Subtracting from 1 moves the draw into (0, 1], so Math.Log(u1) below never sees
            // zero.
            var u1 = 1.0 - random.NextDouble();
            var u2 = 1.0 - random.NextDouble();
            // Box–Muller transform: two uniform draws give one standard normal value.
            var randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                                Math.Sin(2.0 * Math.PI * u2);
            var randNormal =
                mean + 2 * range * randStdNormal;
            // With mean 200 and range 50, a normal value of 0.5 gives 200 + 100 × 0.5 = 250, which
            // rounds to 250. A value of -3 gives -100, which rounds to -100 and is then lifted to
            // 50.
            return Math.Max(range, Round(randNormal, range));
        }
        /// <summary>
        /// Divides by range and rounds with Math.Round's default to-even rule, then multiplies
        /// back. 125 with range 50 gives 2.5, which becomes 2, so the result is 100 rather than
        /// 150.
        /// </summary>
        public static int Round(double value, int range)
        {
            return (int)Math.Round(value / range) * range;
        }

        private class WheelFailedException : Exception
        {
        }

        private Station RandomStation(bool borderStation, TrainType trainType)
        {
            // A border station matches only when true is passed, and a non-border station only
            // when false is passed.
            return RandomStation(trainType, station => station.BorderStation == borderStation);
        }

        private Station RandomStationWithFreeTrain(TrainType trainType)
        {
            // Collects the station of every track that holds a train waiting for reuse under a
            // contract of the given type. A station appears once per such track, so stations with
            // more of those tracks are proportionally likelier. Unlike RandomStation, this ignores
            // Active and the weights.
            List<Station> candidates = contractController.Stations
                .SelectMany(station => station.Tracks)
                .Select(numberedTrack => numberedTrack.Value)
                .Where(track => track.Trains.Any(train => train.WaitingForReuse && train.Schedule.Contract != null && train.Schedule.Contract.TrainType == trainType))
                .Select(track => track.Station)
                .ToList();
            if (candidates.Any())
            {
                return candidates[random.Next(candidates.Count)];
            }
            return null;
        }

        /// <summary>
        /// Filters by the predicate, by being active and by having a weight for the train type,
        /// then picks one station in proportion to those weights.
        /// </summary>
        private Station RandomStation(TrainType trainType, Predicate<Station> predicate)
        {
            var candidates = contractController.Stations
                .Where(s => predicate(s))
                .Where(s => s.Active)
                .Where(s => s.Weights.ContainsKey(trainType))
                .ToList();
            double[] weights = candidates.Select(s => s.Weights[trainType]).ToArray();
            // With no candidates this returns null. With candidates whose weights are all zero,
            // RouletteWheel throws WheelFailedException, which the enclosing retry loop absorbs.
            if (weights.Length == 0)
            {
                return null;
            }
            int index = RouletteWheel(weights);
            return candidates[index];
        }

        /// <summary>
        /// Returns an index with probability proportional to its weight. Zero-weight entries are
        /// never returned, because their cumulative value equals the previous one.
        /// </summary>
        private int RouletteWheel(params double[] weights)
        {
            double[] cumulativeWeightedDistribution = new double[weights.Length];
            double totalWeight = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                totalWeight += weights[i];
                cumulativeWeightedDistribution[i] = totalWeight;
            }
            // An all-zero or empty wheel cannot be spun, so this signals a retriable failure
            // instead of returning an index.
            if (totalWeight == 0)
            {
                throw new WheelFailedException();
            }
            // The roll lies in [0, total). For weights 0.5, 0.2, 0.2, 0.1, a roll of 0.65 is not
            // below 0.5 but is below 0.7, so index 1 is returned.
            double roll = random.NextDouble() * cumulativeWeightedDistribution.Last();
            for (int i = 0; i < cumulativeWeightedDistribution.Length; i++)
            {
                if (roll < cumulativeWeightedDistribution[i])
                    return i;
            }
            throw new Exception("big error in code");
        }
    }
}
