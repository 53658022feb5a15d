using System.Collections.Generic;
using System.Linq;

namespace Game.Railroad
{
    /// <summary>
    /// Path is a route from origin node to destination node. It should be possible to go from the first node to the 
    /// other since all needed switches are set automatically.
    /// </summary>
    public class Path
    {
        public readonly Node Origin;
        public readonly Node Destination;
        public readonly Semaphore NextSemaphore;

        public readonly List<Node> Route;
        public List<Node> Deallocated;

        /// <summary>
        /// Route includes the origin. The destination is its last element.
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

        /// <summary>
        /// Returns true if all the nodes in the path are available.
        /// </summary>
        internal bool CanUseForRouting(bool shunting)
        {
            // The last route node is left out here and checked separately below. Index 0 is
            // checked with from = null.
            for (var i = 0; i < Route.Count - 1; i++)
            {
                Node from = (i == 0) ? null : Route[i - 1];
                if (!Route[i].CanEnter(from))
                    return false;
            }

            if (!shunting)
            {
                // Shunting can destroy semaphore path where the path ends
                bool endAllowed = Route.Last().CanEnter(Route[Route.Count - 2]); // Check whether the destination can be entered or just reserved
                return endAllowed;
            }
            else
            {
                // A shunting route may end only on a track already occupied or in shunting, where
                // every train stands still.
                if (!(Destination is Track))
                {
                    return false;
                }

                var track = Destination as Track;
                Node.State state = track.AllocationState;
                if (state == Node.State.Free || state == Node.State.Allocated)
                {
                    return false;
                }

                return track.Trains.All(train => train.CurrentVelocity == 0 && train.TargetVelocity == 0);
            }
        }

        /// <summary>
        /// Only paths with at least one inactive node can still be built.
        /// </summary>
        internal bool CanUseForBuilding()
        {
            return Route.Count(node => !node.Active) > 0;
        }

        /// <summary>
        /// Two paths are equal when origin and destination match, whatever their routes. A distinct
        /// shape uses the same hash.
        /// </summary>
        protected bool Equals(Path other)
        {
            return Equals(Origin, other.Origin) && Equals(Destination, other.Destination);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Path) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Origin != null ? Origin.GetHashCode() : 0)*397) ^ (Destination != null ? Destination.GetHashCode() : 0);
            }
        }

        public void DeallocateNode(Node node)
        {
            if (Route.Contains(node))
            {
                Deallocated.Add(node);
            }
        }
    }
}
