/*
 * Fills the train detail panel each frame from Train: reporting number, speed, reason for
 * stopping, conversion note and whether detaching is allowed. When Train differs from the train
 * shown in the previous frame, it destroys the destination rows and rebuilds them: origin, each
 * scheduled visit, then destination, with the last row's separator hidden. It also moves the board
 * highlight from the previous train to the current one. Reset removes the highlight and clears
 * both references, so the next train shown gets fresh rows.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class TrainInfo : MonoBehaviour
    {
        [System.NonSerialized]
        public Train.Train Train;

        public GameObject destinationLinePrefab;
        public GameController GameController;
        public TextMeshProUGUI trainName, velocity, stop;
        public GameObject destinations;
        public Button detach;
        public TextMeshProUGUI convertInfo;

        private Train.Train LastTrain;

        private List<Destination> destinationList = new List<Destination>();

        void Update()
        {
            // Runs before the null check so the detach button is disabled when no train is shown.
            detach.interactable = this.Train != null && this.Train.CanDetachLocomotive();
            if (this.Train == null)
            {
                return;
            }
            trainName.text = Train.Schedule.ReportingNumber;
            // Multiplying by 3.6 turns metres per second into km/h: 25 becomes "90".
            velocity.text = $"{(Train.CurrentVelocity * 3.6):0} / {(Train.MaxSpeed * 3.6):0} km/h";
            if (Train.StopReasons.Count > 0)
            {
                var stopping = Train.CurrentVelocity > 0 ? "stopping" : "stopped";
                string trainStopped = null;
                // Only the first stop reason is shown. Any other reason leaves stop.text as it
                // was.
                switch (Train.StopReasons.First())
                {
                    case StopReason.AutoBlock:
                    case StopReason.Semaphore:
                        trainStopped = "at semaphore";
                        break;
                    case StopReason.Station:
                        trainStopped = "at station";
                        break;
                    case StopReason.Shunting:
                        trainStopped = "at shunting track";
                        break;
                    case StopReason.Train:
                        trainStopped = "to join trains";
                        break;
                }
                if (trainStopped != null)
                {
                    stop.text = $"{stopping} {trainStopped}";
                }
            }
            else {
                stop.text = string.Empty;
            }

            // Rows are rebuilt only when the train changes, not every frame.
            if (!Train.Equals(LastTrain))
            {

                destinationList.ForEach(destination =>
                {
                    Destroy(destination.gameObject);
                    // Destroys both the row's GameObject and its Destination component.
                    Destroy(destination);
                });
                destinationList.Clear();

                if (LastTrain != null)
                {
                    LastTrain.BoardTrain.IsHighlighted = false;
                }
                if (Train.Schedule.Origin != null)
                {
                    var item = Instantiate(destinationLinePrefab, destinations.transform, false).GetComponent<Destination>();
                    item.SetCustomDestination($"<i>from</i> {Train.Schedule.Origin}");
                    destinationList.Add(item);
                }
                Train.Schedule.Visits.ForEach(stop =>
                {
                    var item = Instantiate(destinationLinePrefab, destinations.transform, false).GetComponent<Destination>();
                    item.SetDestination(Train, stop);
                    this.destinationList.Add(item);
                });
                if (Train.Schedule.Destination != null)
                {
                    var item = Instantiate(destinationLinePrefab, destinations.transform, false).GetComponent<Destination>();
                    item.SetCustomDestination($"<i>continues to</i> {Train.Schedule.Destination}");
                    destinationList.Add(item);
                }
                if (destinationList.Count > 0)
                {
                    // The last row gets no separator beneath it.
                    destinationList.Last().Separator.gameObject.SetActive(false);
                }
            }
            LastTrain = Train;
            // Set every frame, so the current train stays highlighted.
            this.Train.BoardTrain.IsHighlighted = true;

            if (this.Train.Schedule.ConvertsTo != null)
            {
                convertInfo.enabled = true;
                convertInfo.text = $"Train will change to <b>{Train.Schedule.ConvertsTo.ReportingNumber}</b> in the last station.";
            }
            else
            {
                convertInfo.enabled = false;
            }

        }

        public void ConvertToClicked()
        {
            // convertInfo is shown only when ConvertsTo is set.
            GameController.ShowTrainInfo(Train.Schedule.ConvertsTo);
        }

        public void Reset()
        {
            // Turns off the highlight before dropping the references, because Update no longer
            // sees this train afterwards.
            if (Train != null && Train.BoardTrain != null && Train.BoardTrain.IsHighlighted)
                Train.BoardTrain.IsHighlighted = false;
            Train = null;
            LastTrain = null;
        }
    }
}
