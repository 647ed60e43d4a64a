/*
 * Dead-end node at the edge of the network with a nominal length of 10000. It routes nothing
 * onward: GetDirections is empty and GetNextInPath is null, though GetNext still returns the
 * stored neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;

namespace Game.Railroad;

public class Sink : Node
{
	public Node East;

	public Node West;

	public override float Length => 10000f;

	/// <summary>
	/// Attaches this sink east of the given node; a null node leaves it unattached.
	/// </summary>
	public void InitSink(Node west)
	{
		West = west;
		if (west != null)
		{
			west.AddEast(this);
		}
	}

	public override HashSet<Node> GetNeighbours()
	{
		return new HashSet<Node>(from node in new List<Node> { East, West }
			where node != null
			select node);
	}

	public override HashSet<Node> GetDirections(Node from)
	{
		if (from == null)
		{
			throw new ArgumentNullException();
		}
		return new HashSet<Node>();
	}

	public override Highlightable GetBoardNode()
	{
		return null;
	}

	public override Node GetNextInPath(Node from)
	{
		return null;
	}

	/// <summary>
	/// A second east neighbour throws.
	/// </summary>
	public override void AddEast(Node node)
	{
		if (East != null)
		{
			throw new InvalidOperationException("Already set");
		}
		East = node;
	}

	/// <summary>
	/// Clears East whatever node is passed.
	/// </summary>
	public override void RemoveEast(Node node)
	{
		East = null;
	}

	/// <summary>
	/// Replaces West without checking oldNode.
	/// </summary>
	public override void ReplaceWest(Node oldNode, Node newNode)
	{
		West = newNode;
	}

	public override void RemoveConnection(Node node)
	{
		if (node == East)
		{
			East = null;
		}
		else if (node == West)
		{
			West = null;
		}
	}

	public override Node GetNext(RailroadDirection direction)
	{
		if (direction == RailroadDirection.East)
		{
			return East;
		}
		return West;
	}
}
