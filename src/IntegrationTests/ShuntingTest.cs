using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Board;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Node = Game.Railroad.Node;
using Object = System.Object;
using Random = System.Random;

namespace IntegrationTests
{
    /// <summary>
    /// Integration tests for shunting on the "shuntingTest" level. Each test loads the level into a
    /// fresh scene, builds a scheduled train, adds it to the timetable and reads the running Train
    /// back from TrainHistory. Tests then detach locomotives, spawn a free locomotive or request
    /// paths through Interlocking, and assert vehicle order and direction. Each test ends by
    /// yielding frame by frame until a train stops or an event arrives. The West and East variants
    /// each share one private generator.
    /// </summary>
    public class ShuntingTest : BaseIntegrationTest
    {
        /// <summary>
        /// Set only by ShortShunting, and polled by the final wait loop of NoSpaceNoShunting.
        /// </summary>
        private bool shortShuntingReceived;


        public ShuntingTest()
        {
        }

        [UnityTest]
        public IEnumerator DetachHeadWest()
        {
            // Returns the generator itself, so the test runner steps through DetachHead's frames
            // as this test's own.
            return DetachHead(RailroadDirection.West);
        }
        
        [UnityTest]
        public IEnumerator DetachHeadEast()
        {
            return DetachHead(RailroadDirection.East);
        }

        IEnumerator DetachHead(RailroadDirection railroadDirection)
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            Dictionary<string, Station> stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            Assert.AreEqual(2, stations.Count);
            CollectionAssert.Contains(stations.Keys, "Central");
            CollectionAssert.Contains(stations.Keys, "West End");
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero, railroadDirection)
                .WithStop(stations["Central"], 2).HavingPassengerCars(2).Build();
            // Inserts the locomotive at index 0 for West or at index 2 for East, which gives
            // [Locomotive, car, car] or [car, car, Locomotive].
            scheduledTrain.Vehicles.Insert(railroadDirection == RailroadDirection.West ? 0 : 2, new Locomotive());
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            GameController.TimeController.TimeFaster();
            // The precondition is asserted first, so a failure points at the train's state rather
            // than at DetachLocomotive.
            Assert.IsTrue(train.CanDetachLocomotive());
            GameController.TrainController.DetachLocomotive(train);
            yield return new WaitForEndOfFrame();

            // For West these checks show that the locomotive at index 0 has gone. For East,
            // indices 0 and 1 held cars already, so the check there rests on the detached train
            // found below.
            Assert.IsTrue(train.Vehicles[0] is PassengerCar);
            Assert.IsTrue(train.Vehicles[1] is PassengerCar);
            // The detached part is the other train registered on train.Head; First throws if there
            // is none, which fails the test.
            Train detached = train.Head.Trains.First(t => t != train);
            // In DetachHead the detached part keeps the original direction, unlike the pusher case
            // below.
            Assert.AreEqual(detached.Direction, railroadDirection);

            // The do-while yields at least one frame before it checks, then waits until the
            // detached train stands still. The loop itself sets no frame limit.
            do
            {
                yield return null;
            } while (detached.CurrentVelocity > 0);
        }

        [UnityTest]
        public IEnumerator SimpleSendLocomotive()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            Dictionary<string, Station> stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            Assert.AreEqual(2, stations.Count);
            CollectionAssert.Contains(stations.Keys, "Central");
            CollectionAssert.Contains(stations.Keys, "West End");
            // East-bound train stopping at Central track 2, with two passenger cars and then a
            // locomotive added through the builder.
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero,
                RailroadDirection.East)
                .WithStop(stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            // Spawns a free locomotive on Central's Tracks[2] facing West, the opposite of the
            // scheduled train's direction.
            GameController.SpawnFreeLocomotive(GameController.GameBoard.Stations["Central"].Tracks[2], RailroadDirection.West);
            yield return new WaitForEndOfFrame();
            Game.Railroad.Node node = Game.GameController.NodeRepository.GetNodeByName("Node:Semaphore:6:2");
            Game.Railroad.Node trackToGo = Game.GameController.NodeRepository.GetNodeByName("Node:Track:2:8,2-13,2");
            // The same semaphore-to-track request is refused (null) when the last argument is
            // false and granted when it is true. Both results are asserted, with a frame between
            // them.
            Assert.IsNull(GameController.Interlocking.CreatePath(node, trackToGo, false));
            yield return new WaitForEndOfFrame();
            Assert.IsNotNull(GameController.Interlocking.CreatePath(node, trackToGo, true));
            yield return new WaitForEndOfFrame();
            GameController.TimeController.TimeFaster();
            // Once the train holds two locomotives, the spawned one has joined it, and the train
            // must then be heading West, which was the spawned locomotive's direction.
            do
            {
                yield return null;
            } while (train.Vehicles.OfType<Locomotive>().Count() < 2);
            Assert.AreEqual(RailroadDirection.West, train.Direction);

            yield return new WaitForEndOfFrame();
            do
            {
                yield return null;
            } while (train.CurrentVelocity > 0);
        }
        
        [UnityTest]
        public IEnumerator NoSpaceNoShunting()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            Dictionary<string, Station> stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            Assert.AreEqual(2, stations.Count);
            CollectionAssert.Contains(stations.Keys, "Central");
            CollectionAssert.Contains(stations.Keys, "West End");
            // This train passes Central track 2 heading West instead of stopping there.
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero,
                RailroadDirection.West)
                .WithPass(stations["Central"], 2).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            GameController.TimeController.TimeFaster();

            do
            {
                yield return null;
            } while (train.CurrentVelocity > 0);
            yield return new WaitForEndOfFrame();
            Train shuntingLocomotive = GameController.SpawnFreeLocomotive(GameController.GameBoard.Stations["Central"].Tracks[2],
                RailroadDirection.West);
            // The scenario's precondition: the room left on the head track, Head.Length minus
            // HeadPosition, must be shorter than the spawned locomotive. For example, with a
            // length of 100 and a head position of 80, 20 units remain, so a locomotive of length
            // 30 does not fit.
            Assert.True((train.Head.Length - train.HeadPosition)<shuntingLocomotive.Length);
            
            // The listener is registered before the path request, so a shortShunting event raised
            // during CreatePath is not missed.
            EventManager.StartListening("shortShunting", ShortShunting);
            Game.Railroad.Node node = Game.GameController.NodeRepository.GetNodeByName("Node:Semaphore:6:2");
            Game.Railroad.Node trackToGo = Game.GameController.NodeRepository.GetNodeByName("Node:Track:2:8,2-13,2");
            // The returned path is ignored here; the test looks only for the event.
            GameController.Interlocking.CreatePath(node, trackToGo, true);
            // Waits, with no frame limit, until ShortShunting sets the flag.
            do
            {
                yield return null;
            } while (!shortShuntingReceived);
        }

        /// <summary>
        /// The event arguments are ignored; only the fact that the event arrived matters.
        /// </summary>
        void ShortShunting(params object[] args)
        {
            shortShuntingReceived = true;
        }


        [UnityTest]
        public IEnumerator DetachPusherWest()
        {
            return DetachPusher(RailroadDirection.West);
        }
        
        [UnityTest]
        public IEnumerator DetachPusherEast()
        {
            return DetachPusher(RailroadDirection.East);
        }
        
        IEnumerator DetachPusher(RailroadDirection railroadDirection)
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            Dictionary<string, Station> stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            Assert.AreEqual(2, stations.Count);
            CollectionAssert.Contains(stations.Keys, "Central");
            CollectionAssert.Contains(stations.Keys, "West End");
            // Builder order is locomotive, two cars, locomotive, so the train has a locomotive at
            // both ends and passes Central track 2.
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero,
                    railroadDirection)
                .WithPass(stations["Central"], 2).HavingLocomotive().HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            GameController.TimeController.TimeFaster();
            do
            {
                yield return null;
            } while (train.CurrentVelocity > 0);
            yield return new WaitForEndOfFrame();
            // Detaching is tried only after the train has come to a stop.
            Assert.IsTrue(train.CanDetachLocomotive());
            GameController.TrainController.DetachLocomotive(train);
            yield return new WaitForEndOfFrame();
            // Three vehicles must remain, with the kept locomotive first for West and last for
            // East. Fewer than three would make the index 2 check throw.
            if (railroadDirection == RailroadDirection.West)
            {
                Assert.IsTrue(train.Vehicles[0] is Locomotive);
                Assert.IsTrue(train.Vehicles[1] is PassengerCar);
                Assert.IsTrue(train.Vehicles[2] is PassengerCar);
            }
            else
            {
                Assert.IsTrue(train.Vehicles[0] is PassengerCar);
                Assert.IsTrue(train.Vehicles[1] is PassengerCar);
                Assert.IsTrue(train.Vehicles[2] is Locomotive);
            }

            Train detached = train.Head.Trains.First(t => t != train);
            // Unlike in DetachHead, the detached pusher must head opposite to the original
            // direction.
            Assert.AreEqual(detached.Direction,railroadDirection.Opposite());

            do
            {
                yield return null;
            } while (detached.CurrentVelocity > 0);
        }
        
        [UnityTest]
        public IEnumerator LocomotiveExit()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            Dictionary<string, Station> stations = GameController.LevelController.LoadLevel("shuntingTest").Stations;
            Assert.AreEqual(2, stations.Count);
            CollectionAssert.Contains(stations.Keys, "Central");
            CollectionAssert.Contains(stations.Keys, "West End");
            // East-bound train passing Central track 1, with two passenger cars and a locomotive.
            ScheduledTrain scheduledTrain = new ScheduledTrainBuilder("Os 1000", TimeSpan.Zero,
                    RailroadDirection.East)
                .WithPass(stations["Central"], 1).HavingPassengerCars(2).HavingLocomotive().Build();
            GameController.Timetable.AddTrain(scheduledTrain);
            yield return new WaitForEndOfFrame();
            Train train = GameController.TrainController.TrainHistory[scheduledTrain];
            GameController.TimeController.TimeFaster();
            do
            {
                yield return null;
            } while (train.CurrentVelocity > 0);

            // Detaches without asserting CanDetachLocomotive first, then at once picks the
            // detached train and routes from a semaphore node to a track with the last argument
            // false. The returned path is ignored.
            GameController.TrainController.DetachLocomotive(train);
            Train detached = train.Head.Trains.First(t => t != train);
            Node node = Game.GameController.NodeRepository.GetNodeByName("Node:Semaphore:13:3");
            Node trackToGo = Game.GameController.NodeRepository.GetNodeByName("Node:Track:2:20,8-31,8");
            GameController.Interlocking.CreatePath(node, trackToGo, false);
            
            yield return new WaitForEndOfFrame();

            // The test passes once the detached locomotive comes to rest.
            do
            {
                yield return null;
            } while (detached.CurrentVelocity > 0);
        }
    }
}
