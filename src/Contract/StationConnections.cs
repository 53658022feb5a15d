/*
 * Finds every route from a station's tracks to any track of another station by breadth-first
 * search over the track graph, run once per origin track and per leaving direction. The search
 * follows only the ways GetDirections allows when coming from the previous node and never steps
 * back onto the origin station's tracks. Each time it reaches a destination track, it records a
 * Connection with the hop count and the tracks passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using JetBrains.Annotations;

namespace Game.Contract
{
    class StationConnections
    {
        internal HashSet<Connection> Connections(Station origin, Station destinationStation)
        {
            // Connection does not override equality, so the set keeps every route found.
            var connections = new HashSet<Connection>();

            foreach (var originTrack in origin.Tracks.Values)
            {
                AddConnections(connections, originTrack, destinationStation, RailroadDirection.West);
                AddConnections(connections, originTrack, destinationStation, RailroadDirection.East);
            }

            return connections;
        }

        private void AddConnections(HashSet<Connection> addTo, Track originTrack, Station destinationStation, RailroadDirection direction)
        {
            var todo = new Queue<NodeWithDistance>();
            var visited = new HashSet<Node>();

            var current = direction == RailroadDirection.West ? originTrack.West : originTrack.East;
            // A missing neighbour or a Sink on that side means no route leaves that way; the
            // origin track is the first link of the chain, at distance 0.
            if (current != null && !(current is Sink)) todo.Enqueue(new NodeWithDistance(current, new NodeWithDistance(originTrack, null)));

            while (todo.Any())
            {
                var beingVisited = todo.Dequeue();

                // Nodes are marked as visited when taken from the queue, not when queued.
                visited.Add(beingVisited.Node);
                beingVisited.Node.GetDirections(beingVisited.Previous.Node)
                    .Where(node => !visited.Contains(node))
                    .Where(node =>
                    {
                        var track = node as Track;
                        // Tracks of the origin station are never entered again, so routes cannot
                        // loop back through it.
                        return track == null || track.Station == null || track.Station != originTrack.Station;
                    })
                    .ToList()
                    .ForEach(node => todo.Enqueue(new NodeWithDistance(node, beingVisited)));

                var track1 = beingVisited.Node as Track;
                // The search goes on past a destination track, so one origin track can give
                // several connections, one per destination track reached.
                if (track1 != null && track1.Station != null && track1.Station == destinationStation)
                {
                    addTo.Add(new Connection(originTrack, track1, direction, beingVisited.Distance, ReconstructTracks(beingVisited)));
                }
            }
        }

        /// <summary>
        /// Walks the Previous chain back to the origin track, keeping only Track nodes, then
        /// reverses it so the list runs from origin to destination with both ends included.
        /// </summary>
        private static List<Track> ReconstructTracks(NodeWithDistance beingVisited)
        {
            var tracks = new List<Track>();

            var current = beingVisited;
            do
            {
                if (current.Node is Track)
                    tracks.Add((Track)current.Node);
                current = current.Previous;
            } while (current != null);

            tracks.Reverse();

            return tracks;
        }

        /// <summary>
        /// Search chain link: the node, its hop count from the origin track and the link it was
        /// reached from.
        /// </summary>
        private class NodeWithDistance
        {
            [NotNull] internal readonly Node Node;
            internal readonly int Distance;
            internal readonly NodeWithDistance Previous;

            public NodeWithDistance([NotNull] Node node, NodeWithDistance previous)
            {
                if (node == null) throw new ArgumentNullException(nameof(node));
                Node = node;
                Distance = previous == null ? 0 : previous.Distance + 1;
                Previous = previous;
            }
        }
    }
}
