using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Railroad;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class RailroadTest : BaseIntegrationTest
    {
        /// <summary>
        /// A switch with two tracks on each side, joined as GameBoard joins one: stepping it
        /// forward, or backward, sets all four routes before it comes back.
        /// </summary>
        [UnityTest]
        public IEnumerator SwitchCyclesEveryPair()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var @switch = ScriptableObject.CreateInstance<Switch>();
            @switch.InitSwitch(GameController.GameBoard.SwitchPrefab.GetPooledInstance<BoardSwitch>());
            for (var i = 0; i < 2; i++)
            {
                @switch.AddConnection(RailroadDirection.West, ScriptableObject.CreateInstance<Track>());
                ScriptableObject.CreateInstance<Track>().InitTrack(@switch, null);
            }

            foreach (Action change in new Action[] { @switch.ChangeConnectionForward, @switch.ChangeConnectionBackward })
            {
                var routes = new HashSet<(Node, Node)>();
                for (var i = 0; i < 4; i++)
                {
                    change();
                    routes.Add((@switch.ConnectionNode1, @switch.ConnectionNode2));
                }
                Assert.AreEqual(4, routes.Count);
            }
        }

        /// <summary>
        /// A crossover with a track in each slot, joined as GameBoard joins one. Splitting an east
        /// track (RemoveEast, then the western half added) and bulldozing a west track
        /// (RemoveConnection) leave the other tracks in their slots.
        /// </summary>
        [UnityTest]
        public IEnumerator CrossoverKeepsSlotsWhenATrackGoes()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var crossover = ScriptableObject.CreateInstance<VerticalSwitch>();
            Track westSouth = NewTrack(null, new Vector2(1, 3), new Vector2(2, 2));
            Track westNorth = NewTrack(null, new Vector2(1, 1), new Vector2(2, 2));
            crossover.AddWest(westSouth);
            crossover.AddWest(westNorth);
            Track eastNorth = NewTrack(crossover, new Vector2(2, 2), new Vector2(4, 4));
            Track eastSouth = NewTrack(crossover, new Vector2(2, 2), new Vector2(3, 1));

            crossover.RemoveEast(eastNorth);
            Track eastNorthHalf = NewTrack(crossover, new Vector2(2, 2), new Vector2(3, 3));
            CollectionAssert.AreEquivalent(new[] { eastSouth, westNorth }, crossover.GetDirections(westSouth));

            crossover.RemoveConnection(westNorth);
            CollectionAssert.AreEquivalent(new[] { eastSouth }, crossover.GetDirections(westSouth));
            CollectionAssert.AreEquivalent(new[] { westSouth, eastNorthHalf }, crossover.GetDirections(eastSouth));
        }

        /// <summary>
        /// A decimal train weight from a level reads the same on a machine whose culture writes a
        /// decimal comma.
        /// </summary>
        [Test]
        public void StationWeightReadsTheSameInEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.AreEqual(2.5, StationBuilder.Create("Central", 'c').AddWeight(TrainType.IC, "2.5").Weights[TrainType.IC]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// A track on a pooled board track, as GameBoard creates one.
        /// </summary>
        private Track NewTrack(Node west, params Vector2[] points)
        {
            var boardTrack = GameController.GameBoard.TrackPrefab.GetPooledInstance<BoardTrack>();
            boardTrack.InitTrack(points.ToList());
            var track = ScriptableObject.CreateInstance<Track>();
            track.InitTrack(west, boardTrack);
            return track;
        }
    }
}
