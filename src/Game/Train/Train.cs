/*
 * Models one train on the board: a ScriptableObject holding its schedule, vehicles, occupied
 * nodes, head offset, direction and speed, and deciding each tick how fast to go. InitTrain must
 * run once before anything else; it places the train on a single track, copies the scheduled
 * vehicles and sets either a starting position or an arrival speed. Move is the per-tick step: it
 * looks ahead one braking distance plus the safety margin, rebuilds StopReasons from semaphores,
 * auto-blocks, stations, shunting and nearby trains, then ramps CurrentVelocity toward a target.
 * Stops records the visits made so far and is compared with Schedule.Visits to find which stations
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;

namespace Game.Train {

	public class Train : ScriptableObject, ISerializationCallbackReceiver {

		/// <summary>
		/// Set only by InitTrain; a non-null value marks the train as initialized, so a second
		/// InitTrain call throws.
		/// </summary>
		public ScheduledTrain Schedule = null;
		public float HeadPosition = 0;

		public List<Vehicle> Vehicles = null;

		/// <summary>
		/// Unity does not serialize a HashSet, so OnBeforeSerialize and OnAfterDeserialize mirror
		/// it through StopReasonsSerialized.
		/// </summary>
		[NonSerialized]
		public HashSet<StopReason> StopReasons;
		public List<StopReason> StopReasonsSerialized;

		public RailroadDirection Direction;

		public float CurrentVelocity;

		/// <summary>
		/// Used both for the speed ramp in Move and for NecessaryLookahead; the square root in
		/// InitTrain relies on this value being 1.
		/// </summary>
		private const float MaxAcceleration = 1f;

		public float MaxSpeed => Schedule.MaxSpeed;

		/// <summary>
		/// Each vehicle counts as one PieceLength, so 4 vehicles give a length of 4 * PieceLength.
		/// </summary>
		public float Length => Vehicles.Count * TrainMetrics.PieceLength;

		public BoardTrain BoardTrain;

		public float TargetVelocity { get; set; }

		public bool AdHoc;
		public bool Disposed = false;

		/// <summary>
		/// Ordered from Head at index 0 to Tail at the end; ChangeDirectionInternal reverses it in
		/// place.
		/// </summary>
		public List<Node> occupiedNodes = new List<Node>();
		public List<Node> OccupiedNodes {
			get => occupiedNodes;
			// Diffs the old and new lists: newly entered nodes get ReceiveTrain, nodes left behind
			// get ReleaseTrain, and nodes in both get neither call. Assigning the same list
			// instance therefore triggers no calls.
			set {
				foreach (Node node in value.Where(node => !occupiedNodes.Contains(node)))
					node.ReceiveTrain(this);
				foreach (Node node in occupiedNodes.Where(node => !value.Contains(node)))
					node.ReleaseTrain(this);
				occupiedNodes = value;
			}
		}

		/// <summary>
		/// Null only when the list is null; an empty list makes both Head and Tail throw.
		/// </summary>
		public Node Head => occupiedNodes == null ? null : occupiedNodes[0];

		public Node Tail => occupiedNodes == null ? null : occupiedNodes[occupiedNodes.Count - 1];

		/// <summary>
		/// Puts the head at the far end of the head node when the train spans several nodes or is
		/// longer than the node. Otherwise it centres the train: a node of 100 and a train of 40
		/// give 70, leaving 30 free on each side.
		/// </summary>
		public float CenteredStopHeadPosition {
			get {
				if (Head != Tail)
					return Head.Length;
				if (Length > Head.Length)
					return Head.Length;
				return (Head.Length + Length) / 2;
			}
		}

		/// <summary>
		/// OccupiedNodes is assigned, calling ReceiveTrain, before the first visit's Direction is
		/// checked. Stops starts empty, and CurrentStopIndex is left as it is.
		/// </summary>
		public void InitTrain(ScheduledTrain schedule, Track track, BoardTrain boardTrain) {
			if (Schedule != null) {
				throw new Exception("Train already initialized.");
			}
			OccupiedNodes = new List<Node> { track };
			Schedule = schedule;
			StopReasons = new HashSet<StopReason>();
			if (!Schedule.Visits[0].Direction.HasValue)
				throw new Exception("Invalid configuration - first stop does not contain Direction");
			Direction = Schedule.Visits[0].Direction.Value;
			Stops = new List<StationVisit>();
			this.BoardTrain = boardTrain;
			boardTrain.Train = this;
			// The train gets its own vehicle objects rather than sharing the schedule's list.
			Vehicles = Vehicle.DeepCopy(schedule.Vehicles);

			// On a sink track HeadPosition stays 0 and the train enters with a speed that brings
			// it to rest one safety margin short of the centred position. On other tracks it is
			// placed at that position at once, and the board view is refreshed.
			if (track.IsSinkTrack) {
				var stopHeadPosition = CenteredStopHeadPosition;
				// Because MaxAcceleration is 1, v = sqrt(2d) gives a braking distance of d.
				// Example: stopHeadPosition 70 and margin 20 give a speed of 10.
				CurrentVelocity = (float)Math.Sqrt(2 * (stopHeadPosition - TrainMetrics.SafetyMargin));
			} else {
				HeadPosition = CenteredStopHeadPosition;
				BoardTrain.Refresh();
			}

			// The first train created for a contract becomes its prototype; later trains leave the
			// prototype unchanged.
			if (schedule.Contract != null && schedule.Contract.Prototype == null) {
				schedule.Contract.Prototype = this;
			}
		}

		/// <summary>
		/// Finds the next scheduled visit at this track's station by comparing how often the
		/// station appears in Visits with how often it appears in Stops. Example: a station listed
		/// twice and visited once returns its second listing. Returns null for non-station nodes,
		/// when every listing is used up, or while the latest recorded stop is this same station.
		/// </summary>
		private StationVisit ScheduledUnvisited(Node node) {
			if (!(node is Track)) return null;
			Track track = (Track)node;

			if (track.Station == null) return null;

			var station = track.Station;

			int count = Schedule.Visits.Count(stop => stop.Station == station);
			int countVisited = Stops.Count(stop => stop.Station == station);

			if (countVisited >= count)
				return null;
			if (Stops.Any() && Stops.Last().Station == station) {
				return null;
			}
			return Schedule.Visits.Where(stop => Equals(stop.Station, station)).Skip(countVisited).FirstOrDefault();
		}

		/// <summary>
		/// True only for a contract's prototype schedule that stops at every station, and only on a
		/// station track whose station is absent from both Visits and Stops.
		/// </summary>
		public bool ImplicitUnvisited(Node node) {
			if (Schedule?.Contract == null)
				return false;
			if (!Schedule.IsPrototype)
				return false;
			if (!Schedule.Contract.StopsAtEveryStation)
				return false;
			if (!(node is Track))
				return false;
			Track track = (Track)node;
			if (track.Station == null)
				return false;
			var station = track.Station;
			return Schedule.Visits.All(visit => visit.Station != station) && Stops.All(visit => visit.Station != station);
		}

		/// <summary>
		/// Differs from StationTrackToVisit only in that NonStop visits count as visits but not as
		/// stops.
		/// </summary>
		private bool StationTrackToStopAt(Node node) {
			if (ImplicitUnvisited(node))
				return true;
			var departure = ScheduledUnvisited(node);
			if (departure == null)
				return false;
			return !departure.NonStop;
		}

		public bool StationTrackToVisit(Node node) {
			if (ImplicitUnvisited(node))
				return true;
			var departure = ScheduledUnvisited(node);
			return departure != null;
		}

		/// <summary>
		/// Braking distance v²/(2a): a speed of 10 needs 50.
		/// </summary>
		public float NecessaryLookahead => CurrentVelocity * CurrentVelocity / MaxAcceleration / 2;

		public StationVisit LastStation => Stops.Count == 0 ? null : Stops[Stops.Count - 1];

		public bool WaitingForReuse => !AdHoc && Schedule.KeepAtTerminus && Stops.Any() && Stops.Last().Terminus && Stops.Last().Departed;

		/// <summary>
		/// Works on a copy of the schedule and removes, for each recorded stop, the first scheduled
		/// visit at the same station; the first visit left over is next. With schedule A, B, A and
		/// stops A, the result is B.
		/// </summary>
		public StationVisit NextStation() {
			if (Schedule == null) return null;
			var scheduledStops = new List<StationVisit>(Schedule.Visits);
			foreach (var doneVisit in Stops) {
				var scheduledVisit = scheduledStops.FirstOrDefault(visit => visit.Station == doneVisit.Station);
				scheduledStops.Remove(scheduledVisit);
			}
			return scheduledStops.FirstOrDefault();
		}

		/// <summary>
		/// Maps the latest stop to its matching occurrence in the schedule: the nth visit to a
		/// station pairs with the nth listing. With stops A, B, A, this gives the second A. It
		/// returns null when there are no stops or when the station has been visited more often
		/// than it is listed.
		/// </summary>
		public StationVisit LastStationBySchedule() {
			if (!Stops.Any())
				return null;

			var currentVisit = Stops.Last();
			int count = Stops.Count(visit => visit.Station.Equals(currentVisit.Station));
			return Schedule.Visits.Where(visit => visit.Station.Equals(currentVisit.Station)).Skip(count - 1).FirstOrDefault();
		}

		[SerializeField] public int CurrentStopIndex;

		public List<StationVisit> Stops;

		/// <summary>
		/// Keeps CurrentStopIndex in step with Stops; no other method shown increments it.
		/// </summary>
		public void AddVisit(StationVisit stationVisit) {
			Stops.Add(stationVisit);
			CurrentStopIndex++;
		}

		public void Move() {
			var nodesAhead = Head.NodesAhead(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction);
			// Only semaphores facing the travel direction and not in the Allocated state cause a
			// stop.
			bool semaphoreStop = nodesAhead.OfType<Semaphore>().Any(semaphore => semaphore.Direction == Direction && semaphore.AllocationState != Node.State.Allocated);
			if (semaphoreStop && !StopReasons.Contains(StopReason.Semaphore))
				StopReasons.Add(StopReason.Semaphore);
			if (!semaphoreStop && StopReasons.Contains(StopReason.Semaphore))
				StopReasons.Remove(StopReason.Semaphore);

			AutoBlock autoBlock = Head as AutoBlock;
			if (autoBlock != null) {
				bool autoBlockStop = autoBlock.ShallStop(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction);
				if (autoBlockStop && !StopReasons.Contains(StopReason.AutoBlock))
					StopReasons.Add(StopReason.AutoBlock);
				if (!autoBlockStop && StopReasons.Contains(StopReason.AutoBlock))
					StopReasons.Remove(StopReason.AutoBlock);
			}

			// The Station reason is added as soon as a stop lies ahead. It is removed only once
			// the head is on a track without a station, so it persists while the train stands at
			// the platform.
			bool stationStop = ShallStopInStation();
			if (stationStop) {
				if (!StopReasons.Contains(StopReason.Station)) {
					StopReasons.Add(StopReason.Station);
				}
			} else if (StopReasons.Contains(StopReason.Station) && Head is Track && ((Track)Head).Station == null) {
				StopReasons.Remove(StopReason.Station);
			}
			bool shortShuntingStop = ShortShuntingAhead();
			if (shortShuntingStop) {
				// HashSet.Add returns true only when the reason is new, so the shortShunting event
				// fires once each time the train enters this state.
				if (StopReasons.Add(StopReason.ShortShunting))
					EventManager.TriggerEvent("shortShunting", new object[] { this });
			}
			else {
				StopReasons.Remove(StopReason.ShortShunting);
			}
			
			// BRAKING only adds a reason, leaving deceleration to the speed ramp below; COLISION
			// also zeroes the velocity immediately.
			switch (ShallStopBesideTrain()) {
			case Shunting.StopMode.NONE:
				StopReasons.Remove(StopReason.Train);
				break;
			case Shunting.StopMode.BRAKING:
				StopReasons.Add(StopReason.Train);
				break;
			case Shunting.StopMode.COLISION:
				StopReasons.Add(StopReason.Train);
				CurrentVelocity = 0;
				break;
			}

			// The leading vehicle depends on the travel direction: going East it is the last vehicle
			// in the list.
			Vehicle leadingVehicle = Direction == RailroadDirection.East ? Vehicles.Last() : Vehicles.First();
			// The first matching rule wins: no locomotive or any stop reason gives 0; a leading
			// vehicle without a control post gives a fixed 8.33; a shunting track ahead gives
			// Shunting.MaxSpeed; otherwise the head node's limit applies. The result is then
			// capped by the schedule's MaxSpeed.
			if (!Vehicles.OfType<Locomotive>().Any()) {
				TargetVelocity = 0;
			}
			else if (StopReasons.Any()) {
				TargetVelocity = 0;
			}
			else if (!leadingVehicle.HasControlPost) {
				TargetVelocity = 8.33f;
			}
			else if (nodesAhead.OfType<Track>().Any(track => track.AllocationState == Node.State.Shunting)) {
				TargetVelocity = Shunting.MaxSpeed;
			}
			else {
				TargetVelocity = Head.MaxSpeed;
			}
			TargetVelocity = Math.Min(TargetVelocity, MaxSpeed);

			// Speed changes by at most the time delta times MaxAcceleration and never overshoots
			// the target: 5 heading toward 0 with a delta of 0.5 becomes 4.5.
			var prevSpeed = CurrentVelocity;
			if (CurrentVelocity < TargetVelocity) {
				CurrentVelocity = Math.Min(CurrentVelocity + Time.TimeController.GetTimeDelta() * MaxAcceleration, TargetVelocity);
			}
			if (CurrentVelocity > TargetVelocity) {
				CurrentVelocity = Math.Max(CurrentVelocity - Time.TimeController.GetTimeDelta() * MaxAcceleration, TargetVelocity);
			}
			// Fires on the tick the speed drops below 0.01 from a positive value while a semaphore
			// reason is held.
			if (Math.Abs(CurrentVelocity) < 0.01 && prevSpeed > 0 && StopReasons.Contains(StopReason.Semaphore)) {
				EventManager.TriggerEvent("trainStoppedAtSemaphore", new object[] { this });
			}
		}

		public void OnBeforeSerialize() {
			StopReasonsSerialized = StopReasons.ToList();
		}

		public void OnAfterDeserialize() {
			StopReasons = new HashSet<StopReason>(StopReasonsSerialized);
		}

		/// <summary>
		/// Defers to the track's Shunting only when the head is a Track in the Shunting state with
		/// a Shunting object.
		/// </summary>
		private Shunting.StopMode ShallStopBesideTrain() {
			if (!(Head is Track))
				return Shunting.StopMode.NONE;
			if (Head.AllocationState != Node.State.Shunting)
				return Shunting.StopMode.NONE;
			if ((Head as Track).Shunting == null)
				return Shunting.StopMode.NONE;
			return (Head as Track).Shunting.ShallStopBesideTrain(this);
		}

		/// <summary>
		/// Each station track ahead gets a stop point at the centred position, capped at the track
		/// length minus the safety margin: a track of 100, a train of 40 and a margin of 10 give
		/// min(90, 70) = 70. On the head track, the train stops once HeadPosition plus the
		/// lookahead reaches that point. For tracks further ahead, it checks whether the track
		/// still lies within the lookahead shortened by the stop point.
		/// </summary>
		private bool ShallStopInStation() {
			return Head.NodesAhead(HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, Direction)
				.OfType<Track>()
				.Any(track => {
					if (track == null || !StationTrackToStopAt(track))
						return false;
					var trackLength = track.BoardTrack.Length;
					var latestStop = trackLength - TrainMetrics.SafetyMargin;
					var stopPosition = Math.Min(latestStop, (trackLength + Length) / 2);
					if (Head == track) {
						return HeadPosition + NecessaryLookahead >= stopPosition;
					} else {
						return Head.NodesAhead(HeadPosition, NecessaryLookahead - stopPosition, Direction).Contains(track);
					}
				});
		}

		private bool ShortShuntingAhead() {
			Shunting ahead = Shunting.ShuntingAhead(Head, Direction);
			// The train must stop when the shunting area ahead has less free space, measured from
			// the opposite direction, than the train's length.
			return ahead != null && ahead.FreeSpace(Direction.Opposite()) < Length;
		}

		/// <summary>
		/// Does nothing unless CanChangeDirection allows it.
		/// </summary>
		public void ChangeDirection() {
			if (!CanChangeDirection()) {
				return;
			}
			ChangeDirectionInternal();
		}

		/// <summary>
		/// Re-measures the head offset from the new front. On one node, node 100, train 40 and head
		/// 70 give 40 + 100 - 70 = 70. Across two nodes, a train of 40 with 10 in the front node
		/// gives 30 in the old tail.
		/// </summary>
		private void ChangeDirectionInternal() {
			if (OccupiedNodes.Count == 1) {
				HeadPosition = Length + Head.Length - HeadPosition;
			} else {
				var middleNodeLengthsSum = OccupiedNodes.Where((node, i) => i != 0 && i != OccupiedNodes.Count - 1).Sum(track => track.Length);
				HeadPosition = Length - middleNodeLengthsSum - HeadPosition;
			}
			Direction = Direction.Opposite();
			occupiedNodes.Reverse();
			BoardTrain.Refresh();
		}

		[DebugMethod]
		public void ChangeDirectionDebug() {
			// hack pro debugovani invariantu autobloku
			ChangeDirectionInternal();
		}

		/// <summary>
		/// Refuses while the head's auto-block holds more than one train; otherwise the train must
		/// be stopped (speed below 0.01).
		/// </summary>
		public bool CanChangeDirection() {
			AutoBlock autoBlock = Head as AutoBlock;
			if (autoBlock != null && autoBlock.Trains.Count > 1) {
				return false;
			}

			return Math.Abs(CurrentVelocity) < 0.01;
		}

		/// <summary>
		/// Requires a stopped train of at least two vehicles with no Shunting reason, lying within
		/// one node that is not an auto-block, with a locomotive at either end.
		/// </summary>
		public bool CanDetachLocomotive() {
			if (CurrentVelocity > 0)
				return false;
			if (Vehicles.Count < 2)
				return false;
			if (StopReasons.Contains(StopReason.Shunting))
				return false;
			if (Head != Tail)
				return false;
			if ((Head is AutoBlock))
				return false;
			if (Vehicles[0] is Locomotive)
				return true;
			if (Vehicles[Vehicles.Count - 1] is Locomotive)
				return true;
			return false;
		}

		public override string ToString() {
			return "Train#" + Schedule.ReportingNumber;
		}

		/// <summary>
		/// Stores only the reporting number; Load looks the train up in the TrainController and
		/// logs a warning, returning null, when it is not found.
		/// </summary>
		[Serializable]
		public class SavedTrainReference {
			private readonly string reportingNumber;

			public SavedTrainReference(Train train) {
				reportingNumber = train.Schedule.ReportingNumber;
			}

			public Train Load(TrainController trainController) {
				var found = trainController.GetTrainByReportingNumber(reportingNumber);
				if (found == null) {
					Debug.LogWarning($"Train {reportingNumber} not found in train controller.");
				}

				return found;
			}
		}
	}
}
