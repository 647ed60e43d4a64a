/*
 * Builds the possible interlocking paths for a railroad graph. Build first walks each connected
 * component it has not seen before, adding each node reached to allNodes and each semaphore to
 * origins. Then, for each origin, FindPaths runs a breadth-first search in that semaphore's facing
 * direction and turns each target it reaches into a Path added to the interlocking. The search
 * keeps its tree as SearchTreeNode links back to the origin, and each route is rebuilt by walking
 * those links and reversing them. allNodes is never cleared, so later Build calls add paths only
 * from components they newly reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Game.Railroad
{
    public class InterlockingBuilder
    {
        /// <summary>
        /// Semaphores found by the current traversal; Build clears it at the start of each call.
        /// </summary>
        readonly HashSet<Node> origins = new HashSet<Node>();
        /// <summary>
        /// Kept across Build calls, so it remembers every node reached by any earlier call; Build
        /// uses it to skip components already traversed.
        /// </summary>
        HashSet<Node> allNodes = new HashSet<Node>();

        public InterlockingBuilder()
        {
        }

        /// <summary>
        /// Collects all nodes reachable from the given node and records the semaphores among them as origins.
        /// </summary>
        /// <param name="buildRoot">Node to start traversal from</param>
        private void TraverseOriginNodes(Node buildRoot)
        {
            Queue<Node> todo = new Queue<Node>();
            todo.Enqueue(buildRoot);

            while (todo.Any())
            {
                Node currentNode = todo.Dequeue();

                allNodes.Add(currentNode);

                // Neighbours are checked only against nodes already dequeued, so a node can sit in
                // the queue more than once; the set Add calls absorb the repeats.
                currentNode.GetNeighbours()
                    .Where(node => !allNodes.Contains(node))
                    .ForEach(node => todo.Enqueue(node));

                if (currentNode is Semaphore)
                {
                    origins.Add(currentNode);
                }

            }
        }

        /// <summary>
        /// Uses BFS to find the paths from an origin semaphore to the reachable semaphores and sinks.
        /// </summary>
        private List<Path> FindPaths(Node originNode)
        {
            if (!(originNode is Semaphore))
            {
                throw new ArgumentException("origin shall be Semaphore, is " + originNode.GetType());
            }

            Semaphore origin = (Semaphore) originNode;


            List<Path> paths = new List<Path>();

            List<SearchTreeNode> routes = BreadthFirstSearch(origin);

            foreach (SearchTreeNode route in routes)
            {
                // route.Previous is never null here, because the search roots its tree at the
                // origin, so every reached node has a parent.
                if (route.Node is Semaphore)
                {
                    Semaphore semaphore = (Semaphore)route.Node;

                    if (semaphore.IsActingFrom(route.Previous.Node))
                    {
                        List<Node> backwardRoute = new List<Node>();
                        // Example: origin S1 faces East with S1, T1, T2, S2 in a row. The tree is
                        // S1, T1, T2, S2, so BackwardRoute from T2 gives [T2, T1, S1], reversed to
                        // [S1, T1, T2], and the path runs from S1 to T2 with NextSemaphore S2.
                        route.Previous.BackwardRoute(backwardRoute);
                        backwardRoute.Reverse();

                        Path path = new Path(
                            backwardRoute.First(),
                            backwardRoute.Last(),
                            backwardRoute,
                            semaphore
                        );

                        paths.Add(path);
                      
                    }
                      
                }
                else if (route.Node is Sink)
                {
                 
                    List<Node> backwardRoute = new List<Node>();
                    route.Previous.BackwardRoute(backwardRoute); // omit sink myself
                    backwardRoute.Reverse();

                    // A sink target yields a path whose NextSemaphore is null.
                    Path path = new Path(
                        backwardRoute.First(),
                        backwardRoute.Last(),
                        backwardRoute,
                        null
                    );

                    paths.Add(path);
                     
                }
            }

            return paths;
        }



        /// <summary>
        /// Performs a breadth search from specific semaphore until sinks or other semaphores are reached
        /// </summary>
        /// <returns>List of reachable nodes from a semaphore</returns>
        private List<SearchTreeNode> BreadthFirstSearch(Semaphore origin)
        {
            List<SearchTreeNode> ways = new List<SearchTreeNode>();


            HashSet<Node> visited = new HashSet<Node>();


            Queue<SearchTreeNode> todo = new Queue<SearchTreeNode>();

            // The search starts at the origin's neighbour on its facing side; a semaphore with
            // nothing there yields no paths.
            Node directionNode = origin.Direction == RailroadDirection.East ? origin.East : origin.West;
            if (directionNode == null)
            {
                return ways;
            }

            // The origin is wrapped as the root so that the first node already has a Previous,
            // which GetDirections and IsActingFrom need.
            todo.Enqueue(
                new SearchTreeNode(directionNode, new SearchTreeNode(origin, null))
            );


            while (todo.Any())
            {
                SearchTreeNode beingVisited = todo.Dequeue();

                visited.Add(beingVisited.Node);

                // breaks when sink, or acting semaphore
                bool isTarget, isFinal;
                if (beingVisited.Node is Sink)
                {
                    isTarget = true;
                    isFinal = true;
                }
                else if (beingVisited.Node is Semaphore)
                {
                    Semaphore semaphore = (Semaphore)beingVisited.Node;
                    isTarget = semaphore.IsActingFrom(beingVisited.Previous.Node);
                    // A shunting semaphore that acts from this side is recorded as a target, but
                    // the search goes on past it, so paths both to it and to targets beyond it are
                    // produced. A semaphore entered from its non-acting side is simply travelled
                    // through.
                    isFinal = isTarget && !semaphore.IsShunting;
                }
                else
                {
                    isTarget = false;
                    isFinal = false;
                }

                if (isTarget)
                {
                    ways.Add(beingVisited);
                }


                if (!isFinal)
                {
                    // Only the exits allowed when entering from the previous node are followed,
                    // skipping visited and null nodes.
                    beingVisited.Node
                        .GetDirections(beingVisited.Previous.Node)
                        .Where(node => !visited.Contains(node))
                        .ForEach(node => 
                        { 
                            if (node != null)
                                todo.Enqueue(
                                    new SearchTreeNode(node, beingVisited)
                                );
                        });
                }
                
            }

            return ways;
        }


        /// <summary>
        /// Each connected component is traversed once, from the first of its nodes met in the given
        /// set; only the semaphores first met in this call are searched. Results are added to
        /// interlocking.PossiblePaths and are not cleared first.
        /// </summary>
        public void Build(Interlocking interlocking, HashSet<Node> nodes)
        {
            origins.Clear();
            foreach (var node in nodes)
            {
                if (!allNodes.Contains(node)) {
                    TraverseOriginNodes(node);
                }
            }

  
            // Every origin was added as a Semaphore, so the type check in FindPaths does not throw
            // here.
            origins
                .SelectMany(FindPaths)
                .ForEach(path => interlocking.PossiblePaths.Add(path));
        }


        /// <summary>
        /// One node of the search tree: a graph node plus the tree node it was reached from. The
        /// root, which is the origin, has a null Previous.
        /// </summary>
        private class SearchTreeNode
        {
            public readonly Node Node;
            public readonly SearchTreeNode Previous;


            public SearchTreeNode(Node node, SearchTreeNode previous)
            {
                if (node == null)
                    throw new ArgumentException("node is null");
                Node = node;
                Previous = previous;
            }

            /// <summary>
            /// Appends this node and then each ancestor, so the list runs from this node back to
            /// the root; callers reverse it to get origin-first order.
            /// </summary>
            public void BackwardRoute(List<Node> result)
            {
                result.Add(Node);

                if (Previous != null)
                    Previous.BackwardRoute(result);
            }
        }
    }
}
