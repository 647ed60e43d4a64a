/*
 * Records what sits at one board point: tracks registered there, an end-of-track track, and one
 * slot each for a semaphore, sink, switch and vertical switch.
 */
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class Endpoint
    {
        public readonly System.Collections.Generic.List<Node> WesternTracks = new System.Collections.Generic.List<Node>(2);

        public Semaphore Semaphore;
        public Sink Sink;
        public Switch Switch;
        public VerticalSwitch VerticalSwitch;

        public Track EndOfTrack;

        /// <summary>
        /// Only the four device slots count, so tracks alone leave the point unoccupied.
        /// </summary>
        public bool IsOccupied => Semaphore != null || Switch != null || Sink != null || VerticalSwitch != null;

        public override string ToString()
        {
            return $"Endpoint with {(Semaphore != null ? "SEMAPHORE" : Switch != null ? "SWITCH" : Sink != null ? "SINK" : "UNDEF")}";
        }
    }
}
