/*
 * Maps grid points to Endpoint records so that nodes placed at the same point can find one another
 * while a board is built. Register calls create the record on first use. A semaphore, sink or
 * switch can be set only once per point, but any number of tracks or autoblocks can be appended.
 * Nodes flattens every record into one set.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Game.Railroad;
using System;

namespace Game.Board
{
    public class EndpointRegistry
    {
        /// <summary>
        /// Keys compare by Vector2 equality, so a lookup needs exactly the same coordinates,
        /// including half-grid points such as (4.5, 1.5).
        /// </summary>
        private Dictionary<Vector2, Endpoint> endpoints = new Dictionary<Vector2, Endpoint>();

        /// <summary>
        /// Builds a new set on every read, so a node reachable from more than one endpoint appears
        /// once and null track entries are skipped.
        /// </summary>
        internal HashSet<Node> Nodes
        {
            get
            {
                var result = new HashSet<Node>();
                foreach (var endpoint in endpoints.Values)
                {
                    if (endpoint.Semaphore != null)
                    {
                        result.Add(endpoint.Semaphore);
                    }
                    if (endpoint.Sink != null)
                    {
                        result.Add(endpoint.Sink);
                    }
                    if (endpoint.Switch != null)
                    {
                        result.Add(endpoint.Switch);
                    }
                    endpoint.WesternTracks.Where(node => node != null).ForEach(node => result.Add(node));
                }
                return result;
            }

        }


        /// <summary>
        /// Appends rather than replaces, so several tracks can end at one point; switches later
        /// connect them in this registration order.
        /// </summary>
        internal void RegisterTrack(Vector2 end, Track track)
        {
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.WesternTracks.Add(track);
        }

        internal void RegisterAutoBlock(Vector2 end, AutoBlock autoBlock)
        {
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.WesternTracks.Add(autoBlock);
        }

        /// <summary>
        /// A second semaphore at the same point is rejected with ArgumentException; the sink and
        /// switch methods below follow the same rule.
        /// </summary>
        internal void RegisterSemaphore(Vector2 point, Semaphore semaphore)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Semaphore != null)
            {
                throw new ArgumentException("semaphore already set at point: " + point);
            }
            endpoint.Semaphore = semaphore;
        }

        internal void RegisterSink(Vector2 point, Sink sink)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Sink != null)
            {
                throw new ArgumentException("sink already set at point:" + point);
            }

            endpoint.Sink = sink;

        }

        internal void RegisterSwitch(Vector2 point, Switch swich)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Switch != null)
            {
                throw new ArgumentException("switch already set there at point: " + point);
            }

            endpoint.Switch = swich;
        }

        /// <summary>
        /// Drops the whole record for that exact point, including its registered tracks.
        /// </summary>
        internal void RemoveEndpoint(Vector2 point)
        {
            endpoints.Remove(point);
        }

        public Endpoint GetOrCreateEndpoint(Vector2 point)
        {
            if (!endpoints.ContainsKey(point))
            {
                endpoints[point] = new Endpoint();
            }

            return endpoints[point];
        }

        /// <summary>
        /// Unlike GetOrCreateEndpoint, a miss returns null and leaves the registry unchanged.
        /// </summary>
        [CanBeNull]
        public Endpoint GetEndpoint(Vector2 point)
        {
            if (!endpoints.ContainsKey(point))
            {
                return null;
            }

            return endpoints[point];
        }
    }
}
