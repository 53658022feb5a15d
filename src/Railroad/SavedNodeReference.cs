/*
 * Stores a node by name, with its active flag, for saving. GetNode finds the node again by that
 * name in the node repository.
 */
using System;

namespace Game.Railroad
{
    [Serializable]
    public class SavedNodeReference
    {
        public readonly string Name;
        public readonly bool Active;

        public SavedNodeReference(Node node)
        {
            Name = node.Name;
            Active = node.Active;
        }

        public Node GetNode()
        {
            return GameController.NodeRepository.GetNodeByName(Name);
        }
    }
}
