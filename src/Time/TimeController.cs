/*
 * Keeps the in-game time of day and how fast it runs. Each frame, Update adds the real frame time
 * scaled by a static multiplier, wraps the clock at 24 hours and passes it to TimeInfo.
 * GetTimeDelta is static, so other code such as Train.Move scales its motion by the same
 * multiplier. The speed methods set the multiplier and have TimeInfo highlight the matching
 * button. SavedTimeController stores only the time of day, not the speed.
 */
using System;
using Game.Hud;
using UnityEngine;

namespace Game.Time {
    public class TimeController : MonoBehaviour {
        private const int TimeNormalMultiplier = 1;
        private const int TimeFastMultiplier = 5;
        private const int TimeFasterMultiplier = 25;
        public TimeInfo TimeInfo;
        public ModalDialog ModalDialog;

        /// <summary>
        /// Static, so one speed is shared by every TimeController and every caller of GetTimeDelta;
        /// 0 freezes the clock and all motion scaled by it.
        /// </summary>
        private static int timeMultiplier = TimeNormalMultiplier;

        private static readonly TimeSpan WholeDay = new TimeSpan(24, 0, 0);

        private void Awake() {
            
        }

        public TimeSpan CurrentTimeOfDay { get; private set; }
        
        // Update is called once per frame
        private void Update() {
            // The cast truncates to whole milliseconds: a 0.0167 s frame at multiplier 5 gives
            // 0.0833 s, so 83 ms are added.
            CurrentTimeOfDay = CurrentTimeOfDay.Add(new TimeSpan(0, 0, 0, 0, (int)(GetTimeDelta() * 1000)));
            // A single subtraction wraps a small step: 23:59:59.990 plus 20 ms is 24:00:00.010,
            // which becomes 00:00:00.010.
            if (CurrentTimeOfDay.CompareTo(WholeDay) >= 0) {
                CurrentTimeOfDay = CurrentTimeOfDay.Subtract(WholeDay);
            }

            TimeInfo.SetTime(CurrentTimeOfDay);
            
            // A modal dialog forces the multiplier to 0; closing it restores normal speed (through
            // its buttons), not the speed chosen before. A clock stopped otherwise stays stopped.
            if (ModalDialog.IsEnabled()) {
                timeMultiplier = 0;
            }
        }

        public static float GetTimeDelta() {
            return timeMultiplier * UnityEngine.Time.deltaTime;
        }

        public void ResetTime() {
            CurrentTimeOfDay = new TimeSpan(7, 59, 59);
        }

        public void TimeNormal() {
            timeMultiplier = TimeNormalMultiplier;
            TimeInfo.TimeNormal();
        }

        public void TimeFast() {
            timeMultiplier = TimeFastMultiplier;
            TimeInfo.TimeFast();
        }

        public void TimeFaster() {
            timeMultiplier = TimeFasterMultiplier;
            TimeInfo.TimeFaster();
        }

        public void StopTime() {
            timeMultiplier = 0;
        }

        /// <summary>
        /// Cycles normal, fast, faster and back to normal; any other value, including 0 after
        /// StopTime, goes to normal.
        /// </summary>
        public void ChangeTimeMultiplier() {
            if (timeMultiplier == TimeNormalMultiplier) {
                TimeFast();
            } else if (timeMultiplier == TimeFastMultiplier) {
                TimeFaster();
            } else {
                TimeNormal();
            }
        }

        [Serializable]
        public class SavedTimeController {
            private readonly TimeSpan currentTimeOfDay;

            public SavedTimeController(TimeController timeController) {
                currentTimeOfDay = timeController.CurrentTimeOfDay;
            }

            /// <summary>
            /// The nested class may use the private setter; the multiplier is not restored.
            /// </summary>
            public void Load(TimeController timeController) {
                timeController.CurrentTimeOfDay = currentTimeOfDay;
            }
        }
    }
}
