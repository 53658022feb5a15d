/*
 * A label that shows the reporting number from a train's schedule. SetTrain stores the train and
 * rewrites the text, and leaves the text unchanged when given null.
 */
using TMPro;
using UnityEngine;

namespace Game.Board
{
    public class BoardAutoBlockTrainInfo : MonoBehaviour
    {

        public Train.Train TrainObject { get; private set; }

        private TextMeshPro text;

        // Use this for initialization
        void Awake()
        {
            text = GetComponentInChildren<TextMeshPro>();
        }

        public void SetTrain(Train.Train train)
        {
            TrainObject = train;
            Refresh();
        }


        private void Refresh()
        {
            if (TrainObject == null)
                return;

            text.SetText(TrainObject.Schedule.ReportingNumber);
        }
    }
}
