/*
 * Holds the board's nodes keyed by unique name for lookups such as the tutorials' GetNodeByName
 * calls, and saves and restores each node's Active flag by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game
{
    public class NodeRepository
    {
        public static int NodeNum = 0;

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        public void SetNodes(IEnumerable<Node> visitedNodes)
        {
            foreach (var node in visitedNodes)
            {
                // A duplicate name throws, and nodes added earlier in the same call stay in the
                // dictionary.
                if (nodes.ContainsKey(node.Name)) throw new ArgumentException("Node: " + node.Name + " is already in node repository");

                nodes.Add(node.Name, node);
            }
        }

        public Node GetNodeByName(string nodeName)
        {
            // An unknown name gives null.
            return nodes.ContainsKey(nodeName) ? nodes[nodeName] : null;
        }

        public void Clear()
        {
            nodes.Clear();
            NodeNum = 0;
        }

        [Serializable]
        public class SavedNodeRepository
        {
            private readonly List<SavedNodeReference> nodes;

            public SavedNodeRepository(NodeRepository nodeRepository)
            {
                nodes = nodeRepository.nodes.Values
                    .Select(node => new SavedNodeReference(node))
                    .ToList();
            }

            public void Load(NodeRepository nodeRepository)
            {
                // Saved nodes whose name is not in the repository are skipped. For the rest,
                // Active is copied and the board node, if there is one, is refreshed.
                nodes.ForEach(savedNode =>
                {
                    var node = nodeRepository.GetNodeByName(savedNode.Name);
                    if (node == null)
                    {
                        return; 
                    }

                    node.Active = savedNode.Active;
                    if (node.GetBoardNode() != null)
                    {
                        node.GetBoardNode().Refresh();
                    }
                });
            }
        }
    }
}
