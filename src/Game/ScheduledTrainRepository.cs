/*
 * Keeps every scheduled train in a dictionary keyed by reporting number and saves or loads the
 * full train data. Saving turns each train into a SavedScheduledTrainFull. It stores visits,
 * vehicles and the contract in saved form, and the ConvertsTo and ConvertsFrom links only as
 * references. Loading clears the repository and rebuilds and registers every train. A second pass
 * then sets the conversion links, so each GetTrainByName lookup finds a train that is already
 * registered.
 */
#nullable enable

 using System;
 using System.Collections.Generic;
 using System.Linq;
 using Game.Contract;
 using Game.Schedule;
 using Game.Train;
 using UnityEngine;

 namespace Game
 {
     public class ScheduledTrainRepository
     {
         /// <summary>
         /// Holds a full copy of one train's data, the form in which trains are written to a save.
         /// </summary>
         [Serializable]
         private class SavedScheduledTrainFull
         {
             private readonly string reportingNumber;
             private readonly float maxSpeed;
             private readonly List<StationVisit.SavedStationVisit> visits;
             private readonly string? origin;
             private readonly string? destination;
             private readonly List<Vehicle.SavedVehicle> vehicles;
             /// <summary>
             /// Stays null when the train has no link in this direction; LoadConverts relies on
             /// that to skip the link.
             /// </summary>
             private readonly ScheduledTrain.SavedScheduledTrainReference? convertsTo;
             private readonly ScheduledTrain.SavedScheduledTrainReference? convertsFrom;
             private readonly bool prototype;
             private readonly Contract.Contract.SavedContractReference? contract;
             private readonly bool disposed;
             private readonly bool keepAtTerminus;

             public SavedScheduledTrainFull(ScheduledTrain scheduledTrain)
             {
                 reportingNumber = scheduledTrain.ReportingNumber;
                 maxSpeed = scheduledTrain.MaxSpeed;
                 visits = scheduledTrain.Visits.Select(visit => new StationVisit.SavedStationVisit(visit)).ToList();
                 origin = scheduledTrain.Origin;
                 destination = scheduledTrain.Destination;
                 vehicles = scheduledTrain.Vehicles.Select(vehicle => new Vehicle.SavedVehicle(vehicle)).ToList();
                 if (scheduledTrain.ConvertsTo != null)
                 {
                     convertsTo = new ScheduledTrain.SavedScheduledTrainReference(scheduledTrain.ConvertsTo);
                 }

                 if (scheduledTrain.ConvertsFrom != null)
                 {
                     convertsFrom = new ScheduledTrain.SavedScheduledTrainReference(scheduledTrain.ConvertsFrom);
                 }

                 prototype = scheduledTrain.IsPrototype;

                 if (scheduledTrain.Contract != null)
                 {
                     contract = new Contract.Contract.SavedContractReference(scheduledTrain.Contract);
                 }

                 disposed = scheduledTrain.Disposed;
                 keepAtTerminus = scheduledTrain.KeepAtTerminus;
             }

             /// <summary>
             /// Builds the train without conversion links; LoadConverts adds them once all trains
             /// are in the repository. The loaded contract goes to the constructor and is set again
             /// in the initializer.
             /// </summary>
             public ScheduledTrain Load(ContractController contractController)
             {
                 var loadedVisits = visits.Select(savedVisit => savedVisit.Load()).ToList();
                 var loadedVehicles = vehicles.Select(savedVehicle => savedVehicle.Load()).ToList();
                 var loadedContract = contract == null ? null : contract.Load(contractController);
                 return new ScheduledTrain(reportingNumber, maxSpeed, loadedVisits,
                     loadedVehicles, prototype, loadedContract)
                 {
                     Origin = origin,
                     Destination = destination,
                     Contract = loadedContract,
                     Disposed = disposed,
                     KeepAtTerminus = keepAtTerminus
                 };
             }

             /// <summary>
             /// Trains with no links return at once without a lookup. Otherwise the train is found
             /// by reporting number, and GetTrainByName throws ArgumentException if it was never
             /// registered.
             /// </summary>
             public void LoadConverts(ScheduledTrainRepository scheduledTrainRepository)
             {
                 if (convertsFrom == null && convertsTo == null)
                 {
                     return;
                 }

                 var current = scheduledTrainRepository.GetTrainByName(reportingNumber);
                 if (convertsFrom != null)
                 {
                     current.ConvertsFrom = convertsFrom.Load();
                 }

                 if (convertsTo != null)
                 {
                     current.ConvertsTo = convertsTo.Load();
                 }
             }
         }

         [Serializable]
         public class SavedScheduledTrainRepository
         {
             private readonly List<SavedScheduledTrainFull> savedTrains;

             public SavedScheduledTrainRepository(ScheduledTrainRepository scheduledTrainRepository)
             {
                 // Saves trains in the dictionary's enumeration order and logs each reporting
                 // number.
                 savedTrains = scheduledTrainRepository.trains.Values.Select((train) =>
                 {
                     Debug.Log("Saving train: " + train.ReportingNumber);
                     return new SavedScheduledTrainFull(train);
                 }).ToList();
             }

             public void Load(ScheduledTrainRepository scheduledTrainRepository,
                 ContractController contractController)
             {
                 // Clearing first matters because SetTrains uses Dictionary.Add, which would throw
                 // on any reporting number still held.
                 scheduledTrainRepository.Clear();
                 scheduledTrainRepository.SetTrains(savedTrains
                     .Select(train => train.Load(contractController)).ToList());
                 savedTrains.ForEach(train => train.LoadConverts(scheduledTrainRepository));
             }
         }

         /// <summary>
         /// Reporting numbers are unique keys here; a second train with the same number can never
         /// be stored.
         /// </summary>
         private readonly Dictionary<string, ScheduledTrain> trains = new Dictionary<string, ScheduledTrain>();
         public ScheduledTrainRepository()
         {
         }

         /// <summary>
         /// Adds to the current contents without clearing. A duplicate reporting number throws
         /// ArgumentException from Dictionary.Add, whereas AddTrain only logs a warning.
         /// </summary>
         public void SetTrains(IEnumerable<ScheduledTrain> scheduledTrains)
         {
             foreach (var scheduledTrain in scheduledTrains)
             {
                 Debug.Log("Adding train: "+scheduledTrain.ReportingNumber);
                 trains.Add(scheduledTrain.ReportingNumber, scheduledTrain);
             }
         }

         /// <summary>
         /// Throws ArgumentException with the train name instead of KeyNotFoundException for an
         /// unknown name.
         /// </summary>
         public ScheduledTrain GetTrainByName(string trainName)
         {
             if (!trains.ContainsKey(trainName))
             {
                 throw new ArgumentException("Train: " + trainName + " not found in ScheduledTrainRepository.");
             }

             return trains[trainName];
         }

         /// <summary>
         /// On a duplicate reporting number the first train stays and the new one is dropped with a
         /// warning.
         /// </summary>
         public void AddTrain(ScheduledTrain scheduledTrain)
         {
             if (trains.ContainsKey(scheduledTrain.ReportingNumber))
             {
                 Debug.LogWarning("Train "+scheduledTrain.ReportingNumber+ " arelady in the repository.");
                 return;
             }
             trains.Add(scheduledTrain.ReportingNumber, scheduledTrain);
         }

         public void Clear()
         {
             trains.Clear();
         }
     }
 }
