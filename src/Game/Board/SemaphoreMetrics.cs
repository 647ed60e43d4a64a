/*
 * Holds one shared float constant, the semaphore elevation.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Board
{
    public static class SemaphoreMetrics
    {
        public const float SemaphoreElevation = .12f;
    }
}
