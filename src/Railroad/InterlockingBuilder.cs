/*
 * Builds Interlocking's route templates. Starting from the given nodes, it walks the whole
 * connected graph and collects every semaphore as an origin. From each origin it runs a
 * breadth-first search the way the semaphore faces, following only moves GetDirections allows. It
 * stops at sinks and at same-direction semaphores. Each find becomes a Path added to
 * PossiblePaths. allNodes persists across Build calls, so graph parts already walked are not
 * searched again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Railroad
{
    public class InterlockingBuilder
    {
        private readonly HashSet<Node> origins = new HashSet<Node>();
        private HashSet<Node> allNodes = new HashSet<Node>();

        /// <summary>
        /// Nodes are marked on dequeue, so one node can be queued more than once; marking it twice
        /// has no effect.
        /// </summary>
        private void TraverseOriginNodes(Node buildRoot)
        {
            var todo = new Queue<Node>();

            todo.Enqueue(buildRoot);
            while (todo.Any())
            {
                Node node = todo.Dequeue();
                allNodes.Add(node);

                node.GetNeighbours()
                    .Where(node2 => !allNodes.Contains(node2))
                    .ForEach(node2 => todo.Enqueue(node2));

                if (node is Semaphore)
                {
                    origins.Add(node as Semaphore);
                }
            }
        }

        /// <summary>
        /// A path's route runs from the origin to the node just before the find, so Destination is
        /// that last node. For example, S1, T, W, S2 gives route [S1, T, W], destination W and
        /// NextSemaphore S2. Sink paths have no NextSemaphore.
        /// </summary>
        private List<Path> FindPaths(Node originNode)
        {
            if (!(originNode is Semaphore))
                throw new ArgumentException("origin shall be Semaphore, is " + originNode.GetType());

            var origin = (Semaphore) originNode;
            var paths = new List<Path>();

            List<SearchTreeNode> found = BreadthFirstSearch(origin);

            foreach (SearchTreeNode node in found)
            {
                if (node.Node is Semaphore)
                {
                    var semaphore = (Semaphore)node.Node;
                    // A same-direction semaphore becomes a destination only if it acts for trains
                    // arriving from the node before it.
                    if (semaphore.IsActingFrom(node.Previous.Node))
                    {
                        var route = new List<Node>();
                        node.Previous.BackwardRoute(route);

                        route.Reverse();

                        var path = new Path(route.First(), route.Last(), route, semaphore);
                        paths.Add(path);
                    }
                }
                else if (node.Node is Sink)
                {
                    var route = new List<Node>();
                    node.Previous.BackwardRoute(route);

                    route.Reverse();

                    var sink = new Path(route.First(), route.Last(), route, null);
                    paths.Add(sink);
                }
            }

            return paths;
        }

        /// <summary>
        /// The root tree node holds the origin, and the search starts from its neighbour on the
        /// facing side. Only the root lacks a Previous, so Previous is set on every result. A node
        /// can be queued by more than one branch before it is dequeued, so one destination may be
        /// reached by several routes.
        /// </summary>
        private List<SearchTreeNode> BreadthFirstSearch(Semaphore origin)
        {
            var result = new List<SearchTreeNode>();

            var visited = new HashSet<Node>();
            var todo = new Queue<SearchTreeNode>();

            Node initialNode = (origin.Direction == RailroadDirection.East) ? origin.East : origin.West;

            if (initialNode == null)
                return result;

            todo.Enqueue(new SearchTreeNode(initialNode, new SearchTreeNode(origin, null)));
            while (todo.Any())
            {
                var beingVisited = todo.Dequeue();
                visited.Add(beingVisited.Node);

                bool isValidDestination;
                bool stopSearch;

                if (beingVisited.Node is Sink)
                {
                    isValidDestination = true;
                    stopSearch = true;
                }
                else if (beingVisited.Node is Semaphore)
                {
                    var semaphore = (Semaphore)beingVisited.Node;
                    isValidDestination = semaphore.Direction == origin.Direction;
                    // A shunting semaphore is a destination but does not end the search.
                    // Opposite-facing semaphores are passed through.
                    stopSearch = isValidDestination && !semaphore.IsShunting;
                }
                else
                {
                    isValidDestination = false;
                    stopSearch = false;
                }

                if (isValidDestination)
                {
                    result.Add(beingVisited);
                }

                if (!stopSearch)
                {
                    // Passing the previous node lets switches and other nodes offer only the ways
                    // a train could continue.
                    beingVisited.Node.GetDirections(beingVisited.Previous.Node)
                        .Where(node => !visited.Contains(node))
                        .ForEach(node => {
                            // A null direction is skipped; the SearchTreeNode constructor would throw.
                            if(node == null) {
                                Debug.LogWarning(beingVisited.Node.Name + " contains null neighboard from GetDirections from " + beingVisited.Previous.Node.Name);
                                return;
                            }
                            todo.Enqueue(new SearchTreeNode(node, beingVisited));
                        });
                }
            }

            return result;
        }

        public void Build(Interlocking interlocking, HashSet<Node> nodes)
        {
            // Paths from the origins of an earlier call are already in the interlocking.
            origins.Clear();
            foreach (var node in nodes)
            {
                if (!allNodes.Contains(node))
                {
                    TraverseOriginNodes(node);
                }
            }

            origins
                .SelectMany(FindPaths)
                .ForEach(path => interlocking.PossiblePaths.Add(path));
        }

        /// <summary>
        /// A chain back to the origin. BackwardRoute lists the nodes from this one back to the
        /// root, and its recursion depth equals the route length.
        /// </summary>
        private class SearchTreeNode
        {
            internal readonly Node Node;
            internal readonly SearchTreeNode Previous;

            internal SearchTreeNode(Node node, SearchTreeNode previous)
            {
                if (node == null)
                {
                    throw new ArgumentException("node is null");
                }

                Node = node;
                Previous = previous;
            }

            internal void BackwardRoute(List<Node> result)
            {
                result.Add(Node);
                if (Previous != null)
                {
                    Previous.BackwardRoute(result);
                }
            }
        }
    }
}
