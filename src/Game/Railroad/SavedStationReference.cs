/*
 * Stores only a station's name and turns it back into a station through the station repository on
 * Load.
 */
using System;

namespace Game.Railroad;

[Serializable]
public class SavedStationReference
{
	private readonly string name;

	public SavedStationReference(Station station)
	{
		name = station.Name;
	}

	public Station Load()
	{
		return GameController.StationRepository.GetStationByName(name);
	}
}
