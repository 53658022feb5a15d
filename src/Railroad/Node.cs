/*
 * Base type for every railroad graph element. It holds the allocation state, active flag, trains
 * present and name. Subclasses supply length and topology, which SegmentsAhead uses to walk ahead
 * by distance. ReceiveTrain and ReleaseTrain keep Trains and the state in step, then call subclass
 * hooks. Setting the state to Free notifies Interlocking so reserved paths can be released. State
 * and Active changes refresh the board node when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public abstract class Node : ScriptableObject
    {
        /// <summary>
        /// A node together with the part of its length that falls inside a look-ahead window.
        /// </summary>
        public class Segment
        {
            public readonly Node Node;
            public readonly float Length;

            public Segment(Node node, float length)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                Node = node;
                Length = length;
            }
        }

        public enum State { Free, Allocated, Occupied, Shunting };

        private State allocationState;

        private Interlocking interlocking;

        /// <summary>
        /// 120 km/h in m/s, about 33.3.
        /// </summary>
        public float MaxSpeed = 120 / 3.6f;
        public string Name;

        [SerializeField]
        private bool active = false;

        public HashSet<Train.Train> Trains { get; private set; } 

        public bool Active
        {
            get { return active; }
            set
            {
                active = value;

                if (GetBoardNode() != null)
                {
                    GetBoardNode().Refresh();
                }
            }
        }

        /// <summary>
        /// The Interlocking is looked up by tag, and the AllocationState setter depends on it.
        /// Trains is created here, so it is null before Awake runs. The counter gives each node a
        /// unique default name until SetName replaces it.
        /// </summary>
        protected void Awake()
        {
            interlocking = GameObject.FindWithTag("Interlocking").GetComponent<Interlocking>();

            int num = NodeRepository.NodeNum++;
            Name = "Node:" + GetType().Name + ":" + num;
            Trains = new HashSet<Train.Train>();
        }

        public virtual State AllocationState
        {
            get
            {
                return allocationState;
            }
            set
            {
                // This also runs when the node is already Free; DeallocateNode returns early if no
                // reserved path still holds it.
                if (value == State.Free)
                {
                    interlocking.DeallocateNode(this);
                }

                allocationState = value;

                if (GetBoardNode() != null)
                {
                    GetBoardNode().Refresh();
                }
            }
        }

        public abstract float Length { get; }
        public abstract HashSet<Node> GetNeighbours();
        public abstract HashSet<Node> GetDirections(Node from);
        public abstract Board.Highlightable GetBoardNode();
        public abstract Node GetNextInPath(Node from);

        public abstract void AddEast(Node node);
        public abstract void RemoveEast(Node node);

        public abstract Node GetNext(RailroadDirection direction);

        public List<Node> NodesAhead(float offset, float distance, RailroadDirection direction)
        {
            return SegmentsAhead(offset, distance, direction).Select(segment => segment.Node).ToList();
        }

        /// <summary>
        /// Walks ahead from this node in the given direction. The first offset metres are skipped,
        /// then segments are collected until the distance is used up. Example: offset 300 on a 1000
        /// m node and distance 700 or more give one 700 m segment. Nodes fully inside the offset
        /// are not returned. A null neighbour ends the walk early.
        /// </summary>
        public List<Segment> SegmentsAhead(float offset, float distance, RailroadDirection direction)
        {
            if (distance <= 0)
            {
                return new List<Segment>();
            }

            Node fromNode = null;
            Node currentNode = this;

            var result = new List<Segment>();

            float leftOffset = offset;
            float leftDistance = distance;

            while (currentNode != null && leftDistance > 0)
            {
                float segmentLength;

                float nodeLength = currentNode.Length;

                if (leftOffset > 0)
                {
                    // If the offset ends exactly at a node's end, the else branch runs. For
                    // example, offset 1000 on a 1000 m node gives a zero-length segment for that
                    // node.
                    if (nodeLength < leftOffset)
                    {
                        leftOffset -= nodeLength;
                        segmentLength = 0;
                    }
                    else
                    {
                        segmentLength = Math.Min(leftDistance, nodeLength - leftOffset);
                        leftOffset = 0;
                    }
                }
                else
                {
                    segmentLength = Math.Min(leftDistance, nodeLength);
                }

                leftDistance -= segmentLength;

                // The first step has no previous node, so it uses the direction; later steps
                // continue from the node just left.
                Node nextNode = (fromNode == null) ? currentNode.GetNext(direction) : currentNode.GetNextInPath(fromNode);

                if (leftOffset == 0)
                {
                    result.Add(new Segment(currentNode, segmentLength));
                }

                fromNode = currentNode;
                currentNode = nextNode;
            }

            return result;
        }

        protected virtual void AfterReceiveTrain(Train.Train train)
        {
        }

        protected virtual void AfterReleaseTrain(Train.Train train)
        {
        }

        /// <summary>
        /// Trains is a set, so receiving the same train twice does not change the count. One train
        /// gives Occupied and more give Shunting. The hook then sees the updated set.
        /// </summary>
        public void ReceiveTrain(Train.Train train)
        {
            Trains.Add(train);

            AllocationState = (Trains.Count == 1) ? State.Occupied : State.Shunting;

            AfterReceiveTrain(train);
        }

        public void ReleaseTrain(Train.Train train)
        {
            Trains.Remove(train);

            // When the last train leaves, the node becomes Free, which releases it from any
            // reserved path.
            AllocationState = Trains.Any() ? ((Trains.Count > 1) ? State.Shunting : State.Occupied) : State.Free;

            AfterReleaseTrain(train);
        }

        public virtual bool CanEnter(Node from)
        {
            // The base check ignores from.
            return AllocationState == State.Free && Active;
        }

        public void SetName(float x, float y)
        {
            Name = $"Node:{GetType().Name}:{x}:{y}";
        }

        public void SetName(float x, float y, float xx, float yy)
        {
            Name = $"Node:{GetType().Name}:{x}:{y}-{xx}:{yy}";
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
