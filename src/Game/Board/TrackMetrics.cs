/*
 * Groups shared float constants for the track width and for the platform, auto block and auto
 * block train text offsets.
 */
using UnityEngine;

namespace Game.Board
{
    public static class TrackMetrics
    {
        public const float TrackWidth = 8f;
        public const float PlatformTextOffset = 20f;
        public const float AutoBlockTextOffset = 45f;
        public const float AutoBlockTrainTextOffset = 50f;
    }
}
