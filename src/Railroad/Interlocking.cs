/*
 * Holds the route templates found by InterlockingBuilder and turns them into reserved paths.
 * CreatePath copies a usable template, marks its nodes Allocated, sets switches and semaphores,
 * and records the copy. Nodes are released one at a time: when a Node's AllocationState becomes
 * Free, its setter calls DeallocateNode. A path is dropped once every route node has been
 * released. SavedInterlocking stores only the reserved paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Railroad
{
    public class Interlocking : MonoBehaviour
    {
        /// <summary>
        /// Filled by InterlockingBuilder.Build and used only as templates.
        /// </summary>
        internal readonly List<Path> PossiblePaths = new List<Path>();
        /// <summary>
        /// Paths currently reserved, in creation order.
        /// </summary>
        private List<Path> createdPaths = new List<Path>();

        public List<Node> GetPossibleDestinations(Node origin, bool shunting)
        {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.CanUseForRouting(shunting))
                .Select(path => path.Destination)
                .ToList();
        }

        /// <summary>
        /// CanUseForBuilding is true when at least one route node is inactive.
        /// </summary>
        public List<Node> GetPossibleBuildDestinations(Node origin)
        {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.CanUseForBuilding())
                .Select(path => path.Destination)
                .ToList();
        }

        public Path GetPath(Node origin, Node destination, bool shunting)
        {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.Destination == destination)
                .FirstOrDefault(path => path.CanUseForRouting(shunting));
        }

        public Path GetPathForBuild(Node origin, Node destination)
        {
            return PossiblePaths
                .Where(path => path.Origin == origin && path.Destination == destination)
                .FirstOrDefault(path => path.CanUseForBuilding());
        }

        /// <summary>
        /// The copy gets its own empty Deallocated list, so the template is never changed. The
        /// template is returned, not the copy. For shunting, the cast to Track succeeds because
        /// CanUseForRouting with shunting rejects any other destination.
        /// </summary>
        public Path CreatePath(Node origin, Node destination, bool shunting)
        {
            var pattern = GetPath(origin, destination, shunting);
            if (pattern == null)
            {
                return null;
            }

            var path = new Path(origin, destination, pattern.Route, pattern.NextSemaphore);
            AllocatePath(path);
            createdPaths.Add(path);

            if (shunting) // Set shunting, stop all trains in that track
            {
                var track = destination as Track;
                track.AllocationState = Node.State.Shunting;
                track.UpdateShunting();
                track.Shunting.StopAll();
            }

            return pattern;
        }

        /// <summary>
        /// Only the first reserved path still holding the node is updated. The path is forgotten
        /// once all its nodes have been released.
        /// </summary>
        public void DeallocateNode(Node node)
        {
            var path = createdPaths.FirstOrDefault(p => p.Route.Contains(node) && !p.Deallocated.Contains(node));
            if (path == null)
            {
                return;
            }

            path.DeallocateNode(node);

            if (path.Deallocated.Count == path.Route.Count)
            {
                createdPaths.Remove(path);
            }
        }

        /// <summary>
        /// A switch needs a previous route node, so it cannot be first in the route. The last route
        /// node falls back to Destination as its "next".
        /// </summary>
        private static void AllocatePath(Path path)
        {
            for (var i = 0; i < path.Route.Count; i++)
            {
                Node route = path.Route[i];
                route.AllocationState = Node.State.Allocated;
                var switchNode = route as Switch;
                if (switchNode != null)
                {
                    Node previous = path.Route[i - 1];
                    Node next = i + 1 < path.Route.Count ? path.Route[i + 1] : path.Destination;
                    switchNode.SetConnected(previous, next);
                } 
                else if (route is Semaphore)
                {
                    var nextSemaphore = route as Semaphore;
                    // The first route entry is the origin semaphore, so its acting state is left
                    // as it is.
                    if (i > 0)
                    {
                        Node previous = path.Route[i - 1];
                        nextSemaphore.IsActing = nextSemaphore.IsActingFrom(previous);
                    }
                }
            }

            // Nodes already released are freed again. Each Free assignment goes through
            // DeallocateNode, which adds the node back to the list just emptied. When loading,
            // this rebuilds both the node states and Deallocated.
            var deallocated = new List<Node>(path.Deallocated);
            path.Deallocated = new List<Node>();

            foreach (var node in deallocated)
            {
                node.AllocationState = Node.State.Free;
            }
        }

        public void Clear()
        {
            PossiblePaths.Clear();
            createdPaths.Clear();
        }

        [Serializable]
        public class SavedInterlocking
        {
            private readonly List<SavedPath> createdPaths;

            public SavedInterlocking(Interlocking interlocking)
            {
                createdPaths = interlocking.createdPaths.Select(path => new SavedPath(path)).ToList();
            }

            public void Load(Interlocking interlocking)
            {
                // The paths must be in createdPaths before AllocatePath runs, or the Free
                // assignments would find no path to report to.
                interlocking.createdPaths = createdPaths.Select(path => path.Load()).ToList();

                interlocking.createdPaths.ForEach(AllocatePath);
            }
        }
    }
}
