/*
 * Station asset that owns its numbered tracks and per-train-type weights, and compares stations by
 * name alone. InitStation may run only while Name is null or empty, and it tells each track its
 * station and number. FreeTrains finds contract trains of a given type that are waiting for reuse
 * and maps each one to its track number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Train;
using UnityEngine;

namespace Game.Railroad;

[Serializable]
public class Station : ScriptableObject
{
	public StationSign StationSign;

	public string Name;

	public char LevelChar;

	public bool BorderStation;

	public char ClosestCoachYardRef;

	public Dictionary<int, Track> Tracks;

	public Dictionary<TrainType, double> Weights;

	/// <summary>
	/// True when any track is active; false when there are no tracks.
	/// </summary>
	public bool Active => Tracks.Values.Any((Track track) => track.Active);

	public void InitStation(string stationName, StationSign stationSign, char levelChar, bool isBorder, char closestCoachYardRef, Dictionary<int, Track> tracks, Dictionary<TrainType, double> weights)
	{
		if (!string.IsNullOrEmpty(Name))
		{
			throw new Exception("Station already intialized");
		}
		Name = stationName;
		StationSign = stationSign;
		LevelChar = levelChar;
		BorderStation = isBorder;
		ClosestCoachYardRef = closestCoachYardRef;
		Tracks = tracks;
		Weights = weights;
		foreach (KeyValuePair<int, Track> track in tracks)
		{
			track.Value.SetStation(this, track.Key);
		}
	}

	protected bool Equals(Station other)
	{
		return string.Equals(Name, other.Name);
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
		{
			return false;
		}
		if (object.ReferenceEquals(this, obj))
		{
			return true;
		}
		if (obj.GetType() != GetType())
		{
			return false;
		}
		return Equals((Station)obj);
	}

	public override int GetHashCode()
	{
		// Matches Equals, so equal names give equal hashes; a null name hashes to 0.
		return (Name != null) ? Name.GetHashCode() : 0;
	}

	public override string ToString()
	{
		return "Station " + LevelChar + " " + Name;
	}

	public Dictionary<Game.Train.Train, int> FreeTrains(TrainType trainType)
	{
		Dictionary<Game.Train.Train, int> result = new Dictionary<Game.Train.Train, int>();
		foreach (KeyValuePair<int, Track> trackOccupation in Tracks)
		{
			// Ad hoc trains and trains without a contract are skipped. A train listed on several
			// tracks maps to the last one visited.
			trackOccupation.Value.Trains.Where((Game.Train.Train train) => !train.AdHoc && train.Schedule.Contract != null && train.Schedule.Contract.TrainType == trainType).Where((Game.Train.Train train) => train.WaitingForReuse).ForEach(delegate(Game.Train.Train train)
			{
				result[train] = trackOccupation.Key;
			});
		}
		return result;
	}
}
