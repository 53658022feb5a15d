/*
 * Inspector-set colour palette for the board, covering cell states such as possible, highlighted,
 * occupied, allocated and shunting, plus locomotive, passenger car, cargo car and selected-button
 * colours.
 */
using UnityEngine;

namespace Game.Board
{
    public class Colors : MonoBehaviour
    {
        public Color DefaultColor;
        public Color PossibleColor;
        public Color HighlightedColor;
        public Color OccupiedColor;
        public Color AllocatedColor;
        public Color ShuntingColor;
        public Color SemaphoreSelectedColor;
        public Color NonActiveColor;
        public Color PossibleBuildColor;
        
        public Color LocomotiveColor;
        public Color PassangerCarColor;
        public Color CargoCarColor;
        public Color SelectedButtonColor;
    }
}
