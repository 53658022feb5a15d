/*
 * Writes the number of trains left to dispatch into the first TextMeshProUGUI under this object,
 * which Awake caches and which must run first.
 */
using TMPro;
using UnityEngine;

namespace Game {
    public class TimetableInfo : MonoBehaviour {
        private TextMeshProUGUI text;
        
        void Awake() {
            text = GetComponentInChildren<TextMeshProUGUI>();
        }
        
        public void SetRemainingTrains(int count) {
            text.SetText("Trains to dispatch: {0}", count);
        }
    }
}
