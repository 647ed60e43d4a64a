using System.Collections.Generic;
using Game.Railroad;
using Game.Topology;
using NUnit.Framework;

namespace IntegrationTests
{
    public class TopologyTest
    {
        private TopologyGraph<char, char> graph;

        /// <summary>
        /// a, b, c lie west to east on 'S' lines (a-b 3, b-c 4, a-c 10); the spur y leaves b's east
        /// side (b-y 2, 'S') and its east side joins c's east side (c-y 9, 'E'). z has no lines.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            graph = new TopologyGraph<char, char>(null);
            Connect('a', 'b', 3, 'S');
            Connect('b', 'c', 4, 'S');
            Connect('a', 'c', 10, 'S');
            Connect('b', 'y', 2, 'S');
            Connect('c', 'y', 9, 'E');
            graph.CreateNodeIfAbsent('z');
        }

        /// <summary>
        /// A level line "first second length type" as GameBoard copies it: sides flipped.
        /// </summary>
        private void Connect(char first, char second, int length, char type)
        {
            var firstDirection = type == 'W' ? RailroadDirection.East : RailroadDirection.West;
            var secondDirection = type == 'E' ? RailroadDirection.West : RailroadDirection.East;
            graph.CreateNodeIfAbsent(first).AddConnection(graph.CreateNodeIfAbsent(second),
                firstDirection, secondDirection, length, new List<char>());
        }

        private DistanceMatrix<char, char> NoShunting()
        {
            var matrix = new DistanceMatrix<char, char>();
            matrix.ConstructWithoutShunting(graph);
            return matrix;
        }

        [Test]
        public void ShortestRoute()
        {
            var matrix = NoShunting();

            var eastward = matrix.FindRoute('a', 'c');
            Assert.AreEqual(7, eastward.Distance);
            CollectionAssert.AreEqual(new[] { 'a', 'b', 'c' }, eastward.Route);
            Assert.AreEqual(RailroadDirection.East, eastward.InitialDirection);

            var westward = matrix.FindRoute('c', 'a');
            CollectionAssert.AreEqual(new[] { 'c', 'b', 'a' }, westward.Route);
            Assert.AreEqual(RailroadDirection.West, westward.InitialDirection);
            Assert.AreEqual(RailroadDirection.West, westward.MajorDirection);
        }

        [Test]
        public void NoReversingInStations()
        {
            var noReversing = new DistanceMatrix<char, char>();
            noReversing.ConstructWithoutReversing(graph);
            var bidirectional = new DistanceMatrix<char, char>();
            bidirectional.ConstructBidirectional(graph);

            // Arriving at b from c the train heads west, so it can't turn into the spur there.
            var direct = noReversing.FindRoute('c', 'y');
            Assert.AreEqual(9, direct.Distance);
            CollectionAssert.AreEqual(new[] { 'c', 'y' }, direct.Route);
            Assert.AreEqual(RailroadDirection.East, direct.InitialDirection);

            var reversing = bidirectional.FindRoute('c', 'y');
            Assert.AreEqual(6, reversing.Distance);
            CollectionAssert.AreEqual(new[] { 'c', 'b', 'y' }, reversing.Route);
        }

        [Test]
        public void ViaStation()
        {
            // Without shunting the train may turn back at the stop, so most distance is westward.
            var turning = NoShunting().FindRoute('b', 'y', 'a');
            Assert.AreEqual(7, turning.Distance);
            CollectionAssert.AreEqual(new[] { 'b', 'y', 'b', 'a' }, turning.Route);
            Assert.AreEqual(RailroadDirection.East, turning.InitialDirection);
            Assert.AreEqual(RailroadDirection.West, turning.MajorDirection);

            // Without reversing it has to go round the loop b-y-c.
            var noReversing = new DistanceMatrix<char, char>();
            noReversing.ConstructWithoutReversing(graph);
            Assert.AreEqual(18, noReversing.FindRoute('b', 'y', 'a').Distance);
        }

        [Test]
        public void UnreachableStation()
        {
            var matrix = NoShunting();

            foreach (var result in new[] { matrix.FindRoute('a', 'z'), matrix.FindRoute('a', 'z', 'c') })
            {
                Assert.AreEqual(0, result.Distance);
                CollectionAssert.IsEmpty(result.Route);
            }
        }
    }
}
