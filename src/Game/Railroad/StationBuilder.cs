/*
 * Fluent builder that collects a station's name, level character, sign, border flag, weights and
 * numbered tracks. Build creates a Station asset with ScriptableObject.CreateInstance and
 * initializes it from these values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Game.Board;
using Game.Contract;
using UnityEngine;

namespace Game.Railroad;

public class StationBuilder
{
	private Dictionary<int, Track> stationTracks = new Dictionary<int, Track>();

	public char LevelChar { get; private set; }

	public string Name { get; private set; }

	public StationSign StationSign { get; private set; }

	public bool IsBorder { get; private set; }

	public Dictionary<TrainType, double> Weights { get; private set; }

	/// <summary>
	/// Has a plain setter instead of a fluent method; if it is never set, it stays the default
	/// char.
	/// </summary>
	public char ClosestCoachYardRef { get; set; }

	/// <summary>
	/// Create is the only entry point; weights start empty.
	/// </summary>
	private StationBuilder(string name, char levelChar)
	{
		LevelChar = levelChar;
		Name = name;
		Weights = new Dictionary<TrainType, double>();
	}

	public static StationBuilder Create(string name, char levelChar)
	{
		return new StationBuilder(name, levelChar);
	}

	public StationBuilder WithStationSign(StationSign stationSign)
	{
		StationSign = stationSign;
		return this;
	}

	public StationBuilder AddTrack(int number, Track track)
	{
		// Dictionary.Add throws on a duplicate track number.
		stationTracks.Add(number, track);
		return this;
	}

	public void ClearTracks()
	{
		stationTracks.Clear();
	}

	public StationBuilder AddWeight(TrainType trainType, string weight)
	{
		// Parsed with the invariant culture, so a decimal point reads the same on every machine; a
		// malformed value throws FormatException.
		Weights[trainType] = double.Parse(weight, CultureInfo.InvariantCulture);
		return this;
	}

	public StationBuilder BeingBorder(string borderFlag)
	{
		// After TrimFull, accepts only "B" (border) or "I" (not border).
		borderFlag = StringUtils.TrimFull(borderFlag);
		switch (borderFlag)
		{
		case "B":
			IsBorder = true;
			break;
		case "I":
			IsBorder = false;
			break;
		default:
			throw new ArgumentException("borderFlag shall be 'B' or 'I', is " + borderFlag);
		}
		return this;
	}

	/// <summary>
	/// Tracks are copied, so later AddTrack or ClearTracks calls leave built stations unchanged.
	/// Weights is passed as the same dictionary, so later AddWeight calls reach stations that are
	/// already built.
	/// </summary>
	public Station Build()
	{
		Station station = ScriptableObject.CreateInstance<Station>();
		station.InitStation(Name, StationSign, LevelChar, IsBorder, ClosestCoachYardRef, new Dictionary<int, Track>(stationTracks), Weights);
		return station;
	}
}
