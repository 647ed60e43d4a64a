/*
 * Describes one route from an origin node to a destination node, with the semaphore that ends it
 * (null for routes ending at a sink) and the route nodes later recorded as deallocated.
 * CanUseForRouting and CanUseForBuilding check the route's nodes against their current state.
 * Paths compare equal by origin and destination alone. SavedPath stores a path as name-based node
 * references, and Load rebuilds it by looking each name up in the node repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using UnityEngine;


namespace Game.Railroad
{
    /// <summary>
    /// Represents a path from a semaphore to another.
    /// </summary>
    public class Path
    {
        
        public readonly Node Origin;
        public readonly Node Destination;
        public readonly Semaphore NextSemaphore;

        public readonly List<Node> Route;

        /// <summary>
        /// Grows through DeallocateNode; the second constructor replaces the empty list with the
        /// one passed in.
        /// </summary>
        public List<Node> Deallocated;
        
        /// <summary>
        /// Create a new path between two semaphores.
        /// </summary>
        public Path(Node origin, Node destination, List<Node> route, Semaphore nextSemaphore)
        {
            Origin = origin;
            Destination = destination;
            Route = route;
            NextSemaphore = nextSemaphore;
            Deallocated = new List<Node>();
        }

        public Path(Node origin, Node destination, List<Node> route, List<Node> deallocated, Semaphore nextSemaphore) 
            : this(origin, destination, route, nextSemaphore)
        {
            Deallocated = deallocated;
        }

        public float Length
        {
            // Only Track nodes add to the length; nodes of other types count as zero.
            get { return Route.OfType<Track>().Sum(track => track.Length); }
        }

        public bool CanUseForRouting(bool shunting)
        {
            // Each node but the last must be enterable, and the first is asked with a null source.
            // Example: for route [S1, T1, T2] this loop checks S1 from null and T1 from S1; when
            // not shunting, T2 is then checked from T1.
            for (var i = 0; i < Route.Count - 1; i++)
            {
                Node from = i == 0 ? null : Route[i - 1];
                if (!Route[i].CanEnter(from))
                    return false;
            }

            if (!shunting)
            {
                return Route.Last().CanEnter(Route[Route.Count - 2]);
            }

            // For shunting, the destination must instead be a track that already holds trains
            // (Occupied or Shunting), and all of those trains must be stopped.
            if (!(Destination is Track))
                return false;

            var destTrack = Destination as Track;

            // shunting though allocted tracks make no sense, because then a shunting would destroy other plans
            if (destTrack.AllocationState == Node.State.Free ||
                destTrack.AllocationState == Node.State.Allocated)
                return false;

            // that would lead to crashes, never!
            return destTrack.Trains.All(train => train.CurrentVelocity == 0.0f && train.TargetVelocity == 0.0f);
        }
        
        public bool CanUseForBuilding()
        {
            // True when at least one node on the route is inactive.
            return Route.Count(node => !node.Active) > 0;
        }

        bool Equals(Path other)
        {
            // Two paths between the same endpoints are equal even if their routes differ.
            return Equals(Origin, other.Origin) && Equals(Destination, other.Destination);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Path) obj);
        }

        /// <summary>
        /// Hashes only Origin and Destination, matching Equals; a null part hashes as 0.
        /// </summary>
        public override int GetHashCode() { unchecked {return ((Origin != null ? Origin.GetHashCode() : 0) * 397) ^ (Destination != null ? Destination.GetHashCode() : 0); } }

        public void DeallocateNode(Node node)
        {
            // Nodes not on the route are ignored, and a node can be added more than once.
            if (Route.Contains(node))
            {
                Deallocated.Add(node);
            }
        }
    }

    [Serializable]
    public class SavedPath
    {
        private readonly SavedNodeReference origin;
        private readonly SavedNodeReference destination;
        private readonly SavedNodeReference nextSemaphore;

        private readonly List<SavedNodeReference> route;

        private readonly List<SavedNodeReference> deallocated;

        public SavedPath(Path path)
        {
            origin = new SavedNodeReference(path.Origin);
            destination = new SavedNodeReference(path.Destination);

            // With no next semaphore the field stays null, which Load maps back to a null
            // NextSemaphore.
            if (path.NextSemaphore != null)
            {
                nextSemaphore = new SavedNodeReference(path.NextSemaphore);
            }

            route = path.Route.Select(node => new SavedNodeReference(node)).ToList();

            deallocated = path.Deallocated.Select(node => new SavedNodeReference(node)).ToList();
        }

        public Path Load()
        {

            // The looked-up node is cast to Semaphore, so a name that resolves to another node
            // type throws InvalidCastException.
            Semaphore nextSem = nextSemaphore != null ? (Semaphore) nextSemaphore.GetNode() : null;

            return new Path(
                origin.GetNode(),
                destination.GetNode(),
                route.Select(node => node.GetNode()).ToList(),
                deallocated.Select(node => node.GetNode()).ToList(),
                nextSem
            );
        }
    }
}
