/*
 * Keeps a score for the current level that only ever goes down from its starting value.
 * TrainStopped charges a point per minute of late arrival and a point for a wrong track at each
 * scheduled station a train reaches. TrainDisposed charges 30 points for each scheduled station
 * the train never stopped at. UpdateRealTime charges a point per 30 seconds of played time.
 * Station penalties are kept in scoreMessages for Resume, and every penalty is queued on
 * ScoreMessagePanel. Nothing is charged while the current level is unscored or the train's
 * schedule is a prototype.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class Score : MonoBehaviour
    {
        /// <summary>
        /// Serves two roles: the penalty for a missed station, and the number of real-time seconds
        /// per one-point time penalty.
        /// </summary>
        private const int SecondsForPoint = 30;
        public TextMeshProUGUI ScoreText;
        public ScoreMessagePanel ScoreMessagePanel;
        public LevelController LevelController;
        /// <summary>
        /// Station penalty texts in the order they were charged. InitScore clears them and Resume
        /// joins them; time penalties go to PenalizationFromTime instead.
        /// </summary>
        private readonly List<string> scoreMessages = new List<string>();
        private int score;

        /// <summary>
        /// Time baseline for UpdateRealTime. Under 30 seconds it stays put, so the seconds add up.
        /// Once a point is charged it jumps to the current time: baseline 0, time 59 charges 1
        /// point and sets the baseline to 59.
        /// </summary>
        private int lastTimeInSeconds;
        public int PenalizationFromTime { get; private set; }

        public int ScoreNum { get { return score; } }
        /// <summary>
        /// False while no level is current, so every scoring method does nothing before a level is
        /// set.
        /// </summary>
        private bool ScoringEnabled => LevelController.CurrentLevel != null && LevelController.CurrentLevel.IsScored;

        /// <summary>
        /// Example: "Score overview:\nIC178: -3 for delay in X\nTime: -2\n".
        /// </summary>
        public string Resume => "Score overview:\n" + string.Join("\n", scoreMessages.ToArray()) + $"\nTime: -{PenalizationFromTime}\n";

        // Use this for initialization
        void Awake()
        {
            // If no scored level is current yet, this hides and deactivates the HUD until
            // InitScore runs again.
            InitScore(0, 0);
        }

        /// <summary>
        /// Resets score, messages, the time penalty and its baseline; must run after the level is
        /// set, because visibility follows ScoringEnabled at this moment.
        /// </summary>
        public void InitScore(int score, int initialTime)
        {
            this.score = score;
            scoreMessages.Clear();
            ScoreMessagePanel.ClearMessages();
            PenalizationFromTime = 0;
            lastTimeInSeconds = initialTime;
            UpdateText();
            // Visibility is set both through the CanvasGroup and by activating or deactivating the
            // whole GameObject.
            if (ScoringEnabled)
            {
                var cg = GetComponent<CanvasGroup>();
                cg.alpha = 1;
                cg.blocksRaycasts = true;
                cg.interactable = true;
                gameObject.SetActive(true);
            }
            else
            {
                var cg = GetComponent<CanvasGroup>();
                cg.alpha = 0;
                cg.blocksRaycasts = false;
                cg.interactable = false;
                gameObject.SetActive(false);
            }
        }

        public void TrainDisposed(Train.Train train)
        {
            if (!ScoringEnabled)
                return;

            if (train.Schedule.Prototype)
                return;

            // check for missing station:
            train.Schedule.Visits.ForEach(scheduledStop => {
                var stops = train.Stops.FirstOrDefault(actualStop => actualStop.Station.Equals(scheduledStop.Station));
                if (stops == null)
                {
                    var minus = SecondsForPoint;
                    NewMessage(train, $"{train.Schedule.ReportingNumber}: -{minus} for missing {scheduledStop.Station.Name}");
                    Minus(minus);
                    UpdateText();
                    return;
                }
            });
        }

        void UpdateText()
        {
            ScoreText.text = $"Score: {score}";
        }

        public void TrainStopped(Train.Train train)
        {
            if (!ScoringEnabled)
                return;

            if (train.Schedule.Prototype)
                return;

            // The stop just recorded; Enumerable.Last throws if Stops is empty.
            var lastStop = train.Stops.Last();
            var stopInSchedule = train.Schedule.Visits.FirstOrDefault(visit => visit.Station.Equals(lastStop.Station));
            // Stations not in the schedule cost nothing.
            if (stopInSchedule == null)
                return;
            UpdateScore(train, lastStop, stopInSchedule);
        }

        void UpdateScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            // Each penalty gets its own message, but the score is reduced once by their sum. For
            // example, 4 minutes late on a wrong track gives -4 and -1 messages and one Minus(5).
            var delayPenalty = ComputeDelayPenalty(train, actualStop, scheduledStop);
            if (delayPenalty > 0)
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{delayPenalty} for delay in {actualStop.Station.Name}");

            var badPlatformPenalty = ComputeBadPlatformPenalty(train, actualStop, scheduledStop);
            if (badPlatformPenalty > 0)
                NewMessage(train, $"{train.Schedule.ReportingNumber}: -{badPlatformPenalty} for bad platform in {actualStop.Station.Name}");

            var minus = delayPenalty + badPlatformPenalty;
            if (minus > 0)
            {
                Minus(minus);
                UpdateText();
            }
        }

        void NewMessage(Train.Train train, string message)
        {
            scoreMessages.Add(message);
            ScoreMessagePanel.EnqueueMessage(train, message);
        }

        void Minus(int minus)
        {
            // Subtraction happens only while the score is positive. One charge can push it below
            // zero (5 minus 30 gives -25), after which further charges are ignored.
            if (score > 0)
                score -= minus;
        }

        /// <summary>
        /// One point when the train uses a different track than scheduled, except at non-stop and
        /// terminus visits and where no track is scheduled (any platform will do).
        /// </summary>
        static int ComputeBadPlatformPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            if (scheduledStop.Track == null || actualStop.Track.Equals(scheduledStop.Track) || scheduledStop.NonStop || scheduledStop.Terminus)
                return 0;

            Debug.Log("Bad platform for train " + train.Schedule.ReportingNumber);
            return 1;
        }

        static int ComputeDelayPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            // Whole minutes between actual and scheduled arrival (From), truncated by integer
            // division. 90 seconds late gives 1 and 59 seconds gives 0; early arrivals give
            // negatives, which are clamped to 0 below.
            var diffMin = (int)actualStop.From.Subtract(scheduledStop.From).TotalSeconds / 60;

            Debug.Log("Difference in minutes for train " + train.Schedule.ReportingNumber + " [" + actualStop.Station.Name + "]:" + diffMin);

            var diff = diffMin <= 0 ? 0 : diffMin;
            return diff;
        }

        public void UpdateRealTime(int timeInSeconds)
        {
            if (!ScoringEnabled)
                return;

            // Integer division: 75 seconds since the baseline gives 2 points.
            var penalization = (timeInSeconds - lastTimeInSeconds) / SecondsForPoint;
            if (penalization > 0)
            {
                PenalizationFromTime += penalization;
                Minus(penalization);
                UpdateText();
                lastTimeInSeconds = timeInSeconds;

                // Passes no train, so OpenTrainDetail has nothing to open for time penalties.
                ScoreMessagePanel.EnqueueMessage(null, $"-{penalization} for time played");

            }
        }

        public bool IsGameOver()
        {
            // An unscored level never reports game over, whatever the score.
            return ScoringEnabled && score <= 0;
        }
    }
}
