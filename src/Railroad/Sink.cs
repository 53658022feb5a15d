/*
 * Ends a line with a node that has a west neighbour but offers no onward direction or next node,
 * so path walks stop here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.Railroad
{
    public class Sink : Node
    {
        public Node East;
        public Node West;

        public override float Length => 10000;

        /// <summary>
        /// Registers itself as the west neighbour's east node, which for a track or semaphore
        /// throws if that node is already set.
        /// </summary>
        public void InitSink(Node west)
        {
            West = west;
            if (west != null)
                west.AddEast(this);
        }

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(new List<Node> { East, West }.Where(node => node != null));
        }

        /// <summary>
        /// Always empty, even for a known neighbour, though a null from still throws.
        /// </summary>
        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
                throw new ArgumentNullException();

            var directions = new HashSet<Node>();
            return directions;
        }

        public override Highlightable GetBoardNode()
        {
            return null;
        }

        public override Node GetNextInPath(Node from)
        {
            return null;
        }

        public override void AddEast(Node node)
        {
            if (East != null)
                throw new InvalidOperationException("Already set");
            East = node;
        }

        public override void RemoveEast(Node node)
        {
            East = null;
        }

        /// <summary>
        /// Returns the link on the requested side, or null when it is unset.
        /// </summary>
        public override Node GetNext(RailroadDirection direction)
        {
            return direction == RailroadDirection.East ? East : West;
        }
    }
}
