using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Topology
{
    /// <summary>
    /// Shortest routes over a station graph. A state is a station with the direction of travel of
    /// the train in it. An end direction is read as the direction a train travels when it arrives
    /// at that end, so it leaves that end travelling the opposite way; GameBoard's flipped copy of
    /// the level's side letters gives exactly this ('S': the first station lies west).
    /// Without reversing, a train keeps its direction of travel through every station, the
    /// mandatory stop included. Without shunting, it keeps it through every station except the
    /// mandatory stop: it halts there anyway, so it may go on either way with its locomotive then
    /// pushing (MajorDirection places the locomotive). Freight border-to-same-border contracts
    /// and coach yard to station to border IC contracts need this. Bidirectional trains may
    /// reverse anywhere.
    /// </summary>
    public class DistanceMatrix<TNode, TConn>
    {
        public class RoutingResult
        {
            /// <summary>
            /// 0, with an empty Route, when no route exists.
            /// </summary>
            public int Distance { get; }

            /// <summary>
            /// Stations in order, origin and destination included.
            /// </summary>
            public List<TNode> Route { get; }

            /// <summary>
            /// Direction of travel leaving the origin (East when the train does not move).
            /// </summary>
            public RailroadDirection InitialDirection { get; }

            /// <summary>
            /// Direction of travel over most of the distance; a tie gives InitialDirection.
            /// </summary>
            public RailroadDirection MajorDirection { get; }

            public RoutingResult(int distance, List<TNode> route, RailroadDirection initialDirection,
                RailroadDirection majorDirection)
            {
                Distance = distance;
                Route = route;
                InitialDirection = initialDirection;
                MajorDirection = majorDirection;
            }
        }

        private static readonly RailroadDirection[] Directions = { RailroadDirection.East, RailroadDirection.West };

        // For every start state, the best way into each state it reaches.
        private readonly Dictionary<(TNode, RailroadDirection), Tree> trees = new Dictionary<(TNode, RailroadDirection), Tree>();

        private bool reverseAtVia;

        /// <summary>
        /// Per reached state: distance from the start, previous state and direction of travel on
        /// the last connection.
        /// </summary>
        private class Tree : Dictionary<(TNode, RailroadDirection), (int Distance, (TNode, RailroadDirection) Previous, RailroadDirection Leaving)>
        {
        }

        public void ConstructWithoutReversing(TopologyGraph<TNode, TConn> graph)
        {
            Construct(graph, false, false);
        }

        public void ConstructWithoutShunting(TopologyGraph<TNode, TConn> graph)
        {
            Construct(graph, false, true);
        }

        public void ConstructBidirectional(TopologyGraph<TNode, TConn> graph)
        {
            Construct(graph, true, true);
        }

        public RoutingResult FindRoute(TNode origin, TNode destination)
        {
            return Result(origin, Shortest(States(origin), States(destination)));
        }

        /// <summary>
        /// A null via is the same as no via.
        /// </summary>
        public RoutingResult FindRoute(TNode origin, TNode via, TNode destination)
        {
            if (via == null)
            {
                return FindRoute(origin, destination);
            }

            List<(TNode To, int Length, RailroadDirection Leaving)> best = null;
            foreach (var arrival in States(via))
            {
                var first = Shortest(States(origin), new[] { arrival });
                var second = Shortest(reverseAtVia ? States(via) : new[] { arrival }, States(destination));
                if (first == null || second == null)
                {
                    continue;
                }
                var edges = first.Concat(second).ToList();
                if (best == null || edges.Sum(e => e.Length) < best.Sum(e => e.Length))
                {
                    best = edges;
                }
            }
            return Result(origin, best);
        }

        private void Construct(TopologyGraph<TNode, TConn> graph, bool reversing, bool reversingAtVia)
        {
            trees.Clear();
            reverseAtVia = reversingAtVia;
            foreach (var node in graph.Nodes)
            {
                foreach (var direction in Directions)
                {
                    trees[(node.Value, direction)] = Dijkstra(graph, (node.Value, direction), reversing);
                }
            }
        }

        private static Tree Dijkstra(TopologyGraph<TNode, TConn> graph, (TNode Node, RailroadDirection Direction) start, bool reversing)
        {
            var best = new Tree { [start] = (0, start, start.Direction) };
            var queue = new PriorityQueue<(TNode Node, RailroadDirection Direction)>();
            queue.Add(start, 0);
            while (!queue.IsEmpty())
            {
                var distance = queue.PeekPriority();
                var state = queue.Dequeue();
                if (distance > best[state].Distance)
                {
                    continue;
                }
                var node = graph.NodesIdx[state.Node];
                foreach (var connection in node.Neighbours.Values)
                {
                    // Both ends are tried, for a connection that loops back to its own station.
                    for (var end = 0; end < 2; end++)
                    {
                        var leaving = connection.EndDirections[end].Opposite();
                        if (connection.Ends[end] != node || (!reversing && leaving != state.Direction))
                        {
                            continue;
                        }
                        var next = (connection.Ends[1 - end].Value, connection.EndDirections[1 - end]);
                        var nextDistance = distance + connection.Length;
                        if (!best.TryGetValue(next, out var known) || nextDistance < known.Distance)
                        {
                            best[next] = (nextDistance, state, leaving);
                            queue.Add(next, nextDistance);
                        }
                    }
                }
            }
            return best;
        }

        private static IEnumerable<(TNode, RailroadDirection)> States(TNode node)
        {
            return Directions.Select(direction => (node, direction));
        }

        /// <summary>
        /// The connections of the shortest way from any of the starts to any of the ends, or null.
        /// </summary>
        private List<(TNode To, int Length, RailroadDirection Leaving)> Shortest(
            IEnumerable<(TNode, RailroadDirection)> starts, IEnumerable<(TNode, RailroadDirection)> ends)
        {
            Tree bestTree = null;
            (TNode Node, RailroadDirection) bestStart = default, bestEnd = default;
            foreach (var start in starts)
            {
                if (!trees.TryGetValue(start, out var tree))
                {
                    continue;
                }
                foreach (var end in ends)
                {
                    if (tree.TryGetValue(end, out var step) && (bestTree == null || step.Distance < bestTree[bestEnd].Distance))
                    {
                        bestTree = tree;
                        bestStart = start;
                        bestEnd = end;
                    }
                }
            }
            if (bestTree == null)
            {
                return null;
            }

            var edges = new List<(TNode To, int Length, RailroadDirection Leaving)>();
            for (var state = bestEnd; !state.Equals(bestStart); state = bestTree[state].Previous)
            {
                var step = bestTree[state];
                edges.Add((state.Node, step.Distance - bestTree[step.Previous].Distance, step.Leaving));
            }
            edges.Reverse();
            return edges;
        }

        private static RoutingResult Result(TNode origin, List<(TNode To, int Length, RailroadDirection Leaving)> edges)
        {
            if (edges == null)
            {
                return new RoutingResult(0, new List<TNode>(), RailroadDirection.East, RailroadDirection.East);
            }

            var initial = edges.Any() ? edges[0].Leaving : RailroadDirection.East;
            var east = edges.Where(e => e.Leaving == RailroadDirection.East).Sum(e => e.Length);
            var west = edges.Where(e => e.Leaving == RailroadDirection.West).Sum(e => e.Length);
            var major = east == west ? initial : east > west ? RailroadDirection.East : RailroadDirection.West;
            var route = new List<TNode> { origin };
            route.AddRange(edges.Select(e => e.To));
            return new RoutingResult(east + west, route, initial, major);
        }
    }
}
