/*
 * Switches the HUD between a train panel and a contract panel, showing at most one of them. Each
 * Show method first resets and hides both panels, then assigns its item, shows that panel and
 * fires a named event through EventManager. Panels are hidden by setting CanvasGroup alpha,
 * raycasts and interactivity rather than by deactivation, so hidden panels stay active.
 */
using Game.Contract;
using UnityEngine;

namespace Game.Hud {
    public class DetailPanel : MonoBehaviour {
        public TrainInfo TrainInfo;
        public ContractDetails ContractDetails;

        private CanvasGroup trainInfoCanvasGroup;
        private CanvasGroup contractDetailCanvasGroup;

        private void Awake() {
            trainInfoCanvasGroup = TrainInfo.GetComponent<CanvasGroup>();
            contractDetailCanvasGroup = ContractDetails.GetComponent<CanvasGroup>();
        }

        public void ShowTrain(Train.Train train) {
            HideAll();
            TrainInfo.Train = train;

            ShowPanel(trainInfoCanvasGroup);

            EventManager.TriggerEvent("trainInfoShown");
        }

        public void ShowContract(Contract.Contract contract) {
            HideAll();
            ContractDetails.Contract = contract;
            ShowPanel(contractDetailCanvasGroup);

            EventManager.TriggerEvent("contractInfoShown");
        }

        public void HideAll() {
            // Resetting clears each panel's item, and for contracts it also removes the
            // board-train highlight.
            TrainInfo.Reset();
            ContractDetails.Reset();

            HidePanel(trainInfoCanvasGroup);
            HidePanel(contractDetailCanvasGroup);
        }

        public static void HidePanel(CanvasGroup canvasGroup) {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }

        public static void ShowPanel(CanvasGroup canvasGroup) {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }
    }
}
