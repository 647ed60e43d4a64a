/*
 * Shows the game clock as text and highlights whichever of three speed buttons is active by
 * swapping between two sprites loaded from Resources.
 */
using System;
 using Game.Board;
 using UnityEngine;
 using UnityEngine.UI;
 using TMPro;

 namespace Game
 {
     public class TimeInfo : MonoBehaviour
     {
         public Colors Colors;
         public Image timeNormal;
         public Image timeFast;
         public Image timeFaster;
         public TextMeshProUGUI timeText;
         private TimeSpan startOfTime;
         private TimeSpan currentTime;
         private Sprite activeSprite;
         private Sprite buttonSprite;
         private void Awake()
         {
             // Sprites load before TimeNormal runs so that normal speed shows highlighted at
             // start; this is skipped when timeNormal is not assigned.
             activeSprite = Resources.Load<Sprite>("Sprites/button-active");
             buttonSprite = Resources.Load<Sprite>("Sprites/button");
             if(timeNormal != null)
             {
                 TimeNormal();
             }
         }

         public void SetTime(TimeSpan currentTimeOfDay)
         {
             currentTime = currentTimeOfDay;

             // The first nonzero time becomes startOfTime; a time of exactly 00:00:00 leaves it
             // unset.
             if (startOfTime.CompareTo(TimeSpan.Zero) == 0)
             {
                 startOfTime = currentTimeOfDay;
             }

             // Converted to DateTime only for formatting; the escaped dot is literal, so 8:05:09
             // shows as "08.05:09".
             timeText.text = $"{new DateTime(currentTimeOfDay.Ticks):HH\\.mm:ss}";
         }

         /// <summary>
         /// Each of these three methods marks one button active and resets the other two to the
         /// plain sprite.
         /// </summary>
         public void TimeNormal()
         {
             timeNormal.sprite = activeSprite;
             timeFast.sprite = buttonSprite;
             timeFaster.sprite = buttonSprite;
         }

         public void TimeFast()
         {
             timeNormal.sprite = buttonSprite;
             timeFast.sprite = activeSprite;
             timeFaster.sprite = buttonSprite;
         }

         public void TimeFaster()
         {
             timeNormal.sprite = buttonSprite;
             timeFast.sprite = buttonSprite;
             timeFaster.sprite = activeSprite;
         }
     }
 }
