using Game.Level;
using UnityEngine;

namespace Game.Train
{
    /// Reason why a train was/will be stopped.
    public enum StopReason
    {
        /// <summary>
        /// The integer values follow declaration order. Append new reasons at the end if these
        /// values are saved anywhere.
        /// </summary>
        AutoBlock, Semaphore, Station, User, Train, ShortShunting, Shunting
    }
}
