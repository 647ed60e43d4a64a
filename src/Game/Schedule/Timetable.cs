/*
 * Hands out scheduled trains in order of prepare time as the game clock reaches each one. An index
 * marks how far dispatching has gone. AddTrain and SetTrains also register trains with the shared
 * GameController repository and mark the list unsorted. NextToPrepare sorts the undispatched part
 * only when it needs to, then returns the next due train and moves the index past it.
 * SavedTimetable saves and restores the index, the sorted flag and the train references.
 */
#nullable enable

 using System;
 using System.Collections.Generic;
 using System.Linq;
 using Game.Contract;
 using UnityEngine;

 namespace Game.Schedule
 {
     public class Timetable : MonoBehaviour
     {
         /// <summary>
         /// Comparer for the lazy sort; it puts earlier prepare times first.
         /// </summary>
         private static int ByPrepareTime(ScheduledTrain t1, ScheduledTrain t2)
         {
             return t1.PrepareTime.CompareTo(t2.PrepareTime);
         }

         private List<ScheduledTrain> scheduledTrains = new List<ScheduledTrain>();
         /// <summary>
         /// Trains at index 0 through dispatchedIdx have been handed out; a later sort leaves them
         /// in place.
         /// </summary>
         private int dispatchedIdx = -1; // always includes the last dispatched time or -1 is nothing was dispatched
         private bool sorted = false;
         public Timetable()
         {
         }

         /// <summary>
         /// Null until NextToPrepare has returned a train, and again after Clear or SetTrains.
         /// </summary>
         public ScheduledTrain? LastDispatched =>
             dispatchedIdx < 0 ? null : scheduledTrains[dispatchedIdx];

         /// <summary>
         /// The repository skips a train whose reporting number it already holds, but this list
         /// still appends it.
         /// </summary>
         public void AddTrain(ScheduledTrain scheduledTrain)
         {
             scheduledTrains.Add(scheduledTrain);
             GameController.ScheduledTrainRepository.AddTrain(scheduledTrain);
             sorted = false;
         }

         /// <summary>
         /// Each call that returns a train marks one more as dispatched, so the loop skips every
         /// train due by timeOfDay. Trains at 08:00, 08:10 and 09:00 rewound to 08:30 leave
         /// dispatchedIdx at 1.
         /// </summary>
         public void RewindToTime(TimeSpan timeOfDay)
         {
             while (NextToPrepare(timeOfDay) != null)
             {
             }
         }

         public ScheduledTrain? NextToPrepare(TimeSpan timeOfDay)
         {
             if (!scheduledTrains.Any())
             {
                 return null;
             }

             // Sorting is deferred to here, and only the trains after dispatchedIdx are sorted, so
             // trains added after some were dispatched stay behind the handed-out ones.
             if (!sorted)
             {
                 scheduledTrains.Sort(dispatchedIdx + 1, scheduledTrains.Count - dispatchedIdx - 1, Comparer<ScheduledTrain>.Create(ByPrepareTime));
                 sorted = true;
             }

             // Every train has been handed out.
             if (dispatchedIdx == scheduledTrains.Count - 1)
             {
                 return null;
             }

             var scheduledTrain = scheduledTrains[dispatchedIdx + 1];

             // A train due later than timeOfDay is held back. One due exactly at timeOfDay is
             // returned.
             if (scheduledTrain.PrepareTime.CompareTo(timeOfDay) > 0)
             {
                 return null;
             }

             dispatchedIdx++;
             return scheduledTrain;
         }

         /// <summary>
         /// Searches the whole list, including trains already dispatched, and returns a new list in
         /// the current order.
         /// </summary>
         public List<ScheduledTrain> ByContract(Contract.Contract contract)
         {
             return scheduledTrains.Where(scheduledTrain => scheduledTrain.Contract == contract).ToList();
         }

         /// <summary>
         /// Only this timetable is reset; trains stay registered in
         /// GameController.ScheduledTrainRepository.
         /// </summary>
         public void Clear()
         {
             scheduledTrains.Clear();
             dispatchedIdx = -1;
             sorted = false;
         }

         public void SetTrains(IEnumerable<ScheduledTrain> levelScheduledTrains)
         {
             // Reuses the argument if it is already an array, so the sequence is enumerated once
             // for both the list and the repository.
             var array = levelScheduledTrains as ScheduledTrain[] ?? levelScheduledTrains.ToArray();
             scheduledTrains = new List<ScheduledTrain>(array);
             GameController.ScheduledTrainRepository.SetTrains(array);
             sorted = false;
             dispatchedIdx = -1;
         }

         [Serializable]
         public class SavedTimetable
         {
             private readonly int dispatchedIdx;
             private readonly List<ScheduledTrain.SavedScheduledTrainReference> scheduledTrains;
             private readonly bool sorted;
             /// <summary>
             /// Trains are stored as references, not full copies.
             /// </summary>
             public SavedTimetable(Timetable timetable)
             {
                 dispatchedIdx = timetable.dispatchedIdx;
                 sorted = timetable.sorted;
                 scheduledTrains = timetable.scheduledTrains
                     .Select(train => new ScheduledTrain.SavedScheduledTrainReference(train)).ToList();
             }

             /// <summary>
             /// Restores the saved index and flag directly, so the already-dispatched prefix stays
             /// in its saved order.
             /// </summary>
             public void Load(Timetable timetable)
             {
                 timetable.dispatchedIdx = dispatchedIdx;
                 timetable.sorted = sorted;
                 timetable.scheduledTrains = scheduledTrains.Select(
                     reference =>
                         reference.Load()).ToList();
             }
         }
     }
 }
