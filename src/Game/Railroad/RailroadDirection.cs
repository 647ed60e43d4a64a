/*
 * Declares the two travel directions, East and West, as a serializable enum.
 */
using System;
using UnityEngine;

namespace Game.Railroad
{
    [Serializable]
    public enum RailroadDirection
    {
        East, West
    }
}
