/*
 * Follows the trains sharing one shunting track and decides how they must stop or couple. Each
 * query builds a TrainSpan per train, placing its occupied stretch in west-to-east track
 * coordinates, and sorts them from west to east. ShallStopBesideTrain measures the gap ahead of
 * one train, and TrainsToMerge finds the first neighbouring pair close and closing enough to
 * couple. Trains comes straight from the track, so results follow its current occupancy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;

namespace Game.Railroad
{
    public class Shunting
    {
        public static readonly float MaxSpeed = 8.33f;

        public Shunting(Track track)
        {
            Track = track;
        }

        public HashSet<Game.Train.Train> Trains => Track.Trains;

        public Track Track;

        /// <summary>
        /// Returns COLISION when the gap ahead is under the safety margin, BRAKING when it is
        /// shorter than the train's needed lookahead, otherwise NONE, including when no train is
        /// ahead. For example, a gap of 30 with a lookahead of 50 gives BRAKING, provided 30 is not
        /// under the margin.
        /// </summary>
        public StopMode ShallStopBesideTrain(Game.Train.Train runningTrain)
        {
            if (!Trains.Contains(runningTrain)) throw new NotImplementedException("runningTrain outside managed Track is not supported yet");
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train)).OrderBy(span => span.WestEnd).ToList();
            var dist = DistanceToNextTrain(runningTrain, trackAllocation);
            if (!dist.HasValue)
                return StopMode.NONE;
            if (dist < TrainMetrics.SafetyMargin)
                return StopMode.COLISION;
            if (runningTrain.NecessaryLookahead > dist)
                return StopMode.BRAKING;
            return StopMode.NONE;
        }

        public Game.Train.Train[] TrainsToMerge()
        {
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train)).OrderBy(span => span.WestEnd).ToList();
            var empty = new List<Game.Train.Train[]>();
            return trackAllocation
                .Skip(1)
                .SelectMany((t2, idx) =>
                {
                    // SelectMany's idx counts positions after Skip(1), so trackAllocation[idx] is
                    // the span just west of t2.
                    var t1 = trackAllocation[idx];
                    var dist = t2.WestEnd - t1.EastEnd;
                    if (dist > TrainMetrics.SafetyMargin)
                        return empty;
                    // Only a closing pair is merged: with the west train moving east at 3 and the
                    // east train standing, 0 - 3 is negative, so they qualify.
                    if (t2.VelocityToEast - t1.VelocityToEast >= 0)
                        return empty;
                    // A span touching a track end (0 or the track length) is a train still partly
                    // outside the track, so it is not coupled yet.
                    if (t1.WestEnd == 0 || t2.EastEnd == Track.Length)
                        return empty;
                    return new List<Game.Train.Train[]>() { new[] { t1.Train, t2.Train } };
                })
                .FirstOrDefault();
        }

        /// <summary>
        /// Gap to the next span in the running train's direction: eastbound takes the next span's
        /// west end minus its own east end, westbound its own west end minus the previous span's
        /// east end. Returns null when no span lies ahead.
        /// </summary>
        private static float? DistanceToNextTrain(Game.Train.Train runningTrain, List<TrainSpan> trackAllocation)
        {
            float distanceToNextTrain;
            var array = trackAllocation.Select(trainSpan => trainSpan.Train).ToList();
            var ownTrainIndex = array.IndexOf(runningTrain);
            if (runningTrain.Direction == RailroadDirection.East)
            {
                var nextTrain = ownTrainIndex == -1 ? trackAllocation[0] : ownTrainIndex == trackAllocation.Count - 1 ? null : trackAllocation[ownTrainIndex + 1];
                if (nextTrain == null)
                    return null;
                var ownTrain = trackAllocation[ownTrainIndex];
                distanceToNextTrain = nextTrain.WestEnd - ownTrain.EastEnd;
            }
            else
            {
                var prevTrain = ownTrainIndex == -1 ? trackAllocation.Last() : ownTrainIndex == 0 ? null : trackAllocation[ownTrainIndex - 1];
                if (prevTrain == null)
                    return null;
                var ownTrain = trackAllocation[ownTrainIndex];
                distanceToNextTrain = ownTrain.WestEnd - prevTrain.EastEnd;
            }
            return distanceToNextTrain;
        }

        public void StopAll()
        {
            foreach (var train in Trains)
            {
                train.StopReasons.Add(StopReason.Shunting);
            }
        }

        public enum StopMode
        {
            NONE,
            BRAKING,
            COLISION
        }

        /// <summary>
        /// One train's stretch on the track, with west and east ends and a velocity that is
        /// positive toward east.
        /// </summary>
        private class TrainSpan
        {
            public readonly float EastEnd;

            public readonly Game.Train.Train Train;

            public readonly float VelocityToEast;

            public readonly float WestEnd;

            public TrainSpan(Shunting shunting, Game.Train.Train train)
            {
                Train = train;
                var segments = Train.Head.SegmentsAhead(shunting.Track.Length - Train.HeadPosition, Train.Lenght, Train.Direction.Opposite());
                if (segments.All(segment => segment.Node != shunting.Track))
                    throw new ArgumentException("Train not in shunting track");

                // Positions are first taken along the train's direction of travel: a head beyond
                // the track is clamped to its length, and a tail outside it to 0.
                float headInTrackPosition;
                float tailInTrackPosition;
                if (segments.First().Node == shunting.Track)
                {
                    headInTrackPosition = Train.HeadPosition;
                    tailInTrackPosition = segments.Last().Node == shunting.Track ? headInTrackPosition - Train.Lenght : 0;
                }
                else
                {
                    headInTrackPosition = shunting.Track.Length;
                    tailInTrackPosition = segments.Last().Node == shunting.Track ? shunting.Track.Length - segments.Last().Length : 0;
                }

                if (Train.Direction == RailroadDirection.East)
                {
                    EastEnd = headInTrackPosition;
                    WestEnd = tailInTrackPosition;
                    VelocityToEast = train.CurrentVelocity;
                }
                else
                {
                    // A westbound train is mirrored into east coordinates: on a track of 100 with
                    // head 30 and tail 10, EastEnd is 90 and WestEnd 70, and its velocity is
                    // negated.
                    EastEnd = shunting.Track.Length - tailInTrackPosition;
                    WestEnd = shunting.Track.Length - headInTrackPosition;
                    VelocityToEast = -train.CurrentVelocity;
                }
            }
        }
    }
}
