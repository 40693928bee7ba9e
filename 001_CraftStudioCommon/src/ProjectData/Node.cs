using System;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Node class : Keyframable and exportable node tree
    /// </summary>
    public abstract class Node<T> where T : Node<T>
    {
        /// <summary>
        /// Global index of the node in the whole node tree
        /// </summary>
        public ushort NodeId;
        /// <summary>
        /// Node's children list
        /// </summary>
        public List<T> Children;
        /// <summary>
        /// Name
        /// </summary>
        public string Name;

        /// <summary>
        /// Node tree where this node is located
        /// </summary>
        public NodeTree<T> NodeTree { get; internal set; }
        /// <summary>
        /// Parent node index
        /// </summary>
        public ushort ParentNodeId = ushort.MaxValue;

        /// <summary>
        /// Implementations must return a node belonging to _nodeTree with id _uiNewNodeId. The
        /// tree, not the clone, links it to a parent.
        /// </summary>
        public abstract T Clone(NodeTree<T> _nodeTree, ushort _uiNewNodeId);

        /// <summary>
        /// Node building method
        /// </summary>
        /// <param name="_nodeTree">Sub-level node tree containing the node</param>
        /// <param name="_uiNodeId">Index of the node</param>
        /// <param name="_uiParentNodeId">Parent node index</param>
        public Node(NodeTree<T> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
        {
            this.NodeTree = _nodeTree;
            this.NodeId = _uiNodeId;
            this.ParentNodeId = _uiParentNodeId;
            this.Children = new List<T>();
            this.Name = _strName;
        }

        /// <summary>
        /// Leaves NodeId, ParentNodeId and Name to be set by the caller. ParentNodeId still
        /// defaults to MaxValue, meaning root.
        /// </summary>
        public Node(NodeTree<T> _nodeTree)
        {
            this.NodeTree = _nodeTree;
            this.Children = new List<T>();
        }
    }
}
