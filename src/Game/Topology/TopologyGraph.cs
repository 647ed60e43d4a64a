using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Topology
{
    /// <summary>
    /// Stations (nodes) joined by connections with a length and a list of values (autoblocks). The
    /// constructor takes the comparer for node values; null means the default one.
    /// </summary>
    public class TopologyGraph<TNode, TConn>
    {
        public Dictionary<TNode, TopologyNode<TNode, TConn>> NodesIdx { get; }

        public IEnumerable<TopologyNode<TNode, TConn>> Nodes => NodesIdx.Values;

        public TopologyGraph(IEqualityComparer<TNode> comparer)
        {
            NodesIdx = new Dictionary<TNode, TopologyNode<TNode, TConn>>(comparer);
        }

        public TopologyNode<TNode, TConn> CreateNodeIfAbsent(TNode value)
        {
            if (!NodesIdx.TryGetValue(value, out var node))
            {
                node = new TopologyNode<TNode, TConn>(value);
                NodesIdx[value] = node;
            }
            return node;
        }

        /// <summary>
        /// A value that is not in the graph has no neighbours.
        /// </summary>
        public IEnumerable<TNode> Neighbours(TNode value)
        {
            return NodesIdx.TryGetValue(value, out var node) ? node.Neighbours.Keys : Enumerable.Empty<TNode>();
        }

        public IEnumerable<TConn> NeighboursConnectionValues(TNode value)
        {
            return NodesIdx.TryGetValue(value, out var node)
                ? node.Neighbours.Values.SelectMany(connection => connection.Values)
                : Enumerable.Empty<TConn>();
        }
    }

    public class TopologyNode<TNode, TConn>
    {
        public TNode Value { get; }

        /// <summary>
        /// Keyed by the neighbour's value; both ends hold the same connection object.
        /// </summary>
        public Dictionary<TNode, TopologyConnection<TNode, TConn>> Neighbours { get; } =
            new Dictionary<TNode, TopologyConnection<TNode, TConn>>();

        public TopologyNode(TNode value)
        {
            Value = value;
        }

        /// <summary>
        /// Directions are given for this end, then for the other one. A second connection between
        /// the same two nodes replaces the first at both ends.
        /// </summary>
        public TopologyConnection<TNode, TConn> AddConnection(TopologyNode<TNode, TConn> other,
            RailroadDirection direction, RailroadDirection otherDirection, int length, List<TConn> values)
        {
            var connection = new TopologyConnection<TNode, TConn>(this, other, direction, otherDirection, length, values);
            Neighbours[other.Value] = connection;
            other.Neighbours[Value] = connection;
            return connection;
        }
    }

    /// <summary>
    /// EndDirections[i] belongs to Ends[i]. In the level's graph it is the side of that station
    /// the connection is attached to; GameBoard copies it flipped (see DistanceMatrix).
    /// </summary>
    public class TopologyConnection<TNode, TConn>
    {
        public TopologyNode<TNode, TConn>[] Ends { get; }
        public RailroadDirection[] EndDirections { get; }
        public int Length { get; }
        public List<TConn> Values { get; }

        public TopologyConnection(TopologyNode<TNode, TConn> first, TopologyNode<TNode, TConn> second,
            RailroadDirection firstDirection, RailroadDirection secondDirection, int length, List<TConn> values)
        {
            Ends = new[] { first, second };
            EndDirections = new[] { firstDirection, secondDirection };
            Length = length;
            Values = values;
        }
    }
}
