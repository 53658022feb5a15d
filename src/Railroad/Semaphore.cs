/*
 * Models a signal as a zero-length node between one west and one east neighbour, facing East or
 * West. Trains pass straight through it, and it acts only on traffic entering from the side
 * opposite its facing. PathToNextSemaphore walks onward from the signal with GetNextInPath to
 * collect the block it guards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class Semaphore : Node
    {
        public Node East;

        public bool IsActing = true;

        public Node West;

        private RailroadDirection direction;

        public bool IsShunting;

        public BoardSemaphore BoardSemaphore;

        public RailroadDirection Direction {
            get => direction;
            set
            {
                direction = value;
                if (BoardSemaphore != null)
                    BoardSemaphore.UpdateDirection();
            }
        }

        public override float Length => 0;

        public override State AllocationState {
            set
            {
                // Releasing the semaphore back to Free always makes it acting again.
                if (value == State.Free)
                    IsActing = true;

                base.AllocationState = value;
            }
        }

        /// <summary>
        /// Links this semaphore after its west neighbour, which records it as its east node, and
        /// ties it to the board signal both ways. Direction is set last, so the board update
        /// already sees the linked semaphore.
        /// </summary>
        public void InitSemaphore(Node west, RailroadDirection direction, bool isShunting, BoardSemaphore boardSemaphore)
        {
            if (BoardSemaphore != null)
                throw new Exception("Sempahore already initialized.");

            West = west;
            IsShunting = isShunting;
            BoardSemaphore = boardSemaphore;
            if (west != null)
                west.AddEast(this);
            if (boardSemaphore != null)
                boardSemaphore.Semaphore = this;

            Direction = direction;
        }

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(new List<Node> { East, West }.Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
                throw new ArgumentNullException();

            // A train coming from one end leaves by the other; a node that is neither end gets an
            // empty set, so GetNextInPath returns null.
            var direction = from == East ? West : from == West ? East : null;
            return direction == null ? new HashSet<Node>() : new HashSet<Node> { direction };
        }

        public override Highlightable GetBoardNode()
        {
            return BoardSemaphore;
        }

        public override Node GetNextInPath(Node from)
        {
            return GetDirections(from).SingleOrDefault();
        }

        /// <summary>
        /// An East-facing signal acts on trains arriving from its West neighbour, and a West-facing
        /// one on trains from East.
        /// </summary>
        public bool IsActingFrom(Node node)
        {
            return Direction == RailroadDirection.East && West == node
                   || Direction == RailroadDirection.West && East == node;
        }

        /// <summary>
        /// Collects this semaphore and each following node in its facing direction, stopping before
        /// the next semaphore facing the same way or where the path ends. For example, an
        /// East-facing S1, a track, a switch and an East-facing S2 give [S1, track, switch]; a
        /// West-facing semaphore in between is passed.
        /// </summary>
        public List<Node> PathToNextSemaphore()
        {
            var enterNode = Direction == RailroadDirection.East ? West : East;
            Node iter = this;
            var path = new List<Node>();
            while (true)
            {
                var next = iter.GetNextInPath(enterNode);
                path.Add(iter);
                if (next == null || (next is Semaphore semaphore && semaphore.Direction == Direction))
                    return path;
                enterNode = iter;
                iter = next;
            }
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

        public override Node GetNext(RailroadDirection direction)
        {
            return direction == RailroadDirection.East ? East : West;
        }
    }
}
