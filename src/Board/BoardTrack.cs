/*
 * Keeps one railroad track's board object in line with its model Track and its highlight state.
 * InitTrack stores the grid points and sums the scaled segment lengths. TrackPoints rescales those
 * points into a new list on every read. The highlight and hover methods set State and then call
 * Refresh, which rebuilds the mesh through TrackMesh.Triangulate, shows or hides the platform
 * label and sets the object's height. PositionOnTrack and the static JoinedTrackPoints walk the
 * scaled points eastward or reversed for West. JoinedTrackPoints reads each Track's BoardTrack, so
 * InitTrack must have run on every board track it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Board
{
    [SelectionBase]
    public class BoardTrack : Pool.PooledObject, Highlightable
    {
        /// <summary>
        /// Model track that Refresh reads for station, activity and allocation state; it is
        /// assigned from outside and must be set before the first Refresh.
        /// </summary>
        public Track Track;
        private TrackMesh trackMesh;
        private TextMeshPro platformText;
        private Colors colors;

        /// <summary>
        /// Caches the child mesh and label and the scene's Colors; Refresh dereferences all three,
        /// so it cannot run before Awake.
        /// </summary>
        private void Awake()
        {
            trackMesh = GetComponentInChildren<TrackMesh>();
            platformText = GetComponentInChildren<TextMeshPro>();
            colors = FindObjectOfType<Colors>();
        }

        public float Length { get; private set; }

        public VisualState State { get; private set; }

        public List<Vector2> GridTrackPoints { get; private set; }

        /// <summary>
        /// Rebuilt from GridTrackPoints on each access, so repeated reads in Refresh and
        /// GetPosition each allocate and scale again.
        /// </summary>
        public List<Vector3> TrackPoints
        {
            get
            {
                return GridTrackPoints.Select(vector2 => GameBoard.ScalePoint(vector2, 0f)).ToList();
            }
        }

        /// <summary>
        /// Example with scaled points (0,0,0), (3,0,4) and (3,0,10): Skip(1) pairs each point with
        /// its predecessor at idx, giving 5 + 6 = 11.
        /// </summary>
        public void InitTrack(List<Vector2> trackPoints)
        {
            GridTrackPoints = trackPoints;

            var scaledPoints = trackPoints.Select(vector2 => GameBoard.ScalePoint(vector2, 0f)).ToList();
            // Aggregate without a seed throws on an empty sequence, so zero or one point takes the
            // branch that sets the length to 0.
            if (scaledPoints.Count > 1)
            {
                Length = scaledPoints.Skip(1).Select((p2, idx) => (p2 - scaledPoints[idx]).magnitude).Aggregate((a, b) => a + b);
            }
            else
            {
                Length = 0;
            }
        }

        public void Refresh()
        {
            // Only a station track with a positive number gets a visible label; every other track
            // hides it and is triangulated without label bounds.
            if (Track.Station != null && Track.StationNumber > 0)
            {
                platformText.GetComponent<Renderer>().enabled = true;
                platformText.SetText(Track.StationNumber.ToString());
                // The label sits at the middle of the first segment, so a bent track is rejected,
                // but only after the label has already been enabled and its text set.
                if (TrackPoints.Count > 2)
                {
                    throw new InvalidOperationException("Station can be only on stright track with two points.");
                }
                var middlePoint = Vector3.Lerp(TrackPoints[0], TrackPoints[1], 0.5f);
                middlePoint.y = 0.1f;
                platformText.transform.position = middlePoint;
                // Forces TextMeshPro to rebuild now, so the renderer bounds passed to Triangulate
                // match the new number.
                platformText.ForceMeshUpdate();
                trackMesh.Triangulate(this, platformText.GetComponent<Renderer>().bounds);
                Color newColor;
                // HighlightedForBuy takes precedence over the active and inactive colours.
                if (State == VisualState.HighlightedForBuy)
                {
                    newColor = colors.PossibleBuildColor;
                }
                else if (Track.Active)
                {
                    newColor = colors.DefaultColor;
                }
                else
                {
                    newColor = colors.NonActiveColor;
                }
                platformText.color = newColor;
            }
            else
            {
                platformText.GetComponent<Renderer>().enabled = false;
                trackMesh.Triangulate(this);
            }
            // Checks run in order, so an inactive track that is allocated, occupied or shunting is
            // raised to 0.05 rather than lowered to -0.1.
            if (State == VisualState.HighlightedForBuy || State == VisualState.HighlightedForRouteDestination)
            {
                setElevation(0.1f);
            }
            else if (State == VisualState.PossibleToBuy
                || State == VisualState.PossibleRouteDestination
                || Track.AllocationState == Node.State.Allocated
                || Track.AllocationState == Node.State.Occupied
                || Track.AllocationState == Node.State.Shunting)
            {
                setElevation(0.05f);
            }
            else if (!Track.Active)
            {
                setElevation(-0.1f);
            }
            else
            {
                setElevation(0);
            }
        }

        private void setElevation(float elevation)
        {
            var position = transform.localPosition;
            position.y = elevation;
            transform.localPosition = position;
        }

        /// <summary>
        /// HighlightedForBuy does not count as highlighted here.
        /// </summary>
        public bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        /// <summary>
        /// Straight-line midpoint between the first and last point, not the midpoint along a bent
        /// path.
        /// </summary>
        public Vector3 GetPosition()
        {
            return Vector3.Lerp(TrackPoints[0], TrackPoints.Last(), 0.5f);
        }

        public void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute()
        {
            // Returning early stops a track that is under the mouse from dropping its highlight
            // when possible destinations are marked again.
            if(State == VisualState.HighlightedForRouteDestination || State == VisualState.PossibleRouteDestination)
            {
                return;
            }
            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public void HighlightForRoute()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForBuild()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        /// <summary>
        /// Hover raises a possible route destination only on an active track; a possible purchase
        /// is raised regardless of activity.
        /// </summary>
        private void OnMouseEnter()
        {
            if (Track.Active && State == VisualState.PossibleRouteDestination)
            {
                HighlightForRoute();
            }
            else if (State == VisualState.PossibleToBuy)
            {
                HighlightForBuild();
            }
        }

        private void OnMouseExit()
        {
            // Leaving a route highlight sets the state directly instead of calling
            // PossibleToRoute, whose early return would keep the highlight.
            if (State == VisualState.HighlightedForRouteDestination)
            {
                State = VisualState.PossibleRouteDestination;
                Refresh();
            }
            else if (State == VisualState.HighlightedForBuy)
            {
                PossibleToBuy();
            }
        }

        public void Select()
        {
        }

        /// <summary>
        /// Walks the segments, subtracting each length from offset. With segments 5 and 6 and an
        /// offset of 8, the first leaves 3, giving the point 3 along the second. An offset of 12
        /// walks past both and returns Overflow 1 with no Position.
        /// </summary>
        public PositionOnTrack PositionOnTrack(float offset, RailroadDirection direction)
        {
            var trackPoints = new List<Vector3>(TrackPoints);
            if (direction == RailroadDirection.West)
            {
                trackPoints.Reverse();
            }
            for (var i = 1; i < trackPoints.Count; ++i)
            {
                var currentPoint = trackPoints[i - 1];
                var nextPoint = trackPoints[i];
                var distance = (nextPoint - currentPoint).magnitude;
                if (offset == distance)
                {
                    return new PositionOnTrack(nextPoint, null);
                }
                if (offset < distance)
                {
                    return new PositionOnTrack(Vector3.MoveTowards(currentPoint, nextPoint, offset), null);
                }
                offset -= distance;
            }
            return new PositionOnTrack(null, offset);
        }

        /// <summary>
        /// Returns this board object to the pool and destroys the model Track as well.
        /// </summary>
        public void Clear()
        {
            ReturnToPool();
            Destroy(Track);
        }

        public static List<Vector3> JoinedTrackPoints(List<Node> trackNodes, RailroadDirection direction)
        {
            // Non-Track nodes are dropped, and null is returned when no track remains.
            var tracks = trackNodes.OfType<Track>().ToList();
            if (!tracks.Any())
            {
                return null;
            }
            var joinedTrackPoints = new List<Vector3>(CorrectOrderTrackPoints(direction, tracks[0]));
            for (var i = 1; i < tracks.Count; i++)
            {
                var trackPoints = CorrectOrderTrackPoints(direction, tracks[i]);

                // Each next track must begin where the joined list ends; Unity's Vector3
                // inequality tolerates tiny float differences. The shared point is then added once
                // through Skip(1).
                if (joinedTrackPoints[joinedTrackPoints.Count - 1] != trackPoints[0])
                {
                    throw new ArgumentException("trackNodes do not chain");
                }
                joinedTrackPoints.AddRange(trackPoints.Skip(1));
            }
            return joinedTrackPoints;
        }

        private static List<Vector3> CorrectOrderTrackPoints(RailroadDirection direction, Track track)
        {
            var trackPoints = new List<Vector3>(track.BoardTrack.TrackPoints);
            if (direction == RailroadDirection.West)
            {
                trackPoints.Reverse();
            }
            return trackPoints;
        }
    }

    /// <summary>
    /// Result of BoardTrack.PositionOnTrack: either Position is set for a point within the track,
    /// or Overflow holds the distance left past its end.
    /// </summary>
    public class PositionOnTrack
    {
        public readonly Vector3? Position;
        public readonly float? Overflow;

        public PositionOnTrack(Vector3? position, float? overflow)
        {
            Position = position;
            Overflow = overflow;
        }
    }
}
