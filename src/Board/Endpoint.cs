/*
 * Holds what is attached to one grid point: at most one semaphore, sink and switch, plus the
 * tracks and autoblocks registered as ending there.
 */
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class Endpoint
    {
        public Semaphore Semaphore;
        public Sink Sink;
        public Switch Switch;
        public readonly List<Node> WesternTracks = new List<Node>(2);

        public override string ToString()
        {
            return string.Format("Endpoint with {0}",
                Semaphore != null ? "SEMAPHORE" :
                Switch != null ? "SWITCH" :
                Sink != null ? "SINK" : "UNDEF");
        }
    }
}
