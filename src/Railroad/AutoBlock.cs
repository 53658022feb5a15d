/*
 * Models a stretch of line split into fixed 1000 m blocks and records which block holds each
 * train's head and tail. InitAutoBlock links it east of a western node and to its board node.
 * UpdateTrainPosition is called as a train moves and rewrites that train's marks. CanEnter admits
 * a train only when the entry-end block is empty and any trains already inside run the same way.
 * ShallStop lets a train ask whether the block it is about to enter is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class AutoBlock : Node
    {
        /// <summary>
        /// Length is this value times BlocksCount; for example, 3 blocks give 3000 m.
        /// </summary>
        private const float BlockLength = 1000; // The length of block in meters
        public BoardAutoBlock BoardAutoBlock;
        /// <summary>
        /// Set from the last received train; IsApplicableDirection reads it only while Trains is
        /// not empty.
        /// </summary>
        public RailroadDirection Direction;

        public AutoBlock()
        {
        }

        public Node West { get; private set; }
        public Node East { get; private set; }
        public int BlocksCount { get; private set; }

        public override float Length
        {
            get { return BlockLength * BlocksCount; }
        }

        /// <summary>
        /// Keys run from 0 to BlocksCount - 1, with 0 at the western end. A value is the train
        /// whose head or tail block that is, or null. Only the head and tail blocks are marked.
        /// </summary>
        public Dictionary<int, Train.Train> TrainInBlock { get; private set; }

        /// <summary>
        /// The guard trips only if an earlier call passed a non-null board node. blocksCount must
        /// be at least 1, since CanEnter and AfterReleaseTrain index BlocksCount - 1.
        /// </summary>
        public void InitAutoBlock(Node westernNode, BoardAutoBlock boardAutoBlock, int blocksCount)
        {
            if (BoardAutoBlock != null)
            {
                throw new Exception("AutoBlock already initialized.");
            }

            // Each key is filled with null up front so later indexer reads never hit a missing
            // key.
            TrainInBlock = new Dictionary<int, Train.Train>();
            for (int i = 0; i < blocksCount; i++)
            {
                TrainInBlock.Add(i, null);
            }

            // 200 km/h converted to m/s, about 55.6.
            MaxSpeed = 200 / 3.6f;

            West = westernNode;
            BoardAutoBlock = boardAutoBlock;
            BlocksCount = blocksCount;

            if (westernNode != null)
            {
                westernNode.AddEast(this);
            }

            if (boardAutoBlock != null)
            {
                boardAutoBlock.AutoBlock = this;
            }
        }

        public override HashSet<Node> GetNeighbours()
        {
            var nodes = new List<Node> {East, West};
            return new HashSet<Node>(nodes.Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
            {
                throw new ArgumentNullException();
            }
            // Any node other than East or West gives a set holding only null, so GetNextInPath
            // returns null for it.
            Node to = (from == East) ? West : ((from == West) ? East : null);
            return new HashSet<Node> { to };
        }

        public override Highlightable GetBoardNode()
        {
            return BoardAutoBlock;
        }

        public override Node GetNextInPath(Node from)
        {
            return GetDirections(from).SingleOrDefault();
        }

        public override void AddEast(Node node)
        {
            if (East != null)
            {
                throw new InvalidOperationException("Already set");
            }

            East = node;
            East.Active = true;
        }

        /// <summary>
        /// East is cleared whatever node is passed.
        /// </summary>
        public override void RemoveEast(Node node)
        {
            East = null;
        }

        public override Node GetNext(RailroadDirection direction)
        {
            return direction == RailroadDirection.East ? East : West;
        }

        /// <summary>
        /// HeadPosition counts metres from the end where the train entered. Example with 3 blocks:
        /// an eastbound train with head 2500 and length 700 has its tail at 1800, so blocks 2 and 1
        /// are marked. Old marks are cleared before new ones are set, so none survive from the last
        /// update.
        /// </summary>
        public void UpdateTrainPosition(Train.Train train)
        {
            int headIndex = GetBlockIndex(train.HeadPosition, train.Direction);
            float tailPosition = train.HeadPosition - train.Lenght;
            if (tailPosition < 0)
            {
                tailPosition = 0;
            }

            int tailIndex = GetBlockIndex(tailPosition, train.Direction);

            // clear old positions
            TrainInBlock
                .Where(pair => pair.Value == train)
                .Select(pair => pair.Key)
                .ToList()
                .ForEach(i => TrainInBlock[i] = null);

            // set new positions
            TrainInBlock[headIndex] = train;
            TrainInBlock[tailIndex] = train;

            GetBoardNode().Refresh();
        }

        private int GetBlockIndex(float position, RailroadDirection trainDirection)
        {
            // A cast truncates, and positions past the end clamp to the last block. The West case
            // mirrors the index: with 3 blocks, position 200 gives 0 and then 2.
            int index = (int) (position / BlockLength);
            if (index >= BlocksCount)
            {
                index = BlocksCount - 1;
            }

            if (trainDirection == RailroadDirection.West)
            {
                index = (BlocksCount - 1) - index;
            }

            return index;
        }

        public override bool CanEnter(Node from)
        {
            if (AllocationState == State.Allocated || !Active)
            {
                return false;
            }

            // Coming from East means heading west, so the first block is the last index. Entry
            // also needs the block to be empty and any trains inside to be heading west. Any other
            // from node is refused.
            if (from == East && IsApplicableDirection(RailroadDirection.West) && TrainInBlock[BlocksCount - 1] == null)
            {
                return true;
            }

            if (from == West && IsApplicableDirection(RailroadDirection.East) && TrainInBlock[0] == null)
            {
                return true;
            }

            return false;
        }

        protected override void AfterReceiveTrain(Train.Train train)
        {
            // ReceiveTrain adds the train before this hook runs, so a count above 1 means another
            // train is already inside.
            if (Trains.Count > 1 && Direction != train.Direction)
            {
                throw new Exception("Train in autblock in another direction.");
            }

            Direction = train.Direction;
        }

        protected override void AfterReleaseTrain(Train.Train train)
        {
            // An eastbound train leaves by the eastern block, so only that entry is cleared.
            if (train.Direction == RailroadDirection.East)
            {
                TrainInBlock[BlocksCount - 1] = null;
            }
            else
            {
                TrainInBlock[0] = null;
            }
            
            GetBoardNode().Refresh();
        }

        private bool IsApplicableDirection(RailroadDirection direction)
        {
            return Trains.Count == 0 || Direction == direction;
        }

        /// <summary>
        /// This is true only when lookAhead reaches into a different block that holds a train. With
        /// 3 blocks, eastbound, head 900 and lookAhead 200, it checks block 1. In the last block,
        /// both indexes clamp to the same value, so the result is false.
        /// </summary>
        public bool ShallStop(float headPosition, float lookAhead, RailroadDirection direction)
        {
            int from = GetBlockIndex(headPosition, direction);
            int to = GetBlockIndex(headPosition + lookAhead, direction);

            return from != to && TrainInBlock[to] != null;
        }
    }
}
