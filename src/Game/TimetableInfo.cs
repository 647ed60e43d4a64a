/*
 * Shows how many trains are still to be dispatched.
 */
using UnityEngine;
 using TMPro;

 namespace Game
 {
     public class TimetableInfo : MonoBehaviour
     {
         public TextMeshProUGUI Text;
         public void SetRemainingTrains(int count)
         {
             // SetText fills the {0} placeholder with count.
             Text.SetText("Trains to dispatch: {0}", count);
         }
     }
 }
