/*
 * Detail panel for one contract, refreshed every frame from the Contract field that DetailPanel
 * assigns. It hides itself while there is no contract or the contract is rejected, and enables the
 * reject button per contract. For a contract with no prototype yet, it offers one button per track
 * at the origin station. The name, speed, train type and destination rows are rebuilt only when
 * the contract differs from the one last shown. Reset clears both contract fields and removes the
 * highlight placed on the prototype's board train.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class ContractDetails : MonoBehaviour {
        [NonSerialized] public Contract.Contract Contract;

        public GameObject destinationLinePrefab;
        public ContractController ContractController;

        public TextMeshProUGUI ContractName;
        public TextMeshProUGUI TrainTypeText;
        public TextMeshProUGUI MaxSpeedText;
        public GameObject destinations;

        public GameObject RunTrainPanel;

        public Button Reject;
        public Button Track1;
        public Button Track2;
        public Button Track3;
        public Button Track4;
        public Button Track5;
        public Button Track6;
        public TextMeshProUGUI UnalocatedText;

        private Contract.Contract lastContract;
        private List<Button> trackButtons;


        private List<Destination> destinationList = new List<Destination>();


        private void Awake() {
            // List order maps buttons to track numbers: index 0 is track 1, so Track3 stands for
            // track 3.
            trackButtons = new List<Button> {Track1, Track2, Track3, Track4, Track5, Track6};
        }

        private void Update() {
            if (Contract == null || Contract.IsRejected) {
                DetailPanel.HidePanel(GetComponent<CanvasGroup>());
                return;
            }

            Reject.interactable = Contract.IsRejectable;

            // Track choice is offered only until a prototype exists; choosing a track calls
            // SpawnPrototype.
            bool runningTrainPanel = Contract.Prototype == null;
            RunTrainPanel.SetActive(runningTrainPanel);

            if (runningTrainPanel) {
                for (int i = 0; i < 6; i++) {
                    int trackNumber = i + 1;
                    // Tracks the origin station lacks hide their button. Tracks that exist but are
                    // inactive stay visible but cannot be clicked.
                    if (Contract.Origin.Station.Tracks.ContainsKey(trackNumber)) {
                        trackButtons[i].interactable = Contract.Origin.Station.Tracks[trackNumber].Active;
                        SetButtonVisibility(trackButtons[i], true);
                    } else {
                        SetButtonVisibility(trackButtons[i], false);
                    }
                }
            }

            // Equals against a null lastContract is false, so the first frame after Reset always
            // rebuilds.
            if (!Contract.Equals(lastContract)) {
                ContractName.text = "#" + Contract.ContractNumber;
                MaxSpeedText.text = String.Format("Max speed: {0:0} km/h", Contract.MaxSpeed);
                TrainTypeText.text = TrainTypeConfig.Name(Contract.TrainType);

                // Old rows are destroyed before rebuilding in the order origin, optional mandatory
                // stop, then destination.
                destinationList.ForEach(d => {
                    Destroy(d.gameObject);
                    Destroy(d);
                });

                destinationList.Clear();

                Destination origin = Instantiate(destinationLinePrefab, destinations.transform, false)
                    .GetComponent<Destination>();
                origin.SetDestination(Contract.Origin);
                destinationList.Add(origin);

                if (Contract.MandatoryStop != null) {
                    Destination mandatoryStop = Instantiate(destinationLinePrefab, destinations.transform, false)
                        .GetComponent<Destination>();
                    mandatoryStop.SetDestination(Contract.MandatoryStop);
                    destinationList.Add(mandatoryStop);
                }

                Destination destination = Instantiate(destinationLinePrefab, destinations.transform, false)
                    .GetComponent<Destination>();
                destination.SetDestination(Contract.Destination);
                destinationList.Add(destination);

                if (Contract.Prototype != null && Contract.Prototype.BoardTrain != null)
                {
                    Contract.Prototype.BoardTrain.IsHighlighted = true;
                }
            }

            // SetDestination turns every separator on, so the last row's separator is turned off
            // again here to leave no trailing line.
            if (destinationList.Count > 0) {
                destinationList.Last().Separator.gameObject.SetActive(false);
            }

            lastContract = Contract;
        }

        public void RejectContract() {
            ContractController.Reject(Contract);
        }

        public void ChooseTrack(Button button) {
            // IndexOf returns -1 for a button not in the list, which becomes track 0.
            int track = trackButtons.IndexOf(button) + 1;
            ContractController.SpawnPrototype(Contract, track);
        }

        private void SetButtonVisibility(Button button, bool visible) {
            button.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Called from DetailPanel.HideAll. Clearing the highlight first keeps the prototype's
        /// board train from staying marked after the panel closes.
        /// </summary>
        public void Reset() {
            if (Contract != null && Contract.Prototype != null && Contract.Prototype.BoardTrain != null)
            {
                Contract.Prototype.BoardTrain.IsHighlighted = false;
            }

            Contract = null;
            lastContract = null;
        }
    }
}
