/*
 * Finds the TextMeshPro among its children on Awake and sets its text; Clear destroys that text
 * component rather than emptying its text.
 */
using TMPro;
using UnityEngine;

namespace Game.Board
{
    public class StationSign : MonoBehaviour
    {
        private TextMeshPro textMesh;

        private void Awake()
        {
            textMesh = GetComponentInChildren<TextMeshPro>();
        }

        public void SetName(string name)
        {
            textMesh.text = name;
        }

        public void Clear()
        {
            Destroy(textMesh);
        }
    }
}
