using System.Collections.Generic;
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// While buying, only station tracks that can still be bought stay active; the previous active
    /// set is restored on leaving.
    /// </summary>
    public class BuyController : MonoBehaviour
    {
        public enum TypeToBuy
        {
            Platform
        }
        public GameBoard GameBoard;
        
        private readonly List<Node> activatedNodes = new List<Node>();

        private TypeToBuy typeToBuy;

        public void SwitchToBuyMode()
        {
            activatedNodes.Clear();
            
            if (typeToBuy == TypeToBuy.Platform)
            {
                // Nodes active before buy mode are remembered so SwitchFromBuyMode can turn them
                // back on; all are turned off before any is offered, so a neighbour switched on
                // below is neither remembered nor turned off again.
                GameBoard.Nodes.ForEach(node =>
                {
                    if (node.Active)
                    {
                        activatedNodes.Add(node);
                    }

                    node.Active = false;
                });
                GameBoard.Nodes.ForEach(node =>
                {
                    var track = node as Track;
                    if (track != null && track.Station != null && !activatedNodes.Contains(track))
                    {
                        // An unbought station track is activated together with both neighbours so
                        // it can be selected; every other node stays off.
                        track.Active = true;
                        track.GetBoardNode().PossibleToBuy();
                        track.East.Active = true;
                        track.West.Active = true;
                    }
                });
            }
        }

        public void SwitchFromBuyMode()
        {
            // All nodes are turned off first, then only the remembered ones are turned back on.
            GameBoard.Nodes.ForEach(node =>
            {
                node.Active = false;
                if (node.GetBoardNode() != null)
                {
                    node.GetBoardNode().Deselect();
                }
            });
            
            activatedNodes.ForEach(node =>
            {
                node.Active = true;
            });
            
            activatedNodes.Clear();
        }

        public void BuyNode(Node node)
        {
            var track = node as Track;
            // Only active station tracks, which are the ones offered in buy mode, can be bought.
            if (track == null || !track.Active || track.Station == null)
            {
                return;
            }
            
            track.Active = false;
            track.East.Active = false;
            track.West.Active = false;
            
            // The bought track and its neighbours join the saved set, so they stay active after
            // buy mode ends.
            activatedNodes.Add(track);
            activatedNodes.Add(track.East);
            activatedNodes.Add(track.West);

            track.GetBoardNode().Deselect();
        }

        public void SetTypeToBuy(TypeToBuy typeToBuy)
        {
            this.typeToBuy = typeToBuy;
        }
    }
}
