// Stand-in for the Unity engine's TextMesh Pro (not the package itself): texts that hold their values and draw nothing.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        BottomLeft,
        BottomRight
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;

        public TextAlignmentOptions alignment;

        /// <summary>
        /// Empty, at the text's position.
        /// </summary>
        public Bounds textBounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Fills the {0}, {1}, ... placeholders with the numbers given.
        /// </summary>
        public void SetText(string format, params float[] values)
        {
            text = Regex.Replace(format, @"\{(\d)(:\d)?\}", match =>
            {
                var value = values[int.Parse(match.Groups[1].Value)];
                return match.Groups[2].Success
                    ? value.ToString("F" + match.Groups[2].Value.Substring(1), System.Globalization.CultureInfo.InvariantCulture)
                    : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            });
        }

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
