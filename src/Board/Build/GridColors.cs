/*
 * Inspector-set colour palette for the build grid; GridCell reads its wall, track and default
 * colours from it.
 */
using UnityEngine;

namespace Game.Board.Build
{
    public class GridColors : MonoBehaviour
    {
        public Color DefaultColor;
        public Color WallColor;
        public Color TrackColor;
        public Color HighlighColor;
        public Color PossibleBuildColor;
    }
}
