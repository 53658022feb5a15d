/*
 * One modal message box shared by the whole game, hidden in Awake. Each Show method stores the
 * continue action, shows or hides the skip button, closes the detail panel, stops time and
 * activates the dialog. A click hides the dialog and runs the stored action once. Time restarts
 * only if that action did not open the dialog again.
 */
using System;
using TMPro;
using Game.Time;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class ModalDialog : MonoBehaviour {
        public GameController GameController;
        public TimeController TimeController;

        public TextMeshProUGUI Text;
        public Button SkipButton;
        public Text SkipButtonText;

        public Action ContinueAction;
        public Action SkipAction;

        private void Awake() {
            Disable();
        }

        public void Enable(string txt) {
            gameObject.SetActive(true);
            Text.text = txt;
        }

        public void Disable() {
            gameObject.SetActive(false);
        }

        public bool IsEnabled() {
            return gameObject.activeSelf;
        }

        public void ShowModalDialog(string text, Action continueAction) {
            ContinueAction = continueAction;
            // Without a skip choice the button is hidden, and SkipAction is left unchanged.
            SkipButton.gameObject.SetActive(false);
            ShowModalDialog(text);
        }

        public void ShowModalDialog(string text, Action continueAction, string skipText, Action skipAction) {
            SkipButton.gameObject.SetActive(true);
            SkipButtonText.text = skipText;
            ContinueAction = continueAction;
            SkipAction = skipAction;
            ShowModalDialog(text);
        }

        private void ShowModalDialog(string text) {
            GameController.HideDetailPanel();
            TimeController.StopTime();
            Enable(text);
        }

        public void ContinueClicked() {
            Debug.Log("Modal Continue clicked");
            Disable();
            // The action is dropped before it runs, so a dialog it opens keeps its own action and
            // the clock stays stopped while that dialog is shown.
            var continueAction = ContinueAction;
            ContinueAction = null;
            if (continueAction != null) {
                continueAction.Invoke();
            }

            if (!IsEnabled()) {
                TimeController.TimeNormal();
            }
        }

        public void SkipClicked() {
            Debug.Log("Modal Skip clicked");
            Disable();
            // Handled the same way as ContinueClicked, using the skip action.
            var skipAction = SkipAction;
            SkipAction = null;
            if (skipAction != null) {
                skipAction.Invoke();
            }

            if (!IsEnabled()) {
                TimeController.TimeNormal();
            }
        }
    }
}
