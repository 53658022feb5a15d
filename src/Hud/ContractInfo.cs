/*
 * HUD badge for the first rejectable contract in ContractController.Contracts, hidden when there
 * is none. When a different contract becomes first, the badge shows and starts a short horizontal
 * wobble. While the same contract stays first, each frame continues that wobble. The buttons open
 * the contract in the detail panel or reject it.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Game.Hud {
    public class ContractInfo : MonoBehaviour {
        [NonSerialized] public Contract.Contract Contract;

        public DetailPanel DetailPanel;
        public Contract.ContractController ContractController;
        public TextMeshProUGUI ContractName;

        private Contract.Contract lastContract;

        private float wobbleStarted;
        private Vector3 zeroPosition;

        private void Awake() {
        }

        private void Update() {
            Contract = ContractController.Contracts.FirstOrDefault(contract => contract.IsRejectable);

            if (Contract == null) {
                Hide();
                return;
            }

            ContractName.text = "Contract #" + Contract.ContractNumber;

            if (Contract == lastContract) {
                Wobble();
                return;
            }

            lastContract = Contract;
            Show();
        }

        private void Wobble() {
            const float TIME = 0.8f;
            const int WOBBLE_SPEED = 10;
            const int MAX_WOBBLE_AMPLITUDE = 15;

            // realtimeSinceStartup does not depend on Unity's time scale.
            float timePassed = UnityEngine.Time.realtimeSinceStartup - wobbleStarted;
            if (timePassed > TIME) {
                return;
            }

            // The phase reaches 10π over 0.8 s, which is five full swings, while the amplitude
            // fades linearly from 1.5 units to zero. At 0.04 s the phase is π/2, sin is 1, the
            // fade is 0.95, and the offset is 1.425.
            double sinus = timePassed / TIME * WOBBLE_SPEED * Math.PI;
            var amplitude = (float) Math.Sin(sinus) * (TIME - timePassed) / TIME / WOBBLE_SPEED * MAX_WOBBLE_AMPLITUDE;
            transform.localPosition = zeroPosition + Vector3.right * amplitude;
        }

        public void Show() {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;

            // The wobble is timed from this moment and centred on this resting position.
            wobbleStarted = UnityEngine.Time.realtimeSinceStartup;
            zeroPosition = transform.localPosition;
        }

        public void Hide() {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }

        public void RejectContract() {
            ContractController.Reject(Contract);
        }

        public void OpenPrototypeDetail() {
            DetailPanel.ShowContract(Contract);
        }
    }
}
