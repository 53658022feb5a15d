/*
 * Places a train on the board, advances it each frame and builds polylines for the vehicles along
 * the tracks it occupies. Move adds the frame's travel to Train.HeadPosition. It carries any
 * leftover into the last node reached, unless a non-allocated semaphore facing the same way stops
 * the train. It then recomputes OccupiedNodes backward from the head and calls Refresh. Refresh
 * calls TrackOverlays, which groups consecutive vehicles of one type into runs and cuts each run's
 * stretch from the joined track points through ConstructTrackOverlay. The front point becomes the
 * object's position, and the overlays are shifted relative to it before TrainMesh triangulates
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Board
{
    public static class TrainMetrics
    {
        /// <summary>
        /// Shared train measures. PieceLength is the track length of one vehicle in TrackOverlays.
        /// SafetyMargin copies PieceLength only at static initialisation, so later changes to
        /// PieceLength do not reach it.
        /// </summary>
        public static float TrainHeight = 40f;
        public static float Elevation = 0.2f;
        public static float PieceLength = 40f;
        public static float SafetyMargin = TrainMetrics.PieceLength;
        public static Vector3 Elevator = new Vector3(0, TrainMetrics.Elevation, 0);
    }

    public class BoardTrain : MonoBehaviour
    {
        public global::Game.Train.Train Train;

        private TrainMesh trainMesh;
        private TextMeshPro trainText;
        private bool isHighlighted;

        public bool IsHighlighted
        {
            get { return this.isHighlighted; }
            set
            {
                // UnityEngine.Object's Equals(null) is true for a destroyed object, so setting the
                // flag after destruction does nothing instead of refreshing a dead mesh.
                if (this.Equals(null))
                {
                    return;
                }
                this.isHighlighted = value;
                this.Refresh();
            }
        }

        private void Awake()
        {
            this.trainMesh = this.GetComponentInChildren<TrainMesh>();
            this.trainText = this.GetComponentInChildren<TextMeshPro>();
        }

        public void Refresh()
        {
            // Overlays come back in world coordinates; with no position the object goes to the
            // origin, where those coordinates are already correct relative to it.
            var overlays = this.TrackOverlays();
            var trainPosition = this.DeterminePosition(overlays);

            if (!trainPosition.HasValue)
            {
                this.transform.position = Vector3.zero;
            }
            else
            {
                this.transform.position = trainPosition.Value;
                foreach (var overlay in overlays)
                {
                    overlay.TransformRelativeTo(trainPosition.Value);
                }
            }

            var trainBounds = trainMesh.Triangulate(overlays, this.IsHighlighted);
            Vector3 textPostition;
            // The label is anchored at the top of the train's bounds, on the maximum-x corner for
            // East and the minimum-x corner for West, with its alignment matched.
            if (this.Train.Direction == RailroadDirection.West)
            {
                this.trainText.alignment = TextAlignmentOptions.BottomLeft;
                textPostition = trainBounds.center + trainBounds.extents;
                textPostition.x = trainBounds.center.x - trainBounds.extents.x;
            }
            else
            {
                this.trainText.alignment = TextAlignmentOptions.BottomRight;
                textPostition = trainBounds.center + trainBounds.extents;
            }
            if (this.Train.Head is AutoBlock)
            {
                this.trainText.GetComponent<Renderer>().enabled = false;
            }
            else
            {
                this.trainText.GetComponent<Renderer>().enabled = true;
            }
            // The arrow is placed on the side of the reporting number that matches the travel
            // direction.
            if (this.Train.Direction == RailroadDirection.East)
            {
                this.trainText.text = this.Train.Schedule.ReportingNumber + " >";
            }
            else
            {
                this.trainText.text = "< " + this.Train.Schedule.ReportingNumber;
            }
            this.trainText.transform.localPosition = textPostition;
        }

        private Vector3? DeterminePosition(List<TrackOverlay> trackOverlays)
        {
            Vector3? position = null;
            // Runs are listed from the head, so the front is in the first overlay: heading East it is
            // the last point, because overlays built westward are reversed; heading West the first.
            var frontTrackOverlay = trackOverlays.FirstOrDefault();
            if (frontTrackOverlay != null && frontTrackOverlay.Overlay.Any())
            {
                position = this.Train.Direction == RailroadDirection.East ? frontTrackOverlay.Overlay.LastOrDefault() : frontTrackOverlay.Overlay.FirstOrDefault();
            }
            return position;
        }

        public void Move()
        {
            this.Train.Move();
            // Step length is velocity times the frame's time delta, for example 20 × 0.05 = 1
            // unit.
            var stepLength = this.Train.CurrentVelocity * Time.TimeController.GetTimeDelta();
            this.Move(stepLength);
        }

        public void Move(float stepLength)
        {
            var head = this.Train.Head;
            var railroadNodes = head.NodesAhead(this.Train.HeadPosition, stepLength, this.Train.Direction).ToList();
            // No nodes ahead means the train neither moves nor refreshes this frame.
            if (!railroadNodes.Any())
            {
                return;
            }
            var nodeToCheck = railroadNodes[railroadNodes.Count - 1];

            var tracks = railroadNodes.OfType<Track>();
            // More than two tracks means the step passed over a whole track; this is only logged,
            // and the move still goes ahead.
            if (tracks.Count() > 2)
            {
                Debug.Log("Frame step too long - skipped");
            }

            // A single node means the step stays within the current head, so only the offset grows
            // and an AutoBlock head is told the new position.
            if (railroadNodes.Count == 1)
            {
                this.Train.HeadPosition += stepLength;
                var block = head as AutoBlock;
                if (block != null)
                {
                    block.UpdateTrainPosition(this.Train);
                }
            }
            else
            {
                // A semaphore ahead facing the travel direction and not Allocated halts the train
                // at once: velocity becomes zero, the event fires, and position and occupied nodes
                // stay as they were.
                var stopHere = railroadNodes.OfType<Semaphore>().Any(
                    semaphore => semaphore.Direction == this.Train.Direction && semaphore.AllocationState != global::Game.Railroad.Node.State.Allocated);
                if (stopHere)
                {
                    this.Train.CurrentVelocity = 0f;
                    EventManager.TriggerEvent("trainStoppedAtSemaphore", this.Train);
                    return;
                }

                // Carries the leftover step into the last node reached. With a head length of 100,
                // a position of 95 and a step of 8, the new position is 8 − 5 = 3.
                this.Train.HeadPosition = stepLength - (head.Length - this.Train.HeadPosition);
                head = nodeToCheck;
            }

            // The occupied-node search runs backward, so the head position is converted to the
            // distance from the node's far end before Train.Lenght is covered in the opposite
            // direction.
            var newNodePositionToCheck = head.Length - this.Train.HeadPosition;
            this.Train.OccupiedNodes = head.NodesAhead(newNodePositionToCheck, this.Train.Lenght, this.Train.Direction.Opposite());
            this.Refresh();
        }

        public List<TrackOverlay> TrackOverlays()
        {
            if (this.Train == null || this.Train.OccupiedNodes == null)
            {
                return new List<TrackOverlay>();
            }
            var direction = this.Train.Direction.Opposite();
            // Distance from the head node's end in the backward direction, matching the conversion
            // made in Move.
            var positionOnTrack = this.Train.OccupiedNodes[0].Length - this.Train.HeadPosition;

            var trackOverlays = new List<TrackOverlay>();
            var vehicles = new List<Vehicle>(this.Train.Vehicles);
            // Reverses a copy when heading East, leaving Train.Vehicles untouched; runs are then
            // laid out backward from the head in list order.
            if (this.Train.Direction == RailroadDirection.East)
            {
                vehicles.Reverse();
            }
            var vehicleCount = 0;
            for (var i = 0; i < vehicles.Count; i++)
            {
                vehicleCount++;
                // A run closes at the last vehicle or when the next vehicle's type differs. With
                // Loco, Car, Car, a start of 10 and PieceLength 40, the Loco run is offset 10 and
                // length 40, and the Car run is offset 10 + 1 × 40 = 50 and length 80.
                if (i == vehicles.Count - 1 || vehicles[i].GetType() != vehicles[i + 1].GetType())
                {
                    var vehicleNodeOffset = positionOnTrack + (i - vehicleCount + 1) * TrainMetrics.PieceLength;
                    var lenght = vehicleCount * TrainMetrics.PieceLength;
                    var overlay = this.ConstructTrackOverlay(this.Train.OccupiedNodes, vehicleNodeOffset, lenght, direction);
                    if (overlay != null)
                    {
                        // Runs that yield no drawable points are left out, so the list can hold
                        // fewer entries than there are runs.
                        trackOverlays.Add(new TrackOverlay(vehicles[i], overlay));
                    }
                    vehicleCount = 0;
                }
            }
            return trackOverlays;
        }

        /// <summary>
        /// Destroys the mesh component, the model Train and this train's GameObject.
        /// </summary>
        public void Clear()
        {
            Destroy(this.trainMesh);
            Destroy(this.Train);
            Destroy(this.gameObject);
        }

        private List<Vector3> ConstructTrackOverlay(List<Node> nodesToOverlay, float offset, float length, RailroadDirection overlayDirection)
        {
            // Autoblock and sink heads have no drawable points. The part of the run lying on them
            // is cut from the length, a run starting past them keeps the rest of its offset, and
            // drawing starts at the next node. A run that lies wholly on them returns null.
            if (nodesToOverlay.First() is AutoBlock || nodesToOverlay.First() is Sink)
            {
                // With a head length of 30 and an offset of 10, 20 lies on the head: the length
                // drops by 20 and the offset becomes 0. With an offset of 50 nothing lies on the
                // head, and the offset becomes 20.
                var onHead = Mathf.Max(nodesToOverlay.First().Length - offset, 0);
                length -= onHead;
                offset -= nodesToOverlay.First().Length - onHead;
                nodesToOverlay = nodesToOverlay.GetRange(1, nodesToOverlay.Count - 1);
                // A run ending exactly at the head's end continues with a length of 0.
                if (length < 0)
                {
                    return null;
                }
            }

            var colloectedLength = offset;
            var metersToCollect = length;

            // Joined in overlayDirection, so the offset and length are measured from the head
            // walking backward; null means no Track nodes are left to draw on.
            var trackPoints = BoardTrack.JoinedTrackPoints(nodesToOverlay, overlayDirection);
            if (trackPoints == null)
            {
                return null;
            }

            var overlay = new List<Vector3>();
            var overlaySnapHasStarted = false;
            for (var i = 1; i < trackPoints.Count; i++)
            {
                var currentPoint = trackPoints[i - 1];
                var nextPoint = trackPoints[i];
                var distance = (nextPoint - currentPoint).magnitude;

                // The first phase consumes the offset segment by segment until the start point is
                // found. Once started, the same segment's remainder counts toward the length; an
                // offset ending on the segment's end leaves none, so counting starts on the next.
                if (!overlaySnapHasStarted)
                {
                    if (colloectedLength == distance)
                    {
                        overlay.Add(nextPoint);
                        overlaySnapHasStarted = true;
                        continue;
                    }
                    if (colloectedLength < distance)
                    {
                        var snapStart = Vector3.MoveTowards(currentPoint, nextPoint, colloectedLength);
                        overlay.Add(snapStart);
                        overlaySnapHasStarted = true;
                        currentPoint = snapStart;
                        distance = (nextPoint - currentPoint).magnitude;
                    }
                    colloectedLength -= distance;
                }

                if (overlaySnapHasStarted)
                {
                    // With segments 5 and 6, an offset of 3 and a length of 4, drawing starts 3
                    // into the first segment. The remaining 2 is collected, then the run ends 2
                    // into the second segment, giving three points. An offset past the end gives
                    // an empty list; a length past the end stops at the last point.
                    if (metersToCollect == distance)
                    {
                        overlay.Add(nextPoint);
                        break;
                    }
                    if (metersToCollect < distance)
                    {
                        var snapEnd = Vector3.MoveTowards(currentPoint, nextPoint, metersToCollect);
                        overlay.Add(snapEnd);
                        break;
                    }
                    overlay.Add(nextPoint);
                    metersToCollect -= distance;

                }
            }
            // For West, JoinedTrackPoints reversed every track's points, so reversing again gives
            // each overlay the same point order whatever the walk direction.
            if (overlayDirection == RailroadDirection.West)
            {
                overlay.Reverse();
            }
            overlay = overlay.Select(vector3 => vector3 + TrainMetrics.Elevator).ToList();
            return overlay;
        }

        /// <summary>
        /// One run of same-type vehicles: Prototype is the run's last vehicle in list order, and
        /// Overlay is its polyline, which is changed in place.
        /// </summary>
        public class TrackOverlay
        {
            [NotNull]
            public readonly Vehicle Prototype;
            [NotNull]
            public readonly List<Vector3> Overlay;

            public TrackOverlay([NotNull] Vehicle prototype, [NotNull] List<Vector3> overlay)
            {
                if (prototype == null)
                {
                    throw new System.ArgumentNullException("prototype");
                }

                if (overlay == null)
                {
                    throw new System.ArgumentNullException("overlay");
                }

                this.Prototype = prototype;
                this.Overlay = overlay;
            }

            /// <summary>
            /// Shifts the points in place, so a second call would shift them again; Refresh calls
            /// it once on freshly built overlays.
            /// </summary>
            public void TransformRelativeTo(Vector3 position)
            {
                for (var i = 0; i < this.Overlay.Count; i++)
                {
                    this.Overlay[i] = this.Overlay[i] - position;
                }
            }
        }
    }
}
