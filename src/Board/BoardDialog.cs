/*
 * Resizes a callout outline around new text and moves it next to a target point. UpdateContent
 * measures the text, rewrites outline points 2 to 4 to frame it and rebuilds the DialogMesh, so
 * the LineRenderer needs at least five positions.
 */
using TMPro;
using UnityEngine;

namespace Game.Board {
        public class BoardDialog : MonoBehaviour
        {
            private DialogMesh dialogMesh;
            private TextMeshPro dialogText;
            [HideInInspector]
            public LineRenderer LineRenderer;

            void Awake()
            {
                LineRenderer = GetComponentInChildren<LineRenderer>();
                dialogMesh = GetComponentInChildren<DialogMesh>();
                dialogText = GetComponentInChildren<TextMeshPro>();
            }

            public void UpdateContent(Vector3 pointsTo, string displayedText)
            {
                dialogText.SetText(displayedText);
                // Forces the text mesh to rebuild now, so the renderer bounds measured below match
                // the new text. For example, text 300 wide puts the right edge at x = 420.
                dialogText.ForceMeshUpdate();

                Renderer textRenderer = dialogText.GetComponent<Renderer>();
                Vector3 textSize = textRenderer.bounds.size;

                Vector3[] points = new Vector3[LineRenderer.positionCount];
                LineRenderer.GetPositions(points);

                points[2] = new Vector3(textSize.x + 120f, 0, 250f);
                points[3] = new Vector3(textSize.x + 120f, 0, 250f + textSize.z + 100f);
                points[4] = new Vector3(0, 0, 250f + textSize.z + 100f);

                LineRenderer.SetPositions(points);
                dialogMesh.Triangulate(this);

                var pos = new Vector3(pointsTo.x + 10f, transform.position.y, pointsTo.z + 50f);
                transform.position = pos;
            }
        }
}
