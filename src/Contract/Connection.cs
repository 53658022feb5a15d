/*
 * Records one route between two stations as found by the track search: the track it starts on, the
 * station track it reaches, the direction it leaves in, and the tracks it passes.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using JetBrains.Annotations;

namespace Game.Contract
{
    class Connection
    {
        [NotNull] public readonly Track Origin;
        [NotNull] public readonly Track Destination;
        public readonly RailroadDirection Direction;
        /// <summary>
        /// Count of graph nodes stepped through from the origin track, which counts as 0; the
        /// shortest route has the fewest.
        /// </summary>
        public readonly int DistanceHops;
        public readonly List<Track> Tracks;

        public Connection([NotNull] Track origin, [NotNull] Track destination, RailroadDirection direction, int distanceHops, List<Track> tracks)
        {
            if (origin == null) throw new ArgumentNullException(nameof(origin));
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            Origin = origin;
            Destination = destination;
            Direction = direction;
            DistanceHops = distanceHops;
            Tracks = tracks;
        }
    }
}
