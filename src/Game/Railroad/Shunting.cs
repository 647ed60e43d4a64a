/*
 * Models the trains on one shunting track as spans measured from the track's west end, and uses
 * those spans to decide braking, collisions, merges and free space. Each query rebuilds and sorts
 * the spans west to east from the track's current trains, so nothing but the track is kept between
 * calls. ShallStopBesideTrain checks the gap to the neighbour ahead of a running train, and
 * TrainsToMerge looks for adjacent pairs closing on each other. ShuntingAhead walks the node graph
 * to find the shunting track a train is heading into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad;

public class Shunting
{
	public enum StopMode
	{
		NONE,
		BRAKING,
		COLISION
	}

	/// <summary>
	/// One train's footprint on the shunting track, clipped to the track's bounds, with its
	/// velocity signed so that eastward motion is positive.
	/// </summary>
	private class TrainSpan
	{
		public readonly Game.Train.Train Train;

		public readonly float WestEnd;

		public readonly float EastEnd;

		public readonly float VelocityToEast;

		/// <summary>
		/// Ends are first taken along the train's direction of travel, then mirrored for westbound
		/// trains so both ends count from the west. Example: track 100, head at 60, length 25,
		/// wholly on the track: eastbound gives West 35 and East 60; westbound gives West 40 and
		/// East 65.
		/// </summary>
		public TrainSpan(Shunting shunting, Game.Train.Train train)
		{
			Train = train;
			// Collects the segments the train covers by walking backward from its head over the
			// train's length.
			List<Node.Segment> segments = Train.Head.SegmentsAhead(Train.Head.Length - Train.HeadPosition, Train.Length, Train.Direction.Opposite());
			if (segments.All(segment => segment.Node != shunting.Track))
			{
				throw new ArgumentException("Whole train outside shunting track");
			}
			float headEnd;
			float tailEnd;
			if (segments.First().Node == shunting.Track)
			{
				headEnd = Train.HeadPosition;
				// A tail hanging off the track is clipped to offset 0.
				tailEnd = ((segments.Last().Node == shunting.Track) ? (headEnd - Train.Length) : 0f);
			}
			else
			{
				// The head is past the track, so the head end is clipped to the track's far end.
				headEnd = shunting.Track.Length;
				tailEnd = ((segments.Last().Node == shunting.Track) ? (shunting.Track.Length - segments.Last().Length) : 0f);
			}
			if (Train.Direction == RailroadDirection.East)
			{
				EastEnd = headEnd;
				WestEnd = tailEnd;
				VelocityToEast = train.CurrentVelocity;
			}
			else
			{
				EastEnd = shunting.Track.Length - tailEnd;
				WestEnd = shunting.Track.Length - headEnd;
				VelocityToEast = 0f - train.CurrentVelocity;
			}
		}
	}

	public static readonly float MaxSpeed = 8.33f;

	public Track Track;

	public HashSet<Game.Train.Train> Trains => Track.Trains;

	public Shunting(Track track)
	{
		Track = track;
	}

	/// <summary>
	/// Gap below SafetyMargin means COLISION, gap below the train's NecessaryLookahead means
	/// BRAKING, and no train ahead means NONE. Example: gap 30 with lookahead 50 gives BRAKING.
	/// </summary>
	public StopMode ShallStopBesideTrain(Game.Train.Train runningTrain)
	{
		if (!Trains.Contains(runningTrain))
		{
			// Only trains standing on this track can be checked.
			throw new NotImplementedException("runningTrain outside managed Track is not supported yet");
		}
		List<TrainSpan> trackAllocation = (from span in Trains.Select(train => new TrainSpan(this, train))
			orderby span.WestEnd
			select span).ToList();
		float? distance = DistanceToNextTrain(runningTrain, trackAllocation);
		if (!distance.HasValue)
		{
			return StopMode.NONE;
		}
		if (distance < TrainMetrics.SafetyMargin)
		{
			return StopMode.COLISION;
		}
		if (distance.HasValue && runningTrain.NecessaryLookahead > distance)
		{
			return StopMode.BRAKING;
		}
		return StopMode.NONE;
	}

	/// <summary>
	/// Skip(1) with the index pairs the span at i+1 with the span at i, its western neighbour. A
	/// pair qualifies when its gap is at most SafetyMargin, they close in (east velocity minus west
	/// velocity below 0, e.g. 0 - 2 = -2), and neither the west span starts at 0 nor the east span
	/// ends at 0. Returns the first such pair, west train first, or null.
	/// </summary>
	public Game.Train.Train[] TrainsToMerge()
	{
		List<TrainSpan> trackAllocation = (from span in Trains.Select(train => new TrainSpan(this, train))
			orderby span.WestEnd
			select span).ToList();
		List<Game.Train.Train[]> empty = new List<Game.Train.Train[]>();
		return trackAllocation.Skip(1).SelectMany(delegate(TrainSpan eastSpan, int westIndex)
		{
			TrainSpan westSpan = trackAllocation[westIndex];
			return (!(eastSpan.WestEnd - westSpan.EastEnd <= TrainMetrics.SafetyMargin)) ? empty : ((!(eastSpan.VelocityToEast - westSpan.VelocityToEast < 0f)) ? empty : ((westSpan.WestEnd == 0f || eastSpan.EastEnd == 0f) ? empty : new List<Game.Train.Train[]>
			{
				new Game.Train.Train[2] { westSpan.Train, eastSpan.Train }
			}));
		}).FirstOrDefault();
	}

	/// <summary>
	/// An eastbound train looks at the next span to the east, e.g. next WestEnd 55 minus running
	/// EastEnd 40 gives 15. A westbound train looks at the previous span. Null means the running
	/// train leads in its direction.
	/// </summary>
	private static float? DistanceToNextTrain(Game.Train.Train runningTrain, List<TrainSpan> trackAllocation)
	{
		List<Game.Train.Train> trains = trackAllocation.Select(trainSpan => trainSpan.Train).ToList();
		int index = trains.IndexOf(runningTrain);
		TrainSpan aheadSpan;
		TrainSpan runningSpan;
		if (runningTrain.Direction == RailroadDirection.East)
		{
			aheadSpan = ((index == -1) ? trackAllocation[0] : ((index == trackAllocation.Count - 1) ? null : trackAllocation[index + 1]));
			if (aheadSpan == null)
			{
				return null;
			}
			runningSpan = trackAllocation[index];
			return aheadSpan.WestEnd - runningSpan.EastEnd;
		}
		aheadSpan = ((index == -1) ? trackAllocation[trackAllocation.Count - 1] : ((index == 0) ? null : trackAllocation[index - 1]));
		if (aheadSpan == null)
		{
			return null;
		}
		runningSpan = trackAllocation[index];
		return runningSpan.WestEnd - aheadSpan.EastEnd;
	}

	public void StopAll()
	{
		foreach (Game.Train.Train train in Trains)
		{
			// Puts a shunting stop reason on every train currently on the track.
			train.StopReasons.Add(StopReason.Shunting);
		}
	}

	/// <summary>
	/// Space between the chosen track end and the nearest train, e.g. track 200 with the last
	/// EastEnd at 150 leaves 50 to the east. Needs at least one train, because First and Last throw
	/// on an empty list.
	/// </summary>
	public float FreeSpace(RailroadDirection end)
	{
		List<TrainSpan> spans = (from span in Trains.Select(train => new TrainSpan(this, train))
			orderby span.WestEnd
			select span).ToList();
		if (end == RailroadDirection.West)
		{
			return spans.First().WestEnd;
		}
		return Track.Length - spans.Last().EastEnd;
	}

	/// <summary>
	/// The first step uses GetNext(direction), and later steps use GetNextInPath(previous) to
	/// follow the route. Any semaphore facing the walk must be allocated, or the result is null.
	/// The walk also stops after passing two allocated signals or when no node is left, so the node
	/// after the second signal is never checked.
	/// </summary>
	public static Shunting ShuntingAhead(Node head, RailroadDirection direction)
	{
		Node previous = null;
		Node current = head;
		int allocatedSignals = 0;
		do
		{
			// The starting node is skipped even if it has shunting itself.
			if (current is Track track && track.Shunting != null && track != head)
			{
				return track.Shunting;
			}
			if (current is Semaphore semaphore && semaphore.IsActingFrom(previous))
			{
				if (semaphore.AllocationState != Node.State.Allocated)
				{
					return null;
				}
				allocatedSignals++;
			}
			Node next = ((previous == null) ? current.GetNext(direction) : current.GetNextInPath(previous));
			previous = current;
			current = next;
		}
		while (allocatedSignals < 2 && current != null);
		return null;
	}
}
