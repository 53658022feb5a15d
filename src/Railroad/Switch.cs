/*
 * Joins several nodes at one zero-length point, with each branch tagged as lying to its east or
 * west. GetDirections offers every branch on the side opposite the arrival, while the route set by
 * SetConnected decides GetNextInPath, GetNext and IsConnected. Before Unity serializes the switch,
 * its branch nodes are copied into a serialized list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.Railroad
{
    public class Switch : Node, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Maps each neighbour to the side of the switch it lies on.
        /// </summary>
        private Dictionary<Node, RailroadDirection> branches;
        private Node connectionNode1;
        private Node connectionNode2;
        [SerializeField]
        private List<Node> connectedNodes;

        public override float Length => 0;


        protected void Awake()
        {
            base.Awake();
            if (this.branches == null)
                branches = new Dictionary<Node, RailroadDirection>();
        }

        /// <summary>
        /// A west branch is told to take this switch as its east node; an east branch gets no back
        /// link here. A repeated node keeps only its latest side.
        /// </summary>
        public void AddConnection(RailroadDirection direction, Node conneciton)
        {
            if (conneciton == null)
                throw new ArgumentException("Can't add null connection into switch.");

            this.branches[conneciton] = direction;
            if (direction == RailroadDirection.West)
                conneciton.AddEast(this);
        }

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(branches.Keys.ToList().Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
                throw new ArgumentNullException();

            if (!branches.ContainsKey(from))
                return new HashSet<Node>();

            // Arriving from a west branch yields all east branches, and the reverse.
            var fromDirection = branches[from];
            return new HashSet<Node>(branches.Where(entry => entry.Value != fromDirection).Select(entry => entry.Key));
        }

        public override Highlightable GetBoardNode()
        {
            return null;
        }

        /// <summary>
        /// Follows only the set route: from either end of it the other end is returned, and from
        /// any other node null.
        /// </summary>
        public override Node GetNextInPath(Node from)
        {
            if (connectionNode1 == from)
                return connectionNode2;
            if (connectionNode2 == from)
                return connectionNode1;
            return null;
        }

        /// <summary>
        /// Both nodes must already be branches, or it throws; the pair replaces the previous route.
        /// </summary>
        public void SetConnected(Node node1, Node node2)
        {
            var neighbours = GetNeighbours();
            if (!neighbours.Contains(node1))
                throw new ArgumentException($"Previous not in neighbours: {node1}");
            if (!neighbours.Contains(node2))
                throw new ArgumentException($"Next not in neighbours: {node2}");

            connectionNode1 = node1;
            connectionNode2 = node2;
        }

        public bool IsConnected(Node node1, Node node2)
        {
            return node1 == connectionNode1 && node2 == connectionNode2
                || node1 == connectionNode2 && node2 == connectionNode1;
        }

        public override void AddEast(Node node)
        {
            AddConnection(RailroadDirection.East, node);
        }

        public override void RemoveEast(Node node)
        {
            this.branches.Remove(node);
        }

        /// <summary>
        /// The branch on the requested side that belongs to the set route, or null when none does.
        /// </summary>
        public override Node GetNext(RailroadDirection direction)
        {
            return branches.Where(branch => branch.Value == direction)
                .Where(branch => branch.Key == connectionNode1 || branch.Key == connectionNode2)
                .Select(branch => branch.Key)
                .FirstOrDefault();
        }

        public void OnBeforeSerialize()
        {
            this.connectedNodes = this.branches.Keys.ToList();
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
