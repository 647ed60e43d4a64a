/*
 * Keeps candidate routes between nodes and the routes currently set. Lookups filter PossiblePaths
 * by origin, destination and usability for routing or building. CreatePath copies the shortest
 * usable candidate, allocates its nodes, sets switches and semaphores along it, and records the
 * copy. DeallocateNode releases nodes one at a time and drops a route once all its nodes are
 * released. SavedInterlocking stores the set routes and reallocates them on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Railroad {
    public class Interlocking: MonoBehaviour {
        [Serializable]
        public class SavedInterlocking {
            private readonly List<SavedPath> createdPaths;

            public SavedInterlocking(Interlocking interlocking) {
                createdPaths = interlocking.createdPaths.Select(path => new SavedPath(path)).ToList();
            }

            public void Load(Interlocking interlocking) {
                // Each restored route is reallocated, which also frees the nodes that route had
                // already released.
                interlocking.createdPaths = createdPaths.Select(path => path.Load()).ToList();
                interlocking.createdPaths.ForEach(AllocatePath);
            }
        }

        public readonly List<Path> PossiblePaths = new List<Path>();

        private List<Path> createdPaths = new List<Path>();

        public List<Node> GetPossibleDestinations(Node origin, bool shunting) {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.CanUseForRouting(shunting))
                .Select(path => path.Destination)
                .ToList();
        }

        public List<Node> GetPossibleBuildDestinations(Node origin) {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.CanUseForBuilding())
                .Select(path => path.Destination)
                .ToList();
        }

        public Path GetPath(Node origin, Node destination, bool shunting) {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.Destination == destination)
                .OrderBy(path => path.Length)
                .FirstOrDefault(path => path.CanUseForRouting(shunting));
        }

        public Path GetPathForBuild(Node origin, Node destination) {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.Destination == destination)
                .FirstOrDefault(path => path.CanUseForBuilding());
        }

        public Path CreatePath(Node origin, Node destination, bool shunting) {
            var matchedPath = GetPath(origin, destination, shunting);
            if (matchedPath == null) {
                return null;
            }

            // A new Path sharing the candidate's route is allocated and recorded, while the
            // candidate itself is what is returned.
            var path = new Path(origin, destination, matchedPath.Route, matchedPath.NextSemaphore);
            AllocatePath(path);
            createdPaths.Add(path);

            if (shunting) {
                // When shunting, the destination must be a Track: as gives null for anything else.
                var track = destination as Track;
                track.AllocationState = Node.State.Shunting;
                track.UpdateShunting();
                track.Shunting.StopAll();
            }

            return matchedPath;
        }

        public void DeallocateNode(Node node) {
            // The node is released on the route that still holds it, not on an older route that
            // released it already.
            var path = createdPaths.FirstOrDefault(p => p.Route.Contains(node) && !p.Deallocated.Contains(node));
            if (path == null) {
                return;
            }

            path.DeallocateNode(node);
            // Once every node on the route is released, the route is no longer tracked.
            if (path.Deallocated.Count == path.Route.Count) {
                createdPaths.Remove(path);
            }
        }

        private static void AllocatePath(Path path) {
            for (var i = 0; i < path.Route.Count; ++i) {
                var node = path.Route[i];
                // Every node becomes Allocated first, including nodes listed as released; those
                // are set back to Free after the loop.
                node.AllocationState = Node.State.Allocated;

                var switchNode = node as Switch;
                var verticalSwitch = node as VerticalSwitch;
                if (switchNode != null) {
                    // A switch is set from the previous node to the next one, or to the
                    // destination when it is last, so a switch must not be first on a route.
                    var from = path.Route[i - 1];
                    var to = i + 1 >= path.Route.Count ? path.Destination : path.Route[i + 1];
                    switchNode.SetConnected(from, to);
                } else if (verticalSwitch != null) {
                    var from = path.Route[i - 1];
                    var to = i + 1 >= path.Route.Count ? path.Destination : path.Route[i + 1];
                    verticalSwitch.SetConnected(from, to);
                }
                else if (node is Semaphore) {
                    var semaphore = node as Semaphore;

                    // A semaphore first on the route has no predecessor and keeps its IsActing
                    // value.
                    if (i > 0) {
                        var from = path.Route[i - 1];
                        semaphore.IsActing = semaphore.IsActingFrom(from);
                    }
                }
            }

            var tmpDeallocated = new List<Node>(path.Deallocated);
            path.Deallocated = new List<Node>();

            foreach (var node in tmpDeallocated) {
                node.AllocationState = Node.State.Free;
            }
        }

        public void Clear() {
            PossiblePaths.Clear();
            // Node allocation states are left as they are.
            createdPaths.Clear();
        }
    }
}
