/*
 * Builds the scheduled trains for a level from fixed templates. Setup caches stations looked up by
 * name along with three origin and destination labels. Each factory method then chains a
 * ScheduledTrainBuilder with stops, passes, transit spans, consist and sometimes a speed cap
 * before calling Build. The reporting number and start time come from the caller, so one template
 * can be timetabled many times. The station fields are shared static state, so Setup must run
 * before any factory method, or the builder receives null stations.
 */
using Game.Railroad;
using Game.Schedule;
using System;
using System.Collections.Generic;

namespace Game.Level
{
    public static class TrainLibray
    {
        /// <summary>
        /// Leg durations passed to WithTransit, and the same field serves a leg in both directions.
        /// west2CentralDuration is 3 minutes and central2EastDuration is 4, so a through run from
        /// West End to East End carries 3 + 4 = 7 minutes of transit.
        /// </summary>
        private static readonly TimeSpan west2CentralDuration = new TimeSpan(0, 3, 0);
        private static readonly TimeSpan central2EastDuration = new TimeSpan(0, 4, 0);
        private static readonly TimeSpan minestownToGreatDam = TimeSpan.FromMinutes(4);
        private static readonly TimeSpan greatDamToIronFalls = TimeSpan.FromMinutes(6);
        private static readonly TimeSpan coachYard2CentralDuration = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan central2IronFallsDuration = TimeSpan.FromMinutes(4);
        /// <summary>
        /// Null until Setup assigns them, and a later Setup call with another dictionary replaces
        /// them for every train built after it.
        /// </summary>
        private static Station eastEnd;
        private static Station central;
        private static Station westEnd;
        private static Station minestown;
        private static Station greatDam;
        private static Station ironFalls;
        private static Station coachYard;
        private static Station industrial;
        /// <summary>
        /// Plain strings passed to Origin and Destination, not Station objects from the dictionary.
        /// </summary>
        private static string manchester;
        private static string liverpool;
        private static string redmouth;

        /// <summary>
        /// Looks up each station by exact name. If a key is missing, Dictionary's indexer throws
        /// KeyNotFoundException partway through, leaving the fields assigned before it updated and
        /// the later ones unchanged.
        /// </summary>
        public static void Setup(Dictionary<string, Station> stations)
        {
            eastEnd = stations["East End"];
            central = stations["Central"];
            westEnd = stations["West End"];
            minestown = stations["Minestown"];
            greatDam = stations["Great Dam"];
            ironFalls = stations["Iron Falls"];
            coachYard = stations["Coach Yard"];
            industrial = stations["Industrial spur - Mines"];
            manchester = "Manchester";
            redmouth = "Redmouth";
            liverpool = "Liverpool";
        }

        /// <summary>
        /// Eastbound freight of three cargo cars from the industrial spur to the coach yard,
        /// platform 1 at both ends, with a 23-minute transit.
        /// </summary>
        public static ScheduledTrain IndustrialToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(industrial, 1)
                .WithTransit(new TimeSpan(0, 23, 0))
                .WithStop(coachYard, 1)
                .HavingCargoCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Reverse freight run with the same consist and platforms but an 18-minute transit.
        /// </summary>
        public static ScheduledTrain CoachYardToIndustrial(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(coachYard, 1)
                .WithTransit(new TimeSpan(0, 18, 0))
                .WithStop(industrial, 1)
                .HavingCargoCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Westbound through passenger train from the Manchester label to the Liverpool label. It
        /// passes East End, stops at Central and passes West End, all on platform 1, with 4 + 3 = 7
        /// minutes of transit.
        /// </summary>
        public static ScheduledTrain EastToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .Origin(manchester)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 1)
                .WithTransit(west2CentralDuration)
                .WithPass(westEnd, 1)
                .Destination(liverpool)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Eastbound counterpart of EastToWest that uses platform 2 at all three stations, so the
        /// two through directions use different platforms.
        /// </summary>
        public static ScheduledTrain WestToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .Origin(liverpool)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 2)
                .WithTransit(central2EastDuration)
                .WithPass(eastEnd, 2)
                .Destination(manchester)
                .HavingPassengerCars(4)
                .HavingLocomotive()
                .Build();
        }

        public static ScheduledTrain CentralToEast(string reportingNumber, TimeSpan beginTime)
        {
            // The platform differs from EastToWest's Central stop (3 rather than 1). Keep the
            // platforms distinct if these runs are timetabled together.
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(central, 3)
                .WithTransit(central2EastDuration)
                .WithStop(eastEnd, 2)
                .HavingMaxSpeed(100)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Westbound shuttle that terminates with WithTerminus at Central platform 3, the platform
        /// CentralToEast departs from. Its first stop gets an extra one-minute span argument.
        /// </summary>
        public static ScheduledTrain EastToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(eastEnd, 1, TimeSpan.FromMinutes(1))
                .WithTransit(central2EastDuration)
                .WithTerminus(central, 3)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Departs Central from platform 4, the platform WestToCentral terminates at, and stops at
        /// West End platform 1.
        /// </summary>
        public static ScheduledTrain CentralToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(central, 4)
                .WithTransit(west2CentralDuration)
                .WithStop(westEnd, 1)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Eastbound counterpart of CentralToWest. It starts at West End platform 2 with a
        /// one-minute span on the first stop and terminates at Central platform 4.
        /// </summary>
        public static ScheduledTrain WestToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(westEnd, 2, TimeSpan.FromMinutes(1))
                .WithTransit(west2CentralDuration)
                .WithTerminus(central, 4)
                .HavingMaxSpeed(100)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Branch shuttle capped with HavingMaxSpeed(80). Westbound it uses Iron Falls platform 2
        /// and Great Dam platform 1, with 6 + 4 = 10 minutes of transit.
        /// </summary>
        public static ScheduledTrain IronFallsToMinestown(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(ironFalls, 2, TimeSpan.FromMinutes(1))
                .WithTransit(greatDamToIronFalls)
                .WithStop(greatDam, 1)
                .WithTransit(minestownToGreatDam)
                .WithTerminus(minestown, 1)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Eastbound counterpart with the same 10 minutes of transit, but it stops at Great Dam
        /// platform 2 instead of 1.
        /// </summary>
        public static ScheduledTrain MinestownToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithStop(minestown, 1, TimeSpan.FromMinutes(1))
                .WithTransit(minestownToGreatDam)
                .WithStop(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithTerminus(ironFalls, 2)
                .HavingMaxSpeed(80)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Passes the coach yard, stops at Central platform 4 and Iron Falls platform 1, then
        /// carries the Redmouth label. Its transit is 1 + 4 = 5 minutes.
        /// </summary>
        public static ScheduledTrain CoachYardToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(coachYard, 1)
                .WithTransit(coachYard2CentralDuration)
                .WithStop(central, 4)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingPassengerCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Westbound run that passes East End, stops at Central platform 5 and passes the coach
        /// yard, with 4 + 1 = 5 minutes of transit and no origin or destination label.
        /// </summary>
        public static ScheduledTrain EastToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 5)
                .WithTransit(coachYard2CentralDuration)
                .WithPass(coachYard, 1)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .Build();
        }

        /// <summary>
        /// The Central stop takes a five-minute span argument, the largest one given to a stop in
        /// this class. It uses platform 4, which CentralToWest, WestToCentral and
        /// CoachYardToIronFalls also use.
        /// </summary>
        public static ScheduledTrain EastToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.West)
                .WithStop(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 4, TimeSpan.FromMinutes(5))
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Four-car freight that passes the industrial spur, Great Dam platform 2 and Iron Falls.
        /// Its only WithTransit is the six-minute Great Dam to Iron Falls leg.
        /// </summary>
        public static ScheduledTrain IndustrialToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(industrial, 1)
                .WithPass(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithPass(ironFalls, 1)
                .Destination(redmouth)
                .HavingCargoCars(4)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Passes West End platform 2 and stops at Central platform 6 and Iron Falls platform 1,
        /// with 3 + 4 = 7 minutes of transit, ending with the Redmouth label.
        /// </summary>
        public static ScheduledTrain WestToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new ScheduledTrainBuilder(reportingNumber, beginTime, RailroadDirection.East)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 6)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }
    }
}
