/*
 * One row of an itinerary list, with a station label, a time label and a separator found as named
 * children in Awake. One overload fills the row from a train's scheduled stop, giving clock times
 * and underlining the stop the train is at or heading to. The other fills it from a contracted
 * visit, giving the length of the stop. A custom row keeps only its text.
 */
using System;
using Game.Schedule;
using TMPro;
using UnityEngine;

namespace Game.Hud {
    public class Destination : MonoBehaviour {
        private TextMeshProUGUI destination;
        private TextMeshProUGUI time;
        public Transform Separator { get; private set; }


        private void Awake() {
            destination = transform.Find("Destination").GetComponent<TextMeshProUGUI>();
            time = transform.Find("Time").GetComponent<TextMeshProUGUI>();
            Separator = transform.Find("Separator");
        }

        public void SetCustomDestination(string text) {
            destination.text = text;
            // The time label object is removed, not just cleared, so this row cannot show a time
            // again.
            Destroy(time.gameObject);
            Destroy(time);
            Separator.gameObject.SetActive(true);
        }

        public void SetDestination(Train.Train train, StationVisit stop) {
            // Once the train has departed its last stop, the next stop is highlighted; otherwise
            // the last stop, where the train still stands, is highlighted.
            var firstStop = train.LastStop != null && train.LastStop.Departed;
            var highlightStop = firstStop && train.NextStop() != null && train.NextStop().Station.Equals(stop.Station) ||
                                !firstStop && train.LastStop != null && train.LastStop.Station.Equals(stop.Station);

            // A stop with no track shows "any" in place of the track number.
            destination.text = String.Format("{0} ({1})", stop.Station.Name,
                stop.Track == null ? "any" : stop.Track.StationNumber.ToString());
            if (highlightStop) {
                destination.text = String.Format("<u><b>{0}</b></u>", destination.text);
            }

            if (stop.NonStop) {
                // Ticks are wrapped in a DateTime only to format the clock time, so 8 h 30 min
                // shows as 08:30.
                time.text = String.Format("<i>passing</i> {0:HH\\:mm}", new DateTime(stop.From.Ticks));
            } else {
                time.text = String.Format("{0:HH\\:mm} - {1:HH\\:mm}",
                    new DateTime(stop.From.Ticks), new DateTime(stop.To.Ticks));
            }

            if (highlightStop) {
                time.text = String.Format("<u><b>{0}</b></u>", time.text);
            }

            Separator.gameObject.SetActive(true);
        }

        public void SetDestination(Contract.ContractedStationVisit visit) {
            destination.text = visit.Station.Name;

            if (visit.NonStop) {
                time.text = "<i>passing</i>";
            } else if (visit.Duration < TimeSpan.FromHours(2)) {
                time.text = string.Format("stops for {0} min", visit.Duration.TotalMinutes);
            } else {
                time.text = string.Format("stops for {0} h {1} min", (int) visit.Duration.TotalHours, visit.Duration.Minutes);
            }

            Separator.gameObject.SetActive(true);
        }
    }
}
