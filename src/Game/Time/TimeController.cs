/*
 * Advances the in-game clock each frame by real frame time times a speed factor and shows the
 * result through TimeInfo. The speed is 1, 5 or 25. StopTime and ResumeTime nest and park the
 * running speed in pausedMultiplier; while it is nonzero, the speed-change methods do nothing. The
 * multiplier is static, so GetTimeDelta gives the same scaled delta to every caller.
 * SavedTimeController saves only the clock.
 */
using System;
 using UnityEngine;
 using UnityEngine.Serialization;

 namespace Game.Time
 {
     public class TimeController : MonoBehaviour
     {
         [Serializable]
         public class SavedTimeController
         {
             private readonly TimeSpan currentTimeOfDay;

             public SavedTimeController(TimeController timeController)
             {
                 currentTimeOfDay = timeController.CurrentTime;
             }

             public void Load(TimeController timeController)
             {
                 timeController.CurrentTime = currentTimeOfDay;
             }
         }

         private const int TimeNormalMultiplier = 1;
         private const int TimeFastMultiplier = 5;
         private const int TimeFasterMultiplier = 25;
         /// <summary>
         /// Static, so all TimeController instances and GetTimeDelta callers share one speed.
         /// </summary>
         private static int timeMultiplier = TimeNormalMultiplier;
         public TimeInfo TimeInfo;

         private int pausedMultiplier = 0;
         private int stopCount;
         public TimeSpan CurrentTime { get; private set; }

         private void Update()
         {
             // The scaled delta is truncated to whole milliseconds. At 25x with a 0.0167 s frame
             // that is 0.4175 s, so 417 ms is added and the rest is lost that frame.
             CurrentTime = CurrentTime.Add(new TimeSpan(0, 0, 0, 0, (int)(GetTimeDelta() * 1000)));
             // Drops days and milliseconds, so the display wraps after 24 hours and shows whole
             // seconds.
             var time = new TimeSpan(CurrentTime.Hours, CurrentTime.Minutes, CurrentTime.Seconds);
             TimeInfo.SetTime(time);
         }

         public static float GetTimeDelta()
         {

             // Returns zero while time is stopped, since timeMultiplier is then 0.
             return timeMultiplier * UnityEngine.Time.deltaTime;
         }

         public void ResetTime()
         {
             // Starts one second before 08:00.
             CurrentTime = new TimeSpan(7, 59, 59);
         }

         public void TimeNormal()
         {
             // A nonzero pausedMultiplier means time is stopped; a speed change then would be
             // overwritten on resume, so it is ignored.
             if (pausedMultiplier > 0)
             {
                 return;
             }
             timeMultiplier = TimeNormalMultiplier;
             TimeInfo.TimeNormal();
         }

         public void TimeFast()
         {
             if (pausedMultiplier > 0)
             {
                 return;
             }
             timeMultiplier = TimeFastMultiplier;
             TimeInfo.TimeFast();
         }

         public void TimeFaster()
         {
             if (pausedMultiplier > 0)
             {
                 return;
             }
             timeMultiplier = TimeFasterMultiplier;
             TimeInfo.TimeFaster();
         }

         /// <summary>
         /// Stops nest: only the first saves the running speed, and time runs again once every
         /// StopTime has had its ResumeTime.
         /// </summary>
         public void StopTime()
         {
             // The post-increment lets only the first of nested calls, which sees 0, save the
             // speed.
             if (stopCount++ > 0)
             {
                 return;
             }
             pausedMultiplier = timeMultiplier;
             timeMultiplier = 0;
         }

         public void ResumeTime()
         {
             // A ResumeTime with no matching StopTime is ignored rather than letting stopCount go
             // negative.
             if (stopCount == 0 || --stopCount > 0)
             {
                 return;
             }
             timeMultiplier = pausedMultiplier;
             pausedMultiplier = 0;
         }

         /// <summary>
         /// Cycles normal to fast to faster and back to normal. Any other value also returns to
         /// normal.
         /// </summary>
         public void ChangeTimeMultiplier()
         {
             if (pausedMultiplier > 0)
             {
                 return;
             }
             if (timeMultiplier == TimeNormalMultiplier)
             {
                 TimeFast();
             }
             else if(timeMultiplier == TimeFastMultiplier)
             {
                 TimeFaster();
             }
             else
             {
                 TimeNormal();
             }
         }
     }
 }
