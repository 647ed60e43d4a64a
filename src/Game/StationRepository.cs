/*
 * Looks up stations by name in a dictionary that SetStations replaces with a copy of the caller's.
 */
#nullable enable

 using System.Collections.Generic;
 using System.Linq;
 using Game.Railroad;
 using Game.Train;
 using Debug = UnityEngine.Debug;

 namespace Game
 {
     public class StationRepository
     {
         private Dictionary<string, Station> stations = new Dictionary<string, Station>();

         public StationRepository()
         {
         }

         public void SetStations(Dictionary<string, Station> stations)
         {
             // Copying means later changes to the caller's dictionary don't affect lookups.
             this.stations = new Dictionary<string, Station>(stations);
         }

         public Station GetStationByName(string name)
         {
             // An unknown name throws KeyNotFoundException.
             return stations[name];
         }

         public void Clear()
         {
             stations.Clear();
         }

         /// <summary>
         /// Throws InvalidOperationException when empty; which station comes first is not defined
         /// by Dictionary.
         /// </summary>
         [DebugMethod]
         public Station GetFirst()
         {
             return stations.First().Value;
         }
     }
 }
