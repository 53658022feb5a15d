/*
 * A serializable copy of a Path that stores each node as a SavedNodeReference. Load rebuilds the
 * Path by looking the names up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Railroad
{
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
            // Sink paths have no NextSemaphore, so the reference stays null and Load restores
            // null.
            if (path.NextSemaphore != null)
            {
                nextSemaphore = new SavedNodeReference(path.NextSemaphore);
            }

            route = path.Route.Select(node => new SavedNodeReference(node)).ToList();
            deallocated = path.Deallocated.Select(node => new SavedNodeReference(node)).ToList();
        }

        /// <summary>
        /// Deallocated is restored through the second constructor.
        /// Interlocking.SavedInterlocking.Load then reallocates the path and frees these nodes
        /// again.
        /// </summary>
        public Path Load()
        {
            return new Path(
                origin.GetNode(),
                destination.GetNode(),
                route.Select(node => node.GetNode()).ToList(),
                deallocated.Select(node => node.GetNode()).ToList(),
                (nextSemaphore != null) ? (Semaphore) nextSemaphore.GetNode() : null);
        }
    }
}
