/*
 * Turns player clicks into routes: selecting an active, acting semaphore makes it the route start,
 * and selecting a node then asks the Interlocking for a path from that semaphore. While a start is
 * selected, the reachable destinations are recomputed every frame with the Left Control state and
 * highlighted on the board. A successful path clears the selection, passes the path's next
 * semaphore back into selection, refreshes the route's board nodes and raises a "pathCreated"
 * event. selectedSemaphore and possibleDestinations are the shared state, and both places that
 * reset them reset both.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game
{
    public class RoutingController : MonoBehaviour
    {
        public Interlocking Interlocking;

        [SerializeField]
        private Semaphore selectedSemaphore;
        [SerializeField]
        private List<Node> possibleDestinations;

        /// <summary>
        /// Runs every frame, so holding or releasing Left Control while a start is selected changes
        /// the highlighted destinations without another click.
        /// </summary>
        private void Update ()
        {
            if (selectedSemaphore != null)
            {
                UpdatePossibleDesinations ();
            }
        }

        public void NodeSelectedForRoute (Semaphore newSelectedSemaphore)
        {
            if (!newSelectedSemaphore.Active)
            {
                return;
            }

            if (!newSelectedSemaphore.IsActing)
            {
                return;
            }

            // A previous start is unhighlighted first; passing false means no "routingDisabled"
            // event is raised when simply switching starts.
            if (selectedSemaphore != null)
            {
                ClearSelection (false);
            }

            selectedSemaphore = newSelectedSemaphore;
            UpdatePossibleDesinations ();

            selectedSemaphore.BoardSemaphore.Select ();
        }

        public void NodeSelectedForRoute (Node node)
        {
            if (!node.Active)
            {
                return;
            }

            // Without a start semaphore, a node click only cancels routing through the else
            // branch.
            if (selectedSemaphore != null && possibleDestinations != null)
            {
                Path path = Interlocking.CreatePath (selectedSemaphore, node, ModifKeyPressed ());
                // A null path or route leaves the current selection and highlights untouched, so
                // the player can pick another destination.
                if (path == null)
                {
                    return;
                }

                List<Node> route = path.Route;
                if (route == null)
                {
                    return;
                }

                // Clearing has to come before the chained selection below, otherwise it would drop
                // the newly selected next semaphore.
                ClearSelection ();

                if (path.NextSemaphore != null)
                {
                    NodeSelectedForRoute (path.NextSemaphore);
                }

                route
                    .Select (n => n.GetBoardNode ())
                    .Where (boardNode => boardNode != null)
                    .ForEach (boardNode => boardNode.Refresh ());

                EventManager.TriggerEvent ("pathCreated", route);
            }
            else
            {
                ClearSelection ();
            }
        }

        public void ClearSelection(bool notify = false)
        {
            RemovePossibleDestinationHighlight ();

            if (selectedSemaphore != null)
            {
                selectedSemaphore.BoardSemaphore.Deselect ();
                // The event fires only when a start existed and notify is true.
                if (notify)
                {
                    EventManager.TriggerEvent ("routingDisabled");
                }
            }

            selectedSemaphore = null;
            possibleDestinations = null;
        }

        /// <summary>
        /// Unlike ClearSelection, this only drops the references: board highlights and the
        /// semaphore's selected state stay as they are, and no event is raised.
        /// </summary>
        public void Clear()
        {
            selectedSemaphore = null;
            possibleDestinations = null;
        }

        private void UpdatePossibleDesinations()
        {
            List<Node> newDestinations = Interlocking.GetPossibleDestinations (selectedSemaphore, ModifKeyPressed ());

            // Order-insensitive comparison by count and containment, e.g. [A,B] then [B,A] counts
            // as unchanged, so the per-frame call from Update does not re-highlight nodes when
            // nothing moved.
            if (possibleDestinations != null && possibleDestinations.Count == newDestinations.Count && possibleDestinations.All (newDestinations.Contains))
            {
                return;
            }

            // Old highlights must go before the list is replaced, because
            // RemovePossibleDestinationHighlight only sees the current list.
            RemovePossibleDestinationHighlight ();

            possibleDestinations = newDestinations;

            possibleDestinations
                .Select (node => node.GetBoardNode ())
                .Where (highlightable => highlightable != null)
                .ForEach (node => node.PossibleToRoute ());
        }

        private void RemovePossibleDestinationHighlight()
        {
            if (possibleDestinations != null)
            {
                possibleDestinations
                    .Select (node => node.GetBoardNode ())
                    .Where (highlightable => highlightable != null)
                    .ForEach (node => node.Deselect ());
            }
        }

        private static bool ModifKeyPressed()
        {
            return Input.GetKey (KeyCode.LeftControl);
        }
    }
}
