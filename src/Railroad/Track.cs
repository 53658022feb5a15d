/*
 * Represents a track section between one west and one east node, with its length taken from its
 * board track. It can belong to a station platform. After each train enters or leaves, it keeps a
 * Shunting object only while its allocation state is Shunting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class Track : Node
    {
        public BoardTrack BoardTrack;

        public Node West;

        public Node East;

        public Station Station { get; private set; }

        public int StationNumber { get; private set; }

        public Shunting Shunting { get; private set; }

        public override float Length => BoardTrack.Length;

        /// <summary>
        /// Guarded by the board track, so a second call once one is set throws; links itself as the
        /// west node's east neighbour and ties the board track back to it.
        /// </summary>
        public void InitTrack(Node west, BoardTrack boardTrack)
        {
            if (BoardTrack != null)
                throw new Exception("Track already intialized.");

            West = west;
            if (west != null)
                west.AddEast(this);

            BoardTrack = boardTrack;
            if (boardTrack != null)
                boardTrack.Track = this;
        }

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(new List<Node> { East, West }.Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from)
        {
            if (from == null)
                throw new ArgumentNullException();

            // An unknown from still yields a set holding null, so GetNextInPath returns null for
            // it.
            var direction = from == East ? West : from == West ? East : null;
            return new HashSet<Node> { direction };
        }

        public override Highlightable GetBoardNode()
        {
            return BoardTrack;
        }

        public override Node GetNextInPath(Node from)
        {
            return GetDirections(from).SingleOrDefault();
        }

        public override void AddEast(Node node)
        {
            if (East != null) throw new InvalidOperationException("Already set");
            East = node;
        }

        public override void RemoveEast(Node node)
        {
            East = null;
        }

        public override Node GetNext(RailroadDirection forwardDirection)
        {
            return forwardDirection == RailroadDirection.East ? East : West;
        }

        protected override void AfterReceiveTrain(Game.Train.Train train)
        {
            UpdateShunting();
        }

        protected override void AfterReleaseTrain(Game.Train.Train train)
        {
            UpdateShunting();
        }

        /// <summary>
        /// Creates a Shunting only when none exists, so an existing one is kept while the state
        /// stays Shunting, and drops it once the state changes.
        /// </summary>
        public void UpdateShunting()
        {
            if (AllocationState == State.Shunting && Shunting == null)
            {
                Shunting = new Shunting(this);
            }

            if (AllocationState != State.Shunting && Shunting != null)
            {
                Shunting = null;
            }
        }

        /// <summary>
        /// Marks this track and both neighbours inactive and redraws the board track; West and East
        /// must be set, since both are dereferenced.
        /// </summary>
        public void SetStation(Station station, int platformNumber)
        {
            StationNumber = platformNumber;
            this.Station = station;
            Active = false;
            West.Active = false;
            East.Active = false;
            BoardTrack.Refresh();
        }
    }
}
