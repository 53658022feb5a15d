using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// The board object of a node, drawn according to the node's state and the player's choices.
    /// </summary>
    public interface Highlightable
    {
        void Refresh();

        void Deselect();

        void Clear();

        void PossibleToBuy();

        void PossibleToRoute();

        Vector3 GetPosition();
    }
}
