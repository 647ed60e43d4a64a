/*
 * Keeps nodes in a dictionary keyed by name, rejects a duplicate name on add and an unknown name
 * on remove, and offers a serializable snapshot. The snapshot holds one saved reference per node.
 * Loading it copies each saved Active flag onto the live node with the same name and refreshes
 * that node's board element.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game {
    public class NodeRepository {
        [Serializable]
        public class SavedNodeRepository {
            private readonly List<SavedNodeReference> nodes;

            public SavedNodeRepository(NodeRepository nodeRepository) {
                nodes = nodeRepository.nodes.Values.Select(node => new SavedNodeReference(node)).ToList();
            }

            public void Load(NodeRepository nodeRepository) {
                nodes.ForEach(savedNode => {
                    // Saved names with no live node are skipped, so a snapshot can be applied to a
                    // repository with fewer nodes.
                    var node = nodeRepository.GetNodeByName(savedNode.Name);
                    if (node == null) {
                        return;
                    }

                    node.Active = savedNode.Active;
                    if (node.GetBoardNode() != null) {
                        node.GetBoardNode().Refresh();
                    }
                });
            }
        }

        /// <summary>
        /// Static, so every instance shares it; Clear resets it to 0.
        /// </summary>
        public static int NodeNum;

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        public Node GetNodeByName(string nodeName) {
            // Returns null rather than throwing for an unknown name.
            return nodes.ContainsKey(nodeName) ? nodes[nodeName] : null;
        }

        public void AddNode(Node node) {
            if (nodes.ContainsKey(node.Name)) {
                throw new ArgumentException("Node: " + node.Name + " is already in node repository");
            }

            nodes.Add(node.Name, node);
        }

        public void RemoveNode(Node node) {
            if (!nodes.ContainsKey(node.Name)) {
                throw new ArgumentException("Node: " + node.Name + " not found in node repository");
            }

            nodes.Remove(node.Name);
        }

        /// <summary>
        /// The node must already carry its new name. Removing an oldName that is absent does
        /// nothing, but AddNode throws if the new name is already taken, and the node then stays
        /// under oldName.
        /// </summary>
        public void RenameNode(string oldName, Node node) {
            if (oldName != node.Name) {
                AddNode(node);
                nodes.Remove(oldName);
            }
        }

        public void Clear() {
            nodes.Clear();
            NodeNum = 0;
        }
    }
}
