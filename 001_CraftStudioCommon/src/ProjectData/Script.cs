/*
 * Holds a project script that is either a visual node graph or Lua source text, plus a list of
 * typed properties with default values. New scripts start with Awake and Update events, as two
 * event nodes or as a Lua stub. Serialize and Deserialize write and read a versioned binary layout
 * whose fields must stay in the same order. Visual nodes live in NodesById and link to each other
 * by id through UpNodeId, DownNodeId, ChildNodeId and pluggable hole slots, with UInt32.MaxValue
 * meaning no link. The attach, detach, duplicate and delete methods update both ends of each link,
 * and SerializeToLua walks top-level event nodes to produce Lua.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class Script : Asset
	{
	    public bool IsVisual;
		/// <summary>
		/// Version written by Serialize. Deserialize rejects newer streams and uses lower numbers
		/// to skip fields added later: Lua state and content from 2, properties from 3, the visual
		/// flag from 4.
		/// </summary>
		public const UInt16 CurrentFormatVersion = 11;
        /// <summary>
        /// Id handed out by CreateScriptProperty. It is saved and restored with the script so new
        /// properties get fresh ids after a reload.
        /// </summary>
        private UInt16 muiNextScriptPropertyId;
        /// <summary>
        /// Used only by text scripts. Deserialize resets it to 0 unless the caller asks to keep
        /// transient state.
        /// </summary>
        public Int32 LatestStateIndex;
        public string Content = string.Empty;
        /// <summary>
        /// Same ScriptProperty objects as ScriptProperties, keyed by id. The create, remove and
        /// load paths add to or remove from both collections together.
        /// </summary>
        public Dictionary<UInt16, ScriptProperty> ScriptPropertiesById { get; private set; }
        public List<ScriptProperty> ScriptProperties { get; private set; }

        /// <summary>
        /// Deserialize passes _bNew false, which leaves IsVisual false, NodesById null and Content
        /// empty so the stream can fill them in.
        /// </summary>
        public Script(UInt16 _uiId, Boolean _bNew, Boolean _bIsVisual = true)
            : base(_uiId)
        {
            this.ScriptProperties = new List<ScriptProperty>();
            this.ScriptPropertiesById = new Dictionary<UInt16, ScriptProperty>();

            if (_bNew)
            {
                this.IsVisual = _bIsVisual;
                if (this.IsVisual)
                {
                    // NodesById is created only here and in Deserialize for visual scripts, so the
                    // node methods below assume a visual script.
                    this.NodesById = new Dictionary<UInt32, ScriptNode>();

                    // The node counter starts at 0, so in a new script Awake gets id 0 and Update
                    // gets id 1.
                    ScriptNode vAwakeNode = new ScriptNode(this.GenerateNextScriptNodeId());
                    vAwakeNode.Data.SetupAsEvent(ScriptNodeEventType.Awake);
                    vAwakeNode.Position = new Point(-192, -96);
                    this.NodesById[vAwakeNode.NodeId] = vAwakeNode;

                    ScriptNode vUpdateNode = new ScriptNode(this.GenerateNextScriptNodeId());
                    vUpdateNode.Data.SetupAsEvent(ScriptNodeEventType.Update);
                    vUpdateNode.Position = new Point(192, -96);
                    this.NodesById[vUpdateNode.NodeId] = vUpdateNode;
                }
                else
                {
                    // Text scripts start with empty Awake and Update functions on Behavior.
                    this.Content = "function Behavior:Awake()\n    \nend\n\nfunction Behavior:Update()\n    \nend\n";
                }
            }
        }

        /// <summary>
        /// Post-increment returns the current counter and advances it, so a counter of 5 returns id
        /// 5 and leaves 6. UInt32.MaxValue is never issued because every link field uses that value
        /// to mean no node.
        /// </summary>
        private UInt32 GenerateNextScriptNodeId()
        {
            if (this.muiNextNodeId < UInt32.MaxValue)
            {
                return this.muiNextNodeId++;
            }
            throw new InvalidOperationException("Maximum node count has been reached. Can't create new node entry.");
        }

        /// <summary>
        /// Layout: type byte, format version and visual flag. Then either node count, next node id
        /// and each node, or state index and content text. Then property count, next property id,
        /// and for each property its id, name, type byte and a type-specific default.
        /// </summary>
        public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((Byte)ProjectEntryType.Script);

			_writer.Write(CurrentFormatVersion);

		    _writer.Write(this.IsVisual);

		    // Write either script or node list
            if (this.IsVisual)
            {
                // Written as UInt32 to match the ReadUInt32 in Deserialize.
                _writer.Write((UInt32) this.NodesById.Count);
                // The counter is saved as well as the nodes, so ids of deleted nodes are not
                // handed out again after a reload.
                _writer.Write(this.muiNextNodeId);

                foreach (ScriptNode node in this.NodesById.Values)
                {
                    node.Serialize(_writer);
                }
            }
            else
            {
                _writer.Write(this.LatestStateIndex);
                _writer.Write(this.Content);
            }

            // Write in script properties
            _writer.Write((UInt16) this.ScriptProperties.Count);
            // The property counter is saved for the same reason as the node counter.
            _writer.Write(this.muiNextScriptPropertyId);
            foreach (ScriptProperty scriptProperty in this.ScriptProperties)
		    {
		        _writer.Write(scriptProperty.Id);
		        _writer.Write(scriptProperty.PropertyName);
		        _writer.Write((Byte) scriptProperty.PropertyType);

		        // Only these three types write a default. A property of any other type writes
		        // nothing here, and Deserialize likewise reads nothing for it.
		        switch (scriptProperty.PropertyType)
		        {
                    case ScriptProperty.ScriptPropertyType.Boolean:
		                _writer.Write(scriptProperty.DefaultValue.BooleanValue);
		                break;
                    case ScriptProperty.ScriptPropertyType.Number:
		                _writer.Write(scriptProperty.DefaultValue.NumberValue);
		                break;
                    case ScriptProperty.ScriptPropertyType.String:
		                _writer.Write(scriptProperty.DefaultValue.StringValue);
		                break;
		        }
		    }

		}
        /// <summary>
        /// The asset id comes from the caller, not the stream. A wrong leading type byte throws
        /// InvalidDataException, and a version above CurrentFormatVersion throws
        /// NotSupportedException.
        /// </summary>
        public static Script Deserialize(UInt16 _uiId, BinaryReader _reader, Boolean _bKeepTransientState)
		{
            ProjectEntryType vType = (ProjectEntryType)_reader.ReadByte();
			if (vType != ProjectEntryType.Script)
			{
				throw new InvalidDataException();
			}
            UInt16 vuiVersion = _reader.ReadUInt16();
			if (vuiVersion > CurrentFormatVersion)
			{
				throw new NotSupportedException();
			}

			Script script = new Script(_uiId, false);

			// Streams older than version 4 carry no flag, so IsVisual stays false from the
			// constructor and the rest is read as a text script.
			if (vuiVersion >= 4)
			{
			    script.IsVisual = _reader.ReadBoolean();
			}
            if (script.IsVisual)
            {
                script.NodesById = new Dictionary<uint, ScriptNode>();

                UInt32 vNodeCount = _reader.ReadUInt32();
                // Restored before nodes are read so later CreateNode calls continue after the
                // saved counter.
                script.muiNextNodeId = _reader.ReadUInt32();
                for (UInt32 vIndex = 0; vIndex < vNodeCount; vIndex++)
                {
                    ScriptNode node = ScriptNode.Deserialize(_reader, vuiVersion);
                    script.NodesById[node.NodeId] = node;

                    // Nested slots may reference their own node, which would
                    // cause a recursion crash when the script is opened
                    foreach (object value in node.Data.HoleValues)
                    {
                        // A pluggable hole that points at its own node is set to UInt32.MaxValue,
                        // which marks the hole as empty.
                        var pieceHole = value as ScriptNodeHolePluggable;
                        if (pieceHole != null && pieceHole.NodeId == node.NodeId)
                        {
                            Console.WriteLine("Script {0}: found recursive reference in node {1} of type {2}, clearing", script.Id, node.NodeId, node.Data.NodeType);
                            // Clearing here lets the script load instead of failing.
                            pieceHole.NodeId = UInt32.MaxValue;
                        }
                    }
                }
                // Verify references once all nodes are loaded
                foreach (ScriptNode node in script.NodesById.Values)
                {
                    // Can't know for sure that an upnode is a STACK/CHAIN until we've
                    // loaded every node
                    if (node.UpNodeId != UInt32.MaxValue && !script.NodesById.ContainsKey(node.UpNodeId))
                    {
                        Console.WriteLine("Script {0}: found orphaned node {1} of type {2}, resetting as top-level node", script.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }
                    if (node.UpNodeId == node.NodeId)
                    {
                        Console.WriteLine("Script {0}: found node {1} of type {2} parented to itself, resetting as top-level node", script.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }
                }
            }
            // Else it's a Lua script
            else
            {
                // Version 1 streams store no text data, so Content stays empty and
                // LatestStateIndex stays 0.
                if (vuiVersion >= 2)
                {
                    script.LatestStateIndex = _reader.ReadInt32();
                    // The stored value is still read before being discarded, so the reader stays
                    // at the right position for Content.
                    if (!_bKeepTransientState)
                    {
                        script.LatestStateIndex = 0;
                    }
                    script.Content = _reader.ReadString();
                }
            }

		    // Streams before version 3 have no properties, so both collections stay empty and the
		    // property counter stays 0.
		    if (vuiVersion >= 3)
		    {
                // Read in script properties
                UInt16 vuiPropertyCount = _reader.ReadUInt16();
                script.muiNextScriptPropertyId = _reader.ReadUInt16();
                for (Int32 vPropertyIndex = 0; vPropertyIndex < vuiPropertyCount; vPropertyIndex++)
                {
                    ushort vPropertyId = _reader.ReadUInt16();
                    string vPropertyName = _reader.ReadString();
                    ScriptProperty scriptProperty = new ScriptProperty(vPropertyId, vPropertyName);
                    // The byte is cast without a range check. A type outside the three cases below
                    // reads no default.
                    scriptProperty.PropertyType = (ScriptProperty.ScriptPropertyType) _reader.ReadByte();
                    switch (scriptProperty.PropertyType)
                    {
                        case ScriptProperty.ScriptPropertyType.Boolean:
                            scriptProperty.DefaultValue.BooleanValue = _reader.ReadBoolean();
                            break;
                        case ScriptProperty.ScriptPropertyType.Number:
                            scriptProperty.DefaultValue.NumberValue = _reader.ReadDouble();
                            break;
                        case ScriptProperty.ScriptPropertyType.String:
                            scriptProperty.DefaultValue.StringValue = _reader.ReadString();
                            break;
                    }

                    script.ScriptProperties.Add(scriptProperty);
                    script.ScriptPropertiesById[scriptProperty.Id] = scriptProperty;
                }
            }

            return script;
        }

		public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
		{
			// Nothing needed for now
		}

        /// <summary>
        /// The new property takes the next id and the placeholder name "NewVar" and is added to
        /// both collections. Its type and default are whatever the ScriptProperty constructor sets.
        /// </summary>
        public ScriptProperty CreateScriptProperty()
        {
            ScriptProperty scriptProperty = new ScriptProperty(this.muiNextScriptPropertyId, "NewVar");
            this.ScriptProperties.Add(scriptProperty);
            this.ScriptPropertiesById[this.muiNextScriptPropertyId] = scriptProperty;
            this.muiNextScriptPropertyId++;
            return scriptProperty;
        }

        /// <summary>
        /// Removes the property from both collections. An unknown id does nothing.
        /// </summary>
        public void RemoveScriptProperty(ushort _uiPropertyId)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                this.ScriptPropertiesById.Remove(_uiPropertyId);
                this.ScriptProperties.Remove(scriptProperty);
            }
        }

        /// <summary>
        /// An unknown id does nothing.
        /// </summary>
        public void SetScriptPropertyName(ushort _uiPropertyId, string _strName)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyName = _strName;
            }
        }

        /// <summary>
        /// Only the type changes. The default fields are left as they are, and only the one
        /// matching the new type is serialized.
        /// </summary>
        public void SetScriptPropertyType(ushort _uiPropertyId, ScriptProperty.ScriptPropertyType _propertyType)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyType = _propertyType;
            }
        }

        /// <summary>
        /// Only the argument that matches the property's current type is stored. For a Number
        /// property, only _fDefaultDoubleValue is kept and the bool and string arguments are
        /// ignored, so set the type before the default.
        /// </summary>
        public void SetScriptPropertyDefaultValue(ushort _uiPropertyId, bool _bDefaultBoolValue,
            double _fDefaultDoubleValue, string _strDefaultStringValue)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                switch (scriptProperty.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        scriptProperty.DefaultValue.BooleanValue = _bDefaultBoolValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        scriptProperty.DefaultValue.NumberValue = _fDefaultDoubleValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        scriptProperty.DefaultValue.StringValue = _strDefaultStringValue;
                        break;
                }
            }
        }

        #region VISUAL

        /// <summary>
        /// Stays null for text scripts, so every method in this region needs a visual script.
        /// </summary>
        public Dictionary<UInt32, ScriptNode> NodesById;
        private UInt32 muiNextNodeId;

	    /// <summary>
	    /// The node is added to the dictionary without links. Link it afterwards with AttachNode or
	    /// AttachNodePiece.
	    /// </summary>
	    public ScriptNode CreateNode(Point _pPosition, ScriptNodeData _nodeData)
	    {
            ScriptNode newNode = new ScriptNode(GenerateNextScriptNodeId(), _pPosition, _nodeData);
            this.NodesById[newNode.NodeId] = newNode;
	        return newNode;
	    }

        /// <summary>
        /// Copies the stack from the start node down to the end node, including nested child stacks
        /// and plugged pieces, and moves the copy's top node to the given position. The copy is
        /// added to NodesById but not linked into any stack.
        /// </summary>
        public ScriptNode DuplicateNodeString(Point _pPosition, uint _uiStartNodeId, uint _uiEndNodeId)
        {
            ScriptNode duplicateStartNode = this.DuplicateNodeRecurse(_uiStartNodeId, _uiEndNodeId);
            duplicateStartNode.Position = _pPosition;
            return duplicateStartNode;
        }

        /// <summary>
        /// The duplicate's id is taken before recursing so copied children and pieces can set their
        /// UpNodeId to it. Plugged pieces and child stacks are always copied in full. Down links
        /// are followed until _uiEndNodeId is reached, or to the bottom of a nested stack that does
        /// not contain it.
        /// </summary>
        private ScriptNode DuplicateNodeRecurse(uint _uiNodeId, uint _uiEndNodeId)
        {
            ScriptNode node = this.NodesById[_uiNodeId];
            UInt32 vuiDupeNodeId = GenerateNextScriptNodeId();
            List<object> holeList = new List<object>();
            foreach (object holeValue in node.Data.HoleValues)
            {
                ScriptNodeHolePluggable pieceHole = holeValue as ScriptNodeHolePluggable;
                if (pieceHole != null)
                {
                    ScriptNodeHolePluggable pieceHoleDupe = pieceHole.DuplicateRawValue();
                    // An empty hole keeps its copied value with no node behind it.
                    if (pieceHole.NodeId != UInt32.MaxValue)
                    {
                        ScriptNode pluggedNode = this.DuplicateNodeRecurse(pieceHole.NodeId, _uiEndNodeId);
                        pieceHoleDupe.NodeId = pluggedNode.NodeId;
                        // holeList.Count, taken before this hole is added, is the hole's index in
                        // the new node.
                        pluggedNode.UpNodeHoleIndex = (Byte) holeList.Count;
                        pluggedNode.UpNodeId = vuiDupeNodeId;
                    }
                    holeList.Add(pieceHoleDupe);
                }
                else
                {
                    // Values that are not pluggable holes are added to the new list as they are.
                    holeList.Add(holeValue);
                }
            }
            ScriptNodeData nodeData = new ScriptNodeData(node.Data.NodeType, holeList);
            ScriptNode dupeNode = new ScriptNode(vuiDupeNodeId, node.Position, nodeData);
            this.NodesById[dupeNode.NodeId] = dupeNode;

            if (node.ChildNodeId != UInt32.MaxValue)
            {
                ScriptNode childNode = this.DuplicateNodeRecurse(node.ChildNodeId, _uiEndNodeId);
                dupeNode.ChildNodeId = childNode.NodeId;
                childNode.UpNodeId = vuiDupeNodeId;
            }
            // The down link of the end node is not followed, so the copied string ends there with
            // no down node.
            if (_uiNodeId != _uiEndNodeId && node.DownNodeId != UInt32.MaxValue)
            {
                ScriptNode downNode = this.DuplicateNodeRecurse(node.DownNodeId, _uiEndNodeId);
                dupeNode.DownNodeId = downNode.NodeId;
                downNode.UpNodeId = vuiDupeNodeId;
            }

            return dupeNode;
        }

        /// <summary>
        /// Detaching first lets the neighbours skip over the string and clears the end node's
        /// DownNodeId. The recursive delete then stops at the end node instead of deleting the rest
        /// of the stack.
        /// </summary>
        public void DeleteNodeString(uint _uiStartNodeId, uint _uiEndNodeId)
        {
            this.DetachNodeString(_uiStartNodeId, _uiEndNodeId);
            this.RecurseDeleteNode(this.NodesById[_uiStartNodeId]);
        }

	    /// <summary>
	    /// Removes the node along with every piece plugged into it, its child stack and every node
	    /// below it through DownNodeId. It does not unlink the node from its up node, so callers
	    /// detach first.
	    /// </summary>
	    private void RecurseDeleteNode(ScriptNode _node)
	    {
            foreach (object holeValue in _node.Data.HoleValues)
	        {
	            ScriptNodeHolePluggable pieceHole = holeValue as ScriptNodeHolePluggable;
                if (pieceHole != null && pieceHole.NodeId != UInt32.MaxValue)
                {
                    this.RecurseDeleteNode(this.NodesById[pieceHole.NodeId]);
                }
            }
            if (_node.ChildNodeId != UInt32.MaxValue)
            {
                this.RecurseDeleteNode(this.NodesById[_node.ChildNodeId]);
            }
            if (_node.DownNodeId != UInt32.MaxValue)
            {
                this.RecurseDeleteNode(this.NodesById[_node.DownNodeId]);
            }
            this.NodesById.Remove(_node.NodeId);
	    }

        /// <summary>
        /// Inserts the stack that starts at the given node either as the first child of the up node
        /// or directly below it. Whatever was there before is hung under the bottom of the inserted
        /// stack. For example, if U has down node D and stack A then B is attached below U, the
        /// result is U, A, B, D.
        /// </summary>
        public void AttachNode(uint _uiNodeId, uint _uiUpNodeId, Boolean _bAsChild)
        {
            // Sanity checks
            ScriptNode node = this.NodesById[_uiNodeId];
            // The node must be a free top node. Detach it first.
            if (node.UpNodeId != UInt32.MaxValue)
            {
                throw new InvalidOperationException(string.Format("Node {0} already has an upnode", node.NodeId));
            }
            if (node.NodeId == _uiUpNodeId)
            {
                throw new InvalidOperationException(string.Format("Cannot parent {0} to itself", node.NodeId));
            }

            // Get the updates we need to make
            ScriptNode upNode = this.NodesById[_uiUpNodeId];
            // Walks down to the last node of the stack being inserted, where any displaced node
            // will be attached.
            ScriptNode endNode = node;
	        while (endNode.DownNodeId != UInt32.MaxValue)
	        {
                endNode = this.NodesById[endNode.DownNodeId];
	        }
            // endNode is set to the bottom most node on the stack


	        // Make updates
	        node.UpNodeId = upNode.NodeId;

	        if (_bAsChild)
	        {
	            if (upNode.ChildNodeId != UInt32.MaxValue)
	            {
                    ScriptNode oldChild = this.NodesById[upNode.ChildNodeId];
                    oldChild.UpNodeId = endNode.NodeId;
	                endNode.DownNodeId = oldChild.NodeId;
	            }
                upNode.ChildNodeId = node.NodeId;
            }
            else
            {
                if (upNode.DownNodeId != UInt32.MaxValue)
                {
                    ScriptNode oldDown = this.NodesById[upNode.DownNodeId];
                    oldDown.UpNodeId = endNode.NodeId;
                    endNode.DownNodeId = oldDown.NodeId;
                }
                upNode.DownNodeId = node.NodeId;
            }
        }

        /// <summary>
        /// Plugs a node into hole _uiHoleIndex of the up node and records that index on the node so
        /// DetachNodePiece can find the hole again.
        /// </summary>
        public void AttachNodePiece(UInt32 _uiNodeId, UInt32 _uiUpNodeId, Byte _uiHoleIndex)
        {
            // Sanity checks
            ScriptNode node = this.NodesById[_uiNodeId];
            if (node.UpNodeId != UInt32.MaxValue)
            {
                throw new InvalidOperationException(string.Format("Node {0} already has an upnode", node.NodeId));
            }
            if (node.NodeId == _uiUpNodeId)
            {
                throw new InvalidOperationException(string.Format("Cannot parent {0} to itself", node.NodeId));
            }

            // Get the updates we need to make
            ScriptNode upNode = this.NodesById[_uiUpNodeId];

            // Make updates
            node.UpNodeId = upNode.NodeId;
            node.UpNodeHoleIndex = _uiHoleIndex;

            // The cast throws if the hole at that index is not a pluggable hole.
            ScriptNodeHolePluggable pieceHole = (ScriptNodeHolePluggable)upNode.Data.HoleValues[_uiHoleIndex];
            pieceHole.NodeId = _uiNodeId;
        }

        /// <summary>
        /// Undoes AttachNodePiece after checking that the hole's type accepts pieces and that the
        /// hole points back at this node. Byte.MaxValue in UpNodeHoleIndex means not plugged into
        /// any hole.
        /// </summary>
        public void DetachNodePiece(UInt32 _uiNodeId)
        {
            // Sanity checks
            ScriptNode node = this.NodesById[_uiNodeId];
            if (node.UpNodeId == UInt32.MaxValue)
            {
                throw new InvalidOperationException(string.Format("Node {0} doesn't have an upnode", _uiNodeId));
            }

            // Get the updates we need to make
            ScriptNode upNode = this.NodesById[node.UpNodeId];
            ScriptNodeHolePluggable pieceHole = (ScriptNodeHolePluggable)upNode.Data.HoleValues[node.UpNodeHoleIndex];

            if (node.UpNodeHoleIndex == Byte.MaxValue ||
                !ScriptNodeData.HoleTypeAcceptsNodePiece(ScriptNodeData.sNodeTypeInfos[upNode.Data.NodeType].HoleTypes[node.UpNodeHoleIndex])
                || pieceHole.NodeId != node.NodeId)
            {
                throw new InvalidOperationException(string.Format("Node {0} isn't parented to hole index {1} in upnode {2}",
                    _uiNodeId, node.UpNodeHoleIndex, node.UpNodeId));
            }

            // Make updates
            pieceHole.NodeId = UInt32.MaxValue;
            node.UpNodeHoleIndex = Byte.MaxValue;
            node.UpNodeId = UInt32.MaxValue;
        }

        /// <summary>
        /// Cuts the run from start to end out of its stack and joins start's former up node to
        /// end's former down node. For example, with A, S, E, B, where A links to S as either down
        /// node or child, cutting S to E leaves A linked to B, and S to E becomes a free string.
        /// </summary>
        public void DetachNodeString(uint _uiStartNodeId, uint _uiEndNodeId)
        {
            // Sanity checks
            ScriptNode startNode;
            if (!this.NodesById.TryGetValue(_uiStartNodeId, out startNode))
            {
                throw new ArgumentException(string.Format("Start node {0} could not be found", _uiStartNodeId));
            }
            ScriptNode endNode;
            if (!this.NodesById.TryGetValue(_uiEndNodeId, out endNode))
            {
                throw new ArgumentException(string.Format("End node {0} could not be found", _uiEndNodeId));
            }
            // Can't do a sanity check on the relationship between start/end nodes
            // because if one is disabled then it may no longer be in the hierarchy

            // Get the updates we need to make
            UInt32 vuiUpNodeId = startNode.UpNodeId;
            // Both neighbours are read before any link changes.
            UInt32 vuiDownNodeId = endNode.DownNodeId;
            if (vuiUpNodeId != UInt32.MaxValue)
            {
                ScriptNode upNode = this.NodesById[vuiUpNodeId];
                if (upNode.DownNodeId == startNode.NodeId)
                {
                    upNode.DownNodeId = vuiDownNodeId;
                }
                else if (upNode.ChildNodeId == startNode.NodeId)
                {
                    upNode.ChildNodeId = vuiDownNodeId;
                }
                else
                {
                    // Thrown before any link has been changed, so the graph is left as it was.
                    throw new InvalidOperationException(string.Format("Node {0} is not a down node or child node of node {1}", _uiStartNodeId, vuiUpNodeId));
                }
                startNode.UpNodeId = UInt32.MaxValue;
            }

            // Make updates
            if (vuiDownNodeId != UInt32.MaxValue)
            {
                ScriptNode downNode = this.NodesById[vuiDownNodeId];
                // If the start node had no up node, this makes the down node a top-level node,
                // with UpNodeId set to UInt32.MaxValue.
                downNode.UpNodeId = vuiUpNodeId;
                endNode.DownNodeId = UInt32.MaxValue;
            }
        }

	    #endregion VISUAL

        #region COMPILATION

        /// <summary>
        /// Starts with a header naming the API version, then adds the Lua for each top-level event
        /// node in dictionary enumeration order. Nodes not reachable from such an event are not
        /// output by this loop. ScriptNode.SerializeToLua receives this script, starting at depth
        /// 0.
        /// </summary>
        public string SerializeToLua(ushort _uiScriptAPIVersion)
	    {
            string strOutput = String.Format("-- Converted from visual script\n-- Script API Version: {0}\n\n",
               _uiScriptAPIVersion);

            foreach (ScriptNode node in this.NodesById.Values)
            {
                if (node.UpNodeId == UInt32.MaxValue && node.Data.NodeType == ScriptNodeType.Event)
                {
                    strOutput += node.SerializeToLua(this, 0, _uiScriptAPIVersion);
                }
            }

            return strOutput;
        }

        #endregion COMPILATION
    }
}
