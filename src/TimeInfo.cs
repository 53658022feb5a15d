/*
 * Shows the game clock and which speed is active. SetTime stores the time and writes it as text.
 * Each speed method gives its own button the selected colour and turns the other two white, and
 * Awake starts with normal speed selected.
 */
using Game.Board;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public class TimeInfo : MonoBehaviour {
        public Colors Colors;
        public Image timeNormal;
        public Image timeFast;
        public Image timeFaster;

        public TextMeshProUGUI timeText;

        private System.TimeSpan startOfTime;
        private System.TimeSpan currentTime;

        private void Awake() {
            TimeNormal();
        }

        public void SetTime(System.TimeSpan currentTimeOfDay) {
            currentTime = currentTimeOfDay;
            // Keeps the first non-zero time passed in; while it is still zero, each call
            // overwrites it.
            if (startOfTime.CompareTo(System.TimeSpan.Zero) == 0) startOfTime = currentTimeOfDay;

            // The ticks are wrapped in a DateTime only to use its formatting; the escaped dot is
            // literal, so 7:59:59 shows as 07.59:59.
            timeText.text = string.Format("{0:HH\\.mm:ss}", new System.DateTime(currentTimeOfDay.Ticks));
        }

        public void TimeNormal() {
            timeNormal.color = Colors.SelectedButtonColor;
            timeFast.color = Color.white;
            timeFaster.color = Color.white;
        }

        public void TimeFast() {
            timeFast.color = Colors.SelectedButtonColor;
            timeNormal.color = Color.white;
            timeFaster.color = Color.white;
        }

        public void TimeFaster() {
            timeFaster.color = Colors.SelectedButtonColor;
            timeNormal.color = Color.white;
            timeFast.color = Color.white;
        }
    }
}
