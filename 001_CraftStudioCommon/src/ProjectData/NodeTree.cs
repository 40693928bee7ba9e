/*
 * Keeps a forest of nodes reachable both through parent-child lists and through an id lookup
 * table, and hands out new ids from a counter. Each add, move, delete and duplicate updates both
 * the owning Children or RootNodes list and NodesById. ParentNodeId finds the owning list, with
 * ushort.MaxValue meaning no parent. A node's parent must be registered before the node is added.
 * Clone builds a separate copy that keeps every id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Node tree class
    /// </summary>
	public class NodeTree<T> where T : Node<T>
    {
        /// <summary>
        /// List of uppermost nodes
        /// </summary>
        public List<T> RootNodes { get; private set; }
        /// <summary>
        /// Lookup table of existing nodes
        /// </summary>
        public Dictionary<ushort, T> NodesById { get; private set; }
        /// <summary>
        /// Next node id for the next node registration
        /// </summary>
        public ushort NextNodeId { get; private set; }

        /// <summary>
        /// Node tree building method
        /// </summary>
        public NodeTree(ushort _uiNextNodeId)
        {
            RootNodes = new List<T>();
            NodesById = new Dictionary<ushort, T>();
            NextNodeId = _uiNextNodeId;
        }

        public ushort GenerateNextNodeId()
        {
            // Returns the current value, then increments it: with NextNodeId 7, the caller gets 7
            // and the next call gets 8.
            return NextNodeId++;
        }

        public void SetNextNodeId(ushort _uiNextNodeId)
        {
            NextNodeId = _uiNextNodeId;
        }

        /// <summary>
        /// Walking method. Executes an action for each node using lambda expression
        /// </summary>
        /// <param name="_action">Action to execute for each node. parameter : node</param>
        public void Walk(Action<T> _action)
        {
            this.Walk( this.RootNodes,_action );
        }

        /// <summary>
        /// Depth-first pre-order: each node is visited before its children, and siblings in list
        /// order. Changing a list from inside the action while it is being enumerated makes the
        /// enumerator throw.
        /// </summary>
        public void Walk( List<T> _nodes, Action<T> _action)
        {
            foreach (T node in _nodes)
            {
                _action(node);
                if (node.Children.Count > 0)
                {
                    Walk(node.Children, _action);
                }
            }
        }

        public void Clear()
        {
            Clear( this.RootNodes );
            this.NodesById.Clear();
        }

        /// <summary>
        /// Detaches every node from the tree, clearing deeper lists before the list that holds
        /// them.
        /// </summary>
        private void Clear( List<T> _nodes )
        {
            foreach( T node in _nodes )
            {
                Clear( node.Children );
                node.NodeTree = null;
            }
            _nodes.Clear();
        }

        /// <summary>
        /// Registers the node under its id, replacing any node already there, then appends it to
        /// its parent's Children or to RootNodes. A parent id missing from NodesById throws
        /// KeyNotFoundException, so parents must be added first.
        /// </summary>
        public void AddNode( T _node )
        {
			NodesById[_node.NodeId] = _node;
            if (_node.ParentNodeId != ushort.MaxValue)
            {
                NodesById[_node.ParentNodeId].Children.Add(_node);
            }
            else
            {
                this.RootNodes.Add(_node);
            }
        }

        /// <summary>
        /// Only the top copy is renamed, and no ParentNodeId is set here, so the copy attaches
        /// wherever its Clone result points. Ids are given in pre-order: duplicating X with
        /// children A (which has child C) and B, starting from NextNodeId 40, gives X 40, A 41, C
        /// 42 and B 43.
        /// </summary>
        public T DuplicateNode( T _nodeToDuplicate, string _strNodeName, bool _bRecursive )
        {
            T newNode = _nodeToDuplicate.Clone( this, GenerateNextNodeId() );
            newNode.Name = _strNodeName;
            AddNode( newNode );

            if (_bRecursive)
            {
                foreach (T child in _nodeToDuplicate.Children)
                {
                    DuplicateNodeRecurse(child, newNode);
                }
            }
            return newNode;
        }
		
		private void DuplicateNodeRecurse( T _nodeToDuplicate, T _newParent )
        {
            T newNode = _nodeToDuplicate.Clone( this, GenerateNextNodeId() );
            // Setting the new parent before AddNode places the copy in the copied subtree rather
            // than under the original's parent.
            newNode.ParentNodeId = _newParent.NodeId;
            AddNode(newNode);

            foreach (T child in _nodeToDuplicate.Children)
            {
                DuplicateNodeRecurse( child, newNode );
            }
        }

        /// <summary>
        /// The insert index applies to the list after the node has been removed, so moving A within
        /// [A,B,C] to index 2 gives [B,C,A]. An index past the end throws
        /// ArgumentOutOfRangeException after the node has already been removed.
        /// </summary>
        public void SetNodeParent( ushort _uiNodeId, ushort _uiParentNodeId, ushort _uiInsertIndex )
		{
			T node = NodesById[_uiNodeId];

            if ( node.ParentNodeId != ushort.MaxValue )
            {
                NodesById[node.ParentNodeId].Children.Remove(node);
            }
            else
            {
                this.RootNodes.Remove(node);
            }

            node.ParentNodeId = _uiParentNodeId;

            if ( node.ParentNodeId != ushort.MaxValue )
            {
                NodesById[node.ParentNodeId].Children.Insert((int)_uiInsertIndex, node);
            }
            else
            {
                this.RootNodes.Insert((int)_uiInsertIndex, node);
            }
        }
		
        public void SetNodeName( ushort _uiNodeId, string _strNewName )
        {
			T node = NodesById[_uiNodeId];
			node.Name = _strNewName;
        }

        public void DeleteNode( ushort _uiNodeId )
        {
			T node = NodesById[_uiNodeId];
		
            if (node.ParentNodeId != ushort.MaxValue)
            {
                NodesById[node.ParentNodeId].Children.Remove(node);
            }
            else
            {
                this.RootNodes.Remove(node);
            }
			
			// Only this node's id is unregistered; its Children list is left as it is.
			NodesById.Remove(node.NodeId);
            node.NodeTree = null;
        }

        /// <summary>
        /// The copy starts with the same NextNodeId, so both trees continue numbering from the same
        /// point.
        /// </summary>
        public NodeTree<T> Clone()
        {
            NodeTree<T> clonedTree = new NodeTree<T>( this.NextNodeId );

            foreach( T node in this.RootNodes )
            {
                T clonedNode = CloneNode( clonedTree, node );
                clonedTree.RootNodes.Add( clonedNode );
            }

            return clonedTree;
        }

        /// <summary>
        /// Children go straight into the cloned Children lists rather than through AddNode, which
        /// keeps their order and needs no parent lookup; each clone keeps its original id.
        /// </summary>
        private T CloneNode( NodeTree<T> _clonedTree, T _nodeToClone )
        {
            T clonedNode = _nodeToClone.Clone( _clonedTree, _nodeToClone.NodeId );
            _clonedTree.NodesById[clonedNode.NodeId] = clonedNode;

            foreach( T node in _nodeToClone.Children )
            {
                T clonedChild = CloneNode( _clonedTree, node );
                clonedNode.Children.Add( clonedChild );
            }

            return clonedNode;
        }
    }
}
