/*
 * Represents one node of a visual script graph and converts it to two forms: a fixed-order binary
 * record through Serialize and Deserialize, and Lua source text through SerializeToLua. Nodes
 * refer to each other only by numeric id, through UpNodeId, DownNodeId and ChildNodeId.
 * UInt32.MaxValue means there is no link, and SerializeToLua resolves linked ids through the
 * NodesById table of the Script passed in. Lua generation is recursive: a node writes its own
 * code, then renders its child chain one indentation level deeper, then renders its down chain at
 * the same level. The settings of each node live in Data.HoleValues, whose index layout is
 * different for every node type and must match the casts in SerializeToLua.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using System.Globalization;

using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// A graph node identified by NodeId. Its neighbours are held as ids rather than object
    /// references, so a node can be written and read on its own, and its links are looked up
    /// through the script's id table only when Lua is generated.
    /// </summary>
    public class ScriptNode
    {
        /// <summary>
        /// Creates a node at Point.Zero with a new ScriptNodeData. Deserialize uses this overload
        /// and then overwrites the links, hole index and position, and fills Data from the stream.
        /// </summary>
        public ScriptNode( uint _uiNodeId )
            : this(
                _uiNodeId,
                Point.Zero,
                new ScriptNodeData() )
        {
        }

        /// <summary>
        /// Stores the id, position and data object as given. The link fields keep their
        /// UInt32.MaxValue defaults and UpNodeHoleIndex keeps 255 until the caller changes them.
        /// </summary>
        public ScriptNode(
            uint _uiNodeId,
            Point _pPosition,
            ScriptNodeData _data )
        {
            NodeId = _uiNodeId;
            Position = _pPosition;
            Data = _data;
        }

        // Data
        public ScriptNodeData Data
        {
            get;
            // Only the constructors assign Data, so the same object stays in place for the node's
            // lifetime. Deserialize fills that existing object through Data.Deserialize instead of
            // replacing it.
            private set;
        }
        /// <summary>
        /// Written as a single byte between ChildNodeId and Position in the binary record. This
        /// class only copies the value; SerializeToLua never reads it.
        /// </summary>
        public byte UpNodeHoleIndex = 255;

        // Links
        public uint UpNodeId = UInt32.MaxValue;
        /// <summary>
        /// The next node in the same sequence. SerializeToLua appends it after a line break at the
        /// same indentation level. The If and ElseIf cases also check its node type to decide
        /// whether to close their block.
        /// </summary>
        public uint DownNodeId = UInt32.MaxValue;
        /// <summary>
        /// The first node of the nested body of block nodes such as events, if branches, loops and
        /// comments. It is rendered one level deeper. It is emitted only by the cases that read it;
        /// for every other node type it is ignored when generating Lua.
        /// </summary>
        public uint ChildNodeId = UInt32.MaxValue;

        // Id and position
        public uint NodeId;
        /// <summary>
        /// The node's 2D location, saved with the node. SerializeToLua never uses it, so moving a
        /// node does not change the generated Lua.
        /// </summary>
        public Point Position;

        #region Serialize / Deserialize

        /// <summary>
        /// Writes the record in a fixed order: id, up, down and child links, the hole index byte,
        /// the position, then the data block. Deserialize reads the same sequence, so any
        /// reordering or insertion here must be mirrored there, or existing records will be read
        /// into the wrong fields. For example, the four uint values take the first 16 bytes, so the
        /// hole index byte sits at offset 16.
        /// </summary>
        public void Serialize( BinaryWriter _writer )
        {
            _writer.Write( NodeId );
            _writer.Write( UpNodeId );
            _writer.Write( DownNodeId );
            _writer.Write( ChildNodeId );
            _writer.Write( UpNodeHoleIndex );
            // BinaryWriter has no built-in overload for Point. This call and ReadPoint in
            // Deserialize must stay paired so both sides encode the position the same way.
            _writer.Write( Position );
            // Written last, after all the fixed-size fields. Deserialize reads it last as well,
            // passing the format version through.
            Data.Serialize( _writer );
        }

        /// <summary>
        /// Rebuilds a node from a record written by Serialize. The id is read first because it is
        /// the constructor argument. The links, hole index and position then overwrite the
        /// constructor defaults, and the new ScriptNodeData reads its own portion using
        /// _uiFormatVersion. The links come back as plain ids and are looked up later, when
        /// SerializeToLua follows them through NodesById.
        /// </summary>
        public static ScriptNode Deserialize( BinaryReader _reader, ushort _uiFormatVersion )
        {
            // ReadUInt32 runs as the constructor argument, so the id is consumed before the link
            // fields below. This matches the order in which Serialize wrote them.
            ScriptNode l_newNode = new ScriptNode( _reader.ReadUInt32() );
            l_newNode.UpNodeId = _reader.ReadUInt32();
            l_newNode.DownNodeId = _reader.ReadUInt32();
            l_newNode.ChildNodeId = _reader.ReadUInt32();
            l_newNode.UpNodeHoleIndex = _reader.ReadByte();

            // Must read exactly what the Point write in Serialize produced; otherwise the data
            // block that follows would start at the wrong offset.
            l_newNode.Position = _reader.ReadPoint();

            // Only the data block receives the format version. Every field before it is read the
            // same way whatever the version.
            l_newNode.Data.Deserialize( _reader, _uiFormatVersion );

            return l_newNode;
        }

        #endregion


        /// <summary>
        /// Builds Lua text for this node and, recursively, for its child chain and down chain.
        /// _iIndentationLevel counts nesting depth at four spaces per level. Children are rendered
        /// at level + 1 and the down chain at the same level. Expression nodes produce inline text
        /// for the hole objects to insert; statement nodes produce whole lines. _uiScriptAPIVersion
        /// is passed into every nested call, and in this method it changes only the name of the
        /// scripted-behavior lookup.
        /// </summary>
        public string SerializeToLua(
            Script _script,
            int _iIndentationLevel,
            ushort _uiScriptAPIVersion )
        {
            // Collects the result. For a node with no indentation prefix it stays empty until the
            // node's case appends text.
            string l_sSerializedNode = string.Empty;
            // For example, level 0 gives no spaces and level 2 gives eight. The prefix is used for
            // the opening text of statement-only nodes and for the end lines closing their blocks.
            string l_sIndentation = new string( ' ', _iIndentationLevel * 4 );

            // Only a node that can be a statement but never a piece gets the leading indentation.
            // Piece-only nodes, and nodes allowed in both roles, start with no spaces.
            if ( !Data.NodeTypeInfo.CanBeUsedAsPiece
                && Data.NodeTypeInfo.CanBeUsedAsStatement )
            {
                // An assignment rather than an append, because nothing has been written yet; every
                // case below appends after this prefix.
                l_sSerializedNode = l_sIndentation;
            }

            // Each case reads its settings from fixed positions in Data.HoleValues and casts them
            // directly. The stored value types for a node type must therefore match these casts,
            // or an InvalidCastException is thrown. A node type with no case here adds nothing
            // beyond the optional indentation, and its down chain is still appended after the
            // switch.
            switch ( Data.NodeType )
            {
                // Event nodes become method definitions on Behavior. Hole 0 holds the event kind,
                // cast to ScriptNodeEventType. The body is the child chain one level deeper,
                // closed by an indented end followed by a blank line, which separates the handler
                // from whatever the down chain adds next.
                case ScriptNodeType.Event:
                    {
                        // Only these four event kinds produce a header line. The cast unboxes the
                        // stored hole value as the enum.
                        switch ( (ScriptNodeEventType)Data.HoleValues[0] )
                        {
                            case ScriptNodeEventType.Awake:
                                l_sSerializedNode += "function Behavior:Awake()\n";
                                break;
                            case ScriptNodeEventType.Start:
                                l_sSerializedNode += "function Behavior:Start()\n";
                                break;
                            case ScriptNodeEventType.Update:
                                l_sSerializedNode += "function Behavior:Update()\n";
                                break;
                            // Custom message handlers take their method name from hole 1 unchanged
                            // and always get one parameter named data. A stored name of OnHit, for
                            // example, gives "function Behavior:OnHit( data )".
                            case ScriptNodeEventType.Message:
                                l_sSerializedNode
                                    += "function Behavior:" + (string)Data.HoleValues[1]
                                    + "( data )\n";
                                break;
                        }
                        // An event with no body still writes its header and the closing end, which
                        // gives an empty function.
                        if ( ChildNodeId != UInt32.MaxValue )
                        {
                            // The child call returns the whole child chain, including each child's
                            // own down nodes. The added "\n" puts the closing end on a new line.
                            l_sSerializedNode
                                += _script.NodesById[ChildNodeId]
                                   .SerializeToLua(
                                       _script,
                                       _iIndentationLevel + 1,
                                       _uiScriptAPIVersion )
                                   + "\n";
                        }
                        // Uses this node's own indentation so that end lines up with the function
                        // keyword rather than with the body.
                        l_sSerializedNode
                            += l_sIndentation + "end\n\n";
                    }
                    break;
                // Hole 0 is the pluggable condition. If the node directly below is Else or ElseIf,
                // this branch leaves the statement open so that node can continue it; otherwise it
                // writes the closing end itself.
                case ScriptNodeType.If:
                    l_sSerializedNode += "if ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " then\n";

                    // The body is rendered one level deeper and ends with a newline. If the block
                    // stays open, that newline is what separates the body from the continuation
                    // the down chain writes.
                    if ( ChildNodeId != UInt32.MaxValue )
                    {
                        l_sSerializedNode
                            += _script.NodesById[ChildNodeId]
                               .SerializeToLua(
                                   _script,
                                   _iIndentationLevel + 1,
                                   _uiScriptAPIVersion )
                               + "\n";
                    }
                    // Decides whether this if is the last branch of its statement. For the chain
                    // if, elseif, else: the if and the elseif each see a continuation directly
                    // below and skip end, and only the else writes it. The three nodes therefore
                    // form one if/elseif/else/end statement.
                    bool l_bNeedToEndBlock = true;
                    if ( DownNodeId != UInt32.MaxValue )
                    {
                        // Only the node directly below is inspected. An Else or ElseIf that sits
                        // further down, behind some other node, does not keep this block open.
                        ScriptNode l_pDownNode = _script.NodesById[DownNodeId];
                        if ( l_pDownNode.Data.NodeType == ScriptNodeType.Else
                            || l_pDownNode.Data.NodeType == ScriptNodeType.ElseIf )
                        {
                            l_bNeedToEndBlock = false;
                        }
                    }
                    if ( l_bNeedToEndBlock )
                    {
                        // No newline follows end here. The line break before the next node comes
                        // from the down-chain step after the switch.
                        l_sSerializedNode
                            += l_sIndentation + "end";
                    }
                    break;
                // Else always ends the statement. It writes end without looking at its own down
                // node, so anything below it starts a separate statement.
                case ScriptNodeType.Else:
                    l_sSerializedNode += "else\n";

                    // The else body is rendered one level deeper, like the if body, so it lines up
                    // with the branch it belongs to.
                    if ( ChildNodeId != UInt32.MaxValue )
                    {
                        l_sSerializedNode
                            += _script.NodesById[ChildNodeId]
                               .SerializeToLua(
                                   _script,
                                   _iIndentationLevel + 1,
                                   _uiScriptAPIVersion )
                               + "\n";
                    }
                    l_sSerializedNode
                        += l_sIndentation + "end";
                    break;
                // Same structure as If but writes elseif. Its text is valid Lua only directly
                // after an If or ElseIf that left its block open through the check above.
                case ScriptNodeType.ElseIf:
                    l_sSerializedNode += "elseif ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " then\n";

                    if ( ChildNodeId != UInt32.MaxValue )
                    {
                        l_sSerializedNode
                            += _script.NodesById[ChildNodeId]
                               .SerializeToLua(
                                   _script,
                                   _iIndentationLevel + 1,
                                   _uiScriptAPIVersion )
                               + "\n";
                    }
                    // Reuses the flag declared in the If case. C# switch sections share one scope,
                    // so the flag is reassigned here rather than declared again.
                    l_bNeedToEndBlock = true;
                    if ( DownNodeId != UInt32.MaxValue )
                    {
                        // Uses the same one-node check as If, so each ElseIf in a run stays open
                        // while the node directly below it is Else or ElseIf.
                        ScriptNode l_pDownNode = _script.NodesById[DownNodeId];
                        if ( l_pDownNode.Data.NodeType == ScriptNodeType.Else
                            || l_pDownNode.Data.NodeType == ScriptNodeType.ElseIf )
                        {
                            l_bNeedToEndBlock = false;
                        }
                    }
                    if ( l_bNeedToEndBlock )
                    {
                        l_sSerializedNode
                            += l_sIndentation + "end";
                    }
                    break;
                // Hole 0 is the pluggable loop condition. The body is the child chain, and the
                // loop is always closed with end at this node's indentation, whatever follows.
                case ScriptNodeType.While:
                    l_sSerializedNode += "while ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " do\n";

                    if ( ChildNodeId != UInt32.MaxValue )
                    {
                        l_sSerializedNode
                            += _script.NodesById[ChildNodeId]
                               .SerializeToLua(
                                   _script,
                                   _iIndentationLevel + 1,
                                   _uiScriptAPIVersion )
                               + "\n";
                    }
                    l_sSerializedNode
                        += l_sIndentation + "end";
                    break;
                // Numeric for loop. Hole 0 is the loop variable name, inserted unchanged; holes 1
                // and 2 are number holes placed as the start and the second for value. For
                // example, variable i with holes rendering 1 and 10 gives "for i = 1, 10 do",
                // which Lua runs for i from 1 to 10 inclusive, ten times in all.
                case ScriptNodeType.For:
                    {
                        // A plain string rather than a hole object, so it is emitted without
                        // quoting and is read by Lua as an identifier.
                        string l_sVariable = (string)Data.HoleValues[0];
                        string l_sStart = ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                        string l_sCount = ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += "for " + l_sVariable
                            + " = " + l_sStart + ", " + l_sCount
                            + " do\n";

                        // The loop body follows the same child pattern as the other block nodes:
                        // one level deeper, then a newline before end.
                        if ( ChildNodeId != UInt32.MaxValue )
                        {
                            l_sSerializedNode
                                += _script.NodesById[ChildNodeId]
                                   .SerializeToLua(
                                       _script,
                                       _iIndentationLevel + 1,
                                       _uiScriptAPIVersion )
                                   + "\n";
                        }
                        l_sSerializedNode
                            += l_sIndentation + "end";
                    }
                    break;
                // Generic for loop over a table. Hole 0 chooses the iterator, holes 1 and 2 are
                // the key and value variable names, and hole 3 is the pluggable collection. For
                // example, true, k, v and a collection rendering t give "for k, v in ipairs( t )
                // do".
                case ScriptNodeType.ForEach:
                    {
                        bool l_bIndexedValues = (bool)Data.HoleValues[0];
                        string l_sKeyVariable = (string)Data.HoleValues[1];
                        string l_sValueVariable = (string)Data.HoleValues[2];

                        // In Lua, ipairs walks integer keys from 1 upward and stops at the first
                        // nil, while pairs visits every key in no fixed order. The flag in hole 0
                        // therefore decides which entries the body sees.
                        string l_sIterator = l_bIndexedValues ? "ipairs" : "pairs";

                        string l_sCollection = ( (ScriptNodeHolePluggable)Data.HoleValues[3] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );

                        l_sSerializedNode += "for " + l_sKeyVariable + ", "
                            + l_sValueVariable + " in " + l_sIterator + "( " + l_sCollection + " ) do\n";

                        if ( ChildNodeId != UInt32.MaxValue )
                        {
                            l_sSerializedNode
                                += _script.NodesById[ChildNodeId]
                                   .SerializeToLua(
                                       _script,
                                       _iIndentationLevel + 1,
                                       _uiScriptAPIVersion )
                                   + "\n";
                        }
                        l_sSerializedNode
                            += l_sIndentation + "end";
                    }
                    break;
                // The text of hole 0 follows "-- " as a single Lua comment line. If the comment
                // node has children, they are wrapped in a do ... end block, which gives them
                // their own Lua scope under the comment. Without children, only the comment line
                // is written.
                case ScriptNodeType.Comment:
                    // The trailing newline ends the Lua comment, so the do line or the next node
                    // in the down chain starts on its own line and is not swallowed by the
                    // comment.
                    l_sSerializedNode += "-- " + (string)Data.HoleValues[0] + "\n";
                    if ( ChildNodeId != UInt32.MaxValue )
                    {
                        // The do line and the closing end use this node's indentation. The comment
                        // line itself is indented only if the statement prefix was added at the
                        // top.
                        l_sSerializedNode
                            += l_sIndentation + "do\n"
                            + _script.NodesById[ChildNodeId]
                               .SerializeToLua(
                                   _script,
                                   _iIndentationLevel + 1,
                                   _uiScriptAPIVersion )
                            + "\n" + l_sIndentation + "end\n";
                    }
                    break;
                // Hole 0 is a boolean hole. The result is wrapped in parentheses, for example "(
                // not x )", so it can sit inside a larger expression without precedence surprises.
                case ScriptNodeType.BooleanNot:
                    l_sSerializedNode += "( not ";
                    l_sSerializedNode += ( (ScriptNodeHoleBoolean)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // Infix operator node. Hole 0 is the operator text, placed between single spaces;
                // holes 1 and 2 are the left and right operands. For example, operator and with
                // operands a and b gives "( a and b )". The parentheses keep the grouping when
                // such nodes are nested.
                case ScriptNodeType.BooleanOp:
                    l_sSerializedNode += "( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " " + (string)Data.HoleValues[0] + " ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Declares a local variable; hole 0 is its name. When hole 1 has no plugged node
                // (its NodeId is UInt32.MaxValue), the initializer is left out and the result is
                // just "local x", which Lua starts at nil.
                case ScriptNodeType.DefineLocalVariable:
                    l_sSerializedNode += "local " + (string)Data.HoleValues[0];
                    ScriptNodeHolePluggable l_plugValue = ( (ScriptNodeHolePluggable)Data.HoleValues[1] );
                    if ( l_plugValue.NodeId != UInt32.MaxValue )
                    {
                        l_sSerializedNode += " = ";
                        l_sSerializedNode += l_plugValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    }
                    break;
                // Assigns to the name in hole 0. An unplugged value hole writes nil explicitly,
                // for example "x = nil", because an assignment with nothing on the right side is
                // not valid Lua.
                case ScriptNodeType.SetValue:
                    l_sSerializedNode += (string)Data.HoleValues[0];
                    l_sSerializedNode += " = ";
                    ScriptNodeHolePluggable l_pPlugValue = (ScriptNodeHolePluggable)Data.HoleValues[1];
                    l_sSerializedNode += l_pPlugValue.NodeId == UInt32.MaxValue ?
                        "nil"
                        : l_pPlugValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    break;
                // Reads a variable by emitting its name from hole 0 unchanged, with no quoting.
                case ScriptNodeType.GetValue:
                    l_sSerializedNode += (string)Data.HoleValues[0];
                    break;
                // Hole 0 is a plain C# string passed through the ToLuaString extension before
                // insertion, unlike GetValue, which inserts its name as written.
                case ScriptNodeType.StringValue:
                    l_sSerializedNode += ( (string)Data.HoleValues[0] ).ToLuaString();
                    break;
                // InvariantCulture makes the decimal separator a dot. Under a culture that uses a
                // comma, the default ToString of 2.5 would give "2,5", which Lua would parse as
                // two separate values.
                case ScriptNodeType.NumberValue:
                    l_sSerializedNode +=
                        ( (double)Data.HoleValues[0] ).ToString( CultureInfo.InvariantCulture );
                    break;
                // Lua boolean literals are lowercase, while C# bool.ToString() returns True or
                // False, so the value is mapped explicitly.
                case ScriptNodeType.BooleanValue:
                    l_sSerializedNode += ( (bool)Data.HoleValues[0] ) ? "true" : "false";
                    break;
                case ScriptNodeType.NilValue:
                    l_sSerializedNode += "nil";
                    break;
                // Same three-hole layout as BooleanOp: hole 0 is the operator text and holes 1 and
                // 2 are the operands, so an operator op with operands a and b gives "( a op b )".
                case ScriptNodeType.BigFourOp:
                    l_sSerializedNode += "( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " " + (string)Data.HoleValues[0] + " ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Uses Lua's .. operator, so there is no operator hole. The operands are holes 0
                // and 1, wrapped in parentheses like the other infix nodes.
                case ScriptNodeType.Concatenate:
                    l_sSerializedNode += "( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " .. ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Same layout as BooleanOp, with hole 0 holding the comparison text, so operands a
                // and b with operator < give "( a < b )".
                case ScriptNodeType.Compare:
                    l_sSerializedNode += "( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " " + (string)Data.HoleValues[0] + " ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Emits math.abs with the number hole's text as the only argument.
                case ScriptNodeType.MathAbs:
                    l_sSerializedNode += "math.abs( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Hole 0 names the math function and is inserted after "math." without any check.
                // A stored name floor with argument x gives "math.floor( x )". MathCosSinTan and
                // MathDegreesRadians below follow the same pattern.
                case ScriptNodeType.MathRoundFloorCeil:
                    l_sSerializedNode += "math."
                        + (string)Data.HoleValues[0] + "( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // True in hole 0 selects math.max and false selects math.min. Holes 1 and 2 are
                // the two arguments.
                case ScriptNodeType.MathMinMax:
                    l_sSerializedNode += ( (bool)Data.HoleValues[0] ) ? "math.max( " : "math.min( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Emits math.clamp with the three number holes in the order 0, 1, 2. Lua's
                // standard math table has no clamp, so this call resolves only if the running
                // environment defines one.
                case ScriptNodeType.MathClamp:
                    l_sSerializedNode += "math.clamp( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Two number holes, 0 then 1, become the arguments of math.randomrange. The
                // integer node below uses the same layout with math.random.
                case ScriptNodeType.MathRandomFloat:
                    l_sSerializedNode += "math.randomrange( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // In standard Lua, math.random with two arguments returns an integer in that
                // inclusive range.
                case ScriptNodeType.MathRandomInt:
                    l_sSerializedNode += "math.random( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // Same shape as MathRoundFloorCeil: hole 0 supplies the function name after
                // "math." and hole 1 supplies the argument.
                case ScriptNodeType.MathCosSinTan:
                    l_sSerializedNode += "math."
                        + (string)Data.HoleValues[0] + "( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Hole 0 is written first and hole 1 second. Lua's math.atan2 takes y before x, so
                // hole 0 fills the y position.
                case ScriptNodeType.MathAtan2:
                    l_sSerializedNode += "math.atan2( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // The function name comes from hole 0 and the argument from hole 1, as in the
                // rounding case.
                case ScriptNodeType.MathDegreesRadians:
                    l_sSerializedNode += "math."
                        + (string)Data.HoleValues[0] + "( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Builds a vector from three number holes using the colon form Vector3:New, which
                // in Lua passes Vector3 itself as the first argument.
                case ScriptNodeType.Vector3New:
                    l_sSerializedNode += "Vector3:New( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // The same constructor call, with a single number argument from hole 0.
                case ScriptNodeType.Vector3NewSingle:
                    l_sSerializedNode += "Vector3:New( "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // A method call on the vector expression: true in hole 1 selects SqrLength and
                // false selects Length. A vector rendering v with true gives "v:SqrLength()".
                case ScriptNodeType.Vector3Length:
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ( ( (bool)Data.HoleValues[1] ) ?
                        ":SqrLength()"
                        : ":Length()" );
                    break;
                // Uses dot-call form, so Lua passes no implicit self and the two vector holes are
                // the only arguments. Cross, Dot and Angle below follow the same pattern.
                case ScriptNodeType.Vector3Distance:
                    l_sSerializedNode += "Vector3.Distance( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // A colon call with no arguments on the vector expression. Normalized below
                // differs only in the method name.
                case ScriptNodeType.Vector3Normalize:
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ":Normalize()";
                    break;
                // A colon call like Normalize above, with only the method name changed.
                case ScriptNodeType.Vector3Normalized:
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ":Normalized()";
                    break;
                // The function name comes from hole 3 even though it is written first. The vectors
                // come from holes 0 and 1 and the number from hole 2. For example, a name N with
                // a, b and 0.5 gives "Vector3.N( a, b,0.5 )".
                case ScriptNodeType.Vector3Interpolation:
                    l_sSerializedNode += "Vector3."
                        + (string)Data.HoleValues[3] + "( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Dot-call form with vector holes 0 and 1 as the two arguments.
                case ScriptNodeType.Vector3Cross:
                    l_sSerializedNode += "Vector3.Cross( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Same two-vector layout as Cross; only the function name changes.
                case ScriptNodeType.Vector3Dot:
                    l_sSerializedNode += "Vector3.Dot( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Same two-vector layout again, under the name Angle.
                case ScriptNodeType.Vector3Angle:
                    l_sSerializedNode += "Vector3.Angle( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // The second hole is cast to ScriptNodeHoleQuaternion, unlike the other
                // two-argument Vector3 calls, so the call takes one vector and one quaternion.
                case ScriptNodeType.Vector3Transform:
                    l_sSerializedNode += "Vector3.Transform( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + ", "
                        + ( (ScriptNodeHoleQuaternion)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Ray:New takes vector holes 0 and 1, using the same colon constructor form as
                // Vector3:New.
                case ScriptNodeType.RayNew:
                    l_sSerializedNode += "Ray:New( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Hole 0 is the ray expression, hole 1 chooses between two method families, hole 2
                // is a suffix inserted into the method name, and hole 3 is the target. With suffix
                // S and target t, true gives ":GetSHitInfo( t )" and false gives ":IntersectsS( t
                // )".
                case ScriptNodeType.RayIntersects:
                    if ( (bool)Data.HoleValues[1] )
                    {
                        l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ":Get"
                            + (string)Data.HoleValues[2] + "HitInfo( "
                            + ( (ScriptNodeHolePluggable)Data.HoleValues[3] )
                                .SerializeToLua( _script, _uiScriptAPIVersion )
                            + " )";
                    }
                    else
                    {
                        l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ":Intersects"
                            + (string)Data.HoleValues[2] + "( "
                            + ( (ScriptNodeHolePluggable)Data.HoleValues[3] )
                                .SerializeToLua( _script, _uiScriptAPIVersion )
                            + " )";
                    }
                    break;
                // Plane:New takes vector hole 0 and number hole 1, in that order.
                case ScriptNodeType.PlaneNew:
                    l_sSerializedNode += "Plane:New( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // The axis comes from vector hole 0 and the angle from number hole 1.
                case ScriptNodeType.QuaternionFromAxisAngle:
                    l_sSerializedNode += "Quaternion:FromAxisAngle( "
                        + ( (ScriptNodeHoleVector3)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Quaternion.Slerp takes quaternion holes 0 and 1 and the number hole 2 as its
                // third argument.
                case ScriptNodeType.QuaternionSlerp:
                    l_sSerializedNode += "Quaternion.Slerp( "
                        + ( (ScriptNodeHoleQuaternion)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHoleQuaternion)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHoleNumber)Data.HoleValues[2] )
                            .SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // print with the pluggable hole 0 as its only argument.
                case ScriptNodeType.Print:
                    l_sSerializedNode += "print( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // Two string holes, in the order 0 then 1, become the arguments of CS.FindAsset.
                case ScriptNodeType.FindAsset:
                    l_sSerializedNode += "CS.FindAsset( "
                         + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                         + ( (ScriptNodeHoleString)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion )
                         + " )";
                    break;
                // CS.LoadScene takes one pluggable argument; AppendScene below takes two.
                case ScriptNodeType.LoadScene:
                    l_sSerializedNode += "CS.LoadScene( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                case ScriptNodeType.AppendScene:
                    l_sSerializedNode += "CS.AppendScene( "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // Argument order is string hole 0, then pluggable holes 1 and 2.
                case ScriptNodeType.Instantiate:
                    l_sSerializedNode += "CS.Instantiate( "
                        + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[1] ).SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                        + ( (ScriptNodeHolePluggable)Data.HoleValues[2] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // CS.FindGameObject with the string hole as its only argument.
                case ScriptNodeType.FindGameObject:
                    {
                        ScriptNodeHoleString l_holeGameObjectName = (ScriptNodeHoleString)Data.HoleValues[0];
                        l_sSerializedNode += "CS.FindGameObject( ";
                        l_sSerializedNode += l_holeGameObjectName.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The parent argument is optional. When hole 1 has no plugged node, only the name
                // is written, for example CS.CreateGameObject( name ), instead of passing nil.
                case ScriptNodeType.CreateGameObject:
                    {
                        ScriptNodeHoleString l_holeGameObjectName = (ScriptNodeHoleString)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugParentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[1];
                        l_sSerializedNode += "CS.CreateGameObject( ";
                        l_sSerializedNode += l_holeGameObjectName.SerializeToLua( _script, _uiScriptAPIVersion );
                        if ( l_plugParentGameObject.NodeId != UInt32.MaxValue )
                        {
                            l_sSerializedNode += ", " + l_plugParentGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        }
                        l_sSerializedNode += " )";
                    }
                    break;
                // CS.Destroy takes the object expression from pluggable hole 0.
                case ScriptNodeType.Destroy:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += "CS.Destroy( " + l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Reads no holes; the call has no arguments.
                case ScriptNodeType.Exit:
                    l_sSerializedNode += "CS.Exit()";
                    break;
                // The four input queries each take one string hole and differ only in the method
                // name.
                case ScriptNodeType.InputGetAxisValue:
                    l_sSerializedNode += "CS.Input.GetAxisValue( "
                        + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                case ScriptNodeType.InputIsButtonDown:
                    l_sSerializedNode += "CS.Input.IsButtonDown( "
                        + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                case ScriptNodeType.InputWasButtonJustPressed:
                    l_sSerializedNode += "CS.Input.WasButtonJustPressed( "
                        + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                case ScriptNodeType.InputWasButtonJustReleased:
                    l_sSerializedNode += "CS.Input.WasButtonJustReleased( "
                        + ( (ScriptNodeHoleString)Data.HoleValues[0] ).SerializeToLua( _script, _uiScriptAPIVersion )
                        + " )";
                    break;
                // The boolean hole becomes the single argument.
                case ScriptNodeType.InputSetMouseVisible:
                    {
                        ScriptNodeHoleBoolean l_holeVisible = (ScriptNodeHoleBoolean)Data.HoleValues[0];

                        l_sSerializedNode += "CS.Input.SetMouseVisible( " + l_holeVisible.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // True in hole 0 emits UnlockMouse and false emits LockMouse; neither call takes
                // an argument.
                case ScriptNodeType.InputLockOrUnlockMouse:
                    l_sSerializedNode += (bool)Data.HoleValues[0] ?
                        "CS.Input.UnlockMouse()" : "CS.Input.LockMouse()";
                    break;
                // True in hole 0 emits GetMouseDelta and false emits GetMousePosition; neither
                // takes an argument.
                case ScriptNodeType.InputGetMousePositionOrDelta:
                    l_sSerializedNode += (bool)Data.HoleValues[0] ?
                        "CS.Input.GetMouseDelta()" : "CS.Input.GetMousePosition()";
                    break;
                // Reads no holes.
                case ScriptNodeType.ScreenGetSize:
                    l_sSerializedNode += "CS.Screen.GetSize()";
                    break;
                // Width comes from hole 0 and height from hole 1, in that order.
                case ScriptNodeType.ScreenSetSize:
                    {
                        ScriptNodeHoleNumber l_holeWidth = (ScriptNodeHoleNumber)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeHeight = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += "CS.Screen.SetSize( " + l_holeWidth.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + l_holeHeight.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The boolean hole is the only argument.
                case ScriptNodeType.ScreenSetResizable:
                    {
                        ScriptNodeHoleBoolean l_holeResizable = (ScriptNodeHoleBoolean)Data.HoleValues[0];

                        l_sSerializedNode += "CS.Screen.SetResizable( " + l_holeResizable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The volume number hole is the only argument.
                case ScriptNodeType.AudioSetMasterVolume:
                    {
                        ScriptNodeHoleNumber l_holeVolume = (ScriptNodeHoleNumber)Data.HoleValues[0];

                        l_sSerializedNode += "CS.Audio.SetMasterVolume( "
                            + l_holeVolume.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The gravity vector hole is the only argument.
                case ScriptNodeType.PhysicsSetGravity:
                    {
                        ScriptNodeHoleVector3 l_holeGravity = (ScriptNodeHoleVector3)Data.HoleValues[0];

                        l_sSerializedNode += "CS.Physics.SetGravity( "
                            + l_holeGravity.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The game-object cases share one pattern: hole 0 renders the object expression,
                // and a colon method call is appended so the object becomes Lua's self. Getters
                // add "()", and setters place their other holes inside the parentheses.
                case ScriptNodeType.GameObjectGetName:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetName()";
                    }
                    break;
                // The new name comes from string hole 1.
                case ScriptNodeType.GameObjectSetName:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeName = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetName( " + l_holeName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments on the object from hole 0.
                case ScriptNodeType.GameObjectGetParent:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetParent()";
                    }
                    break;
                // Both the child and the new parent are pluggable holes, 0 and 1.
                case ScriptNodeType.GameObjectSetParent:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugParentGameObject = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetParent( " + l_plugParentGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The child name comes from string hole 1.
                case ScriptNodeType.GameObjectFindChild:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeName = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":FindChild( " + l_holeName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments on the object from hole 0.
                case ScriptNodeType.GameObjectGetChildren:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetChildren()";
                    }
                    break;
                // The component type name comes from string hole 1.
                case ScriptNodeType.GameObjectGetComponent:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeComponentTypeName = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetComponent( "
                            + l_holeComponentTypeName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Same layout as GetComponent, with CreateComponent as the method name.
                case ScriptNodeType.GameObjectCreateComponent:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeComponentTypeName = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":CreateComponent( "
                            + l_holeComponentTypeName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // For API version 4 and above the method is GetScriptedBehavior; lower versions
                // get GetScriptedBehaviorByScript. Either way, the argument is the pluggable
                // script in hole 1. For example, version 3 with object o and script s gives
                // "o:GetScriptedBehaviorByScript( s )".
                case ScriptNodeType.GameObjectGetScriptedBehavior:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugBehaviorScript = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        if ( _uiScriptAPIVersion >= 4 )
                        {
                            l_sSerializedNode += ":GetScriptedBehavior( ";
                        }
                        else
                        {
                            l_sSerializedNode += ":GetScriptedBehaviorByScript( ";
                        }
                        l_sSerializedNode += l_plugBehaviorScript.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // CreateScriptedBehavior is written the same way for every API version.
                case ScriptNodeType.GameObjectCreateScriptedBehavior:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugBehaviorScript = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":CreateScriptedBehavior( "
                            + l_plugBehaviorScript.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The message name in hole 1 is a plain string converted with ToLuaString, not a
                // hole object. The data argument in hole 2 is a pluggable hole.
                case ScriptNodeType.GameObjectSendMessage:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        string l_sMessageName = (string)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SendMessage( " + l_sMessageName.ToLuaString() + ", " + ( (ScriptNodeHolePluggable)Data.HoleValues[2] ).SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Transform calls go through the object's transform field, for example
                // "o.transform:SetPosition( p )". True in hole 2 inserts Local, giving
                // SetLocalPosition. The orientation and Euler-angle setters below use the same
                // hole layout.
                case ScriptNodeType.TransformSetPosition:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holePosition = (ScriptNodeHoleVector3)Data.HoleValues[1];
                        bool l_bSetLocalPosition = (bool)Data.HoleValues[2];

                        string l_sLocal = l_bSetLocalPosition ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Set" + l_sLocal + "Position( ";
                        l_sSerializedNode += l_holePosition.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // Same layout as SetPosition, with a quaternion hole in position 1.
                case ScriptNodeType.TransformSetOrientation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleQuaternion l_holeOrientation = (ScriptNodeHoleQuaternion)Data.HoleValues[1];
                        bool l_bSetLocalOrientation = (bool)Data.HoleValues[2];

                        string l_sLocal = l_bSetLocalOrientation ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Set" + l_sLocal + "Orientation( ";
                        l_sSerializedNode += l_holeOrientation.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // Same layout as SetPosition, with the angles taken from vector hole 1.
                case ScriptNodeType.TransformSetEulerAngles:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeEulerAngles = (ScriptNodeHoleVector3)Data.HoleValues[1];
                        bool l_bSetLocalEulerAngles = (bool)Data.HoleValues[2];

                        string l_sLocal = l_bSetLocalEulerAngles ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Set" + l_sLocal + "EulerAngles( ";
                        l_sSerializedNode += l_holeEulerAngles.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // Has no flag hole, so the method is always SetLocalScale.
                case ScriptNodeType.TransformSetLocalScale:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeScale = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":SetLocalScale( ";
                        l_sSerializedNode += l_holeScale.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The getters have no value hole, so their local flag is in hole 1 rather than
                // hole 2; true gives, for example, GetLocalPosition().
                case ScriptNodeType.TransformGetPosition:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bGetLocalPosition = (bool)Data.HoleValues[1];

                        string l_sLocal = l_bGetLocalPosition ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Get" + l_sLocal + "Position()";
                    }
                    break;
                case ScriptNodeType.TransformGetOrientation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bGetLocalOrientation = (bool)Data.HoleValues[1];

                        string l_sLocal = l_bGetLocalOrientation ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Get" + l_sLocal + "Orientation()";
                    }
                    break;
                case ScriptNodeType.TransformGetEulerAngles:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bGetLocalEulerAngles = (bool)Data.HoleValues[1];

                        string l_sLocal = l_bGetLocalEulerAngles ? "Local" : string.Empty;

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                        l_sSerializedNode += ":Get" + l_sLocal + "EulerAngles()";
                    }
                    break;
                // Has no flag hole, so the method is always GetLocalScale.
                case ScriptNodeType.TransformGetLocalScale:
                    l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                        .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += ".transform";
                    l_sSerializedNode += ":GetLocalScale()";
                    break;
                // Hole 2 is a string, not a bool. The value Global is dropped, and any other value
                // is appended to Move unchanged. So Global gives ":Move( v )" and a stored value V
                // gives ":MoveV( v )". The vector comes from hole 1.
                case ScriptNodeType.TransformMove:
                    l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                        .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += ".transform";
                    string l_sRelativeToLocalAxes = (string)Data.HoleValues[2];
                    if ( l_sRelativeToLocalAxes == "Global" )
                    {
                        l_sRelativeToLocalAxes = string.Empty;
                    }
                    l_sSerializedNode += ":Move" + l_sRelativeToLocalAxes + "( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // True in hole 2 adds Local, giving ":RotateLocal( v )". The vector comes from
                // hole 1.
                case ScriptNodeType.TransformRotate:
                    l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                        .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += ".transform";
                    string l_sRelativeToLocalRotationAxes = ( (bool)Data.HoleValues[2] ) ?
                        "Local" : string.Empty;
                    l_sSerializedNode += ":Rotate" + l_sRelativeToLocalRotationAxes + "( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // Like Rotate, with EulerAngles after the optional Local, giving
                // ":RotateLocalEulerAngles( v )" or ":RotateEulerAngles( v )".
                case ScriptNodeType.TransformRotateEulerAngles:
                    l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                        .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += ".transform";
                    string l_sLocalEulerAngles = ( (bool)Data.HoleValues[2] ) ?
                        "Local" : string.Empty;
                    l_sSerializedNode += ":Rotate" + l_sLocalEulerAngles + "EulerAngles( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // LookAt takes vector hole 1 and has no local variant.
                case ScriptNodeType.TransformLookAt:
                    l_sSerializedNode += ( (ScriptNodeHolePluggable)Data.HoleValues[0] )
                        .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += ".transform";
                    l_sSerializedNode += ":LookAt( ";
                    l_sSerializedNode +=
                        ( (ScriptNodeHoleVector3)Data.HoleValues[1] )
                            .SerializeToLua( _script, _uiScriptAPIVersion );
                    l_sSerializedNode += " )";
                    break;
                // Called on the object expression directly rather than through .transform. The
                // mode is a pluggable hole, so any expression node can supply it.
                case ScriptNodeType.CameraSetProjectionMode:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugProjectionMode = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetProjectionMode( " + l_plugProjectionMode.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Hole 0 is a plain string appended after "Camera.ProjectionMode."; calling
                // ToString on a string returns the same text.
                case ScriptNodeType.CameraProjectionMode:
                    {
                        string l_sProjectionMode = (string)Data.HoleValues[0];

                        l_sSerializedNode += "Camera.ProjectionMode." + l_sProjectionMode.ToString();
                    }
                    break;
                // The field-of-view value comes from number hole 1.
                case ScriptNodeType.CameraSetFOV:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeFOV = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetFOV( " + l_holeFOV.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The scale comes from number hole 1.
                case ScriptNodeType.CameraSetOrthographicScale:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeOrthoScale = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetOrthographicScale( " + l_holeOrthoScale.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Number holes 1 and 2 become the two arguments, separated by ", ".
                case ScriptNodeType.CameraSetRenderViewportPosition:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePositionX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holePositionY = (ScriptNodeHoleNumber)Data.HoleValues[2];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetRenderViewportPosition( "
                            + l_holePositionX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + l_holePositionY.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // Same two-number layout as SetRenderViewportPosition.
                case ScriptNodeType.CameraSetRenderViewportSize:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeSizeX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holeSizeY = (ScriptNodeHoleNumber)Data.HoleValues[2];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetRenderViewportSize( "
                            + l_holeSizeX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + l_holeSizeY.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The position is a pluggable hole rather than a vector hole, so any expression
                // node can provide it.
                case ScriptNodeType.CameraCreateRay:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugPosition = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":CreateRay( ";
                        l_sSerializedNode += l_plugPosition.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The opacity comes from number hole 1.
                case ScriptNodeType.RendererSetOpacity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeOpacity = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetOpacity( ";
                        l_sSerializedNode += l_holeOpacity.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // A getter with no arguments.
                case ScriptNodeType.RendererGetOpacity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetOpacity()";
                    }
                    break;
                // The model comes from pluggable hole 1.
                case ScriptNodeType.ModelRendererSetModel:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugModel = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetModel( ";
                        l_sSerializedNode += l_plugModel.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                case ScriptNodeType.ModelRendererGetModel:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetModel()";
                    }
                    break;
                // The animation comes from pluggable hole 1.
                case ScriptNodeType.ModelRendererSetAnimation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugAnimation = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetAnimation( ";
                        l_sSerializedNode += l_plugAnimation.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                case ScriptNodeType.ModelRendererGetAnimation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetAnimation()";
                    }
                    break;
                // The time comes from number hole 1.
                case ScriptNodeType.ModelRendererSetAnimationTime:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeAnimationTime = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetAnimationTime( ";
                        l_sSerializedNode += l_holeAnimationTime.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The boolean hole 1 is the only argument.
                case ScriptNodeType.ModelRendererStartAnimationPlayback:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleBoolean l_holeLoop = (ScriptNodeHoleBoolean)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":StartAnimationPlayback( ";
                        l_sSerializedNode += l_holeLoop.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                case ScriptNodeType.ModelRendererStopAnimationPlayback:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":StopAnimationPlayback()";
                    }
                    break;
                case ScriptNodeType.ModelRendererIsAnimationPlaying:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":IsAnimationPlaying()";
                    }
                    break;
                // The block name comes from string hole 1.
                case ScriptNodeType.ModelRendererGetBlockTransform:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeBlockName = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetBlockTransform( ";
                        l_sSerializedNode += l_holeBlockName.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The map comes from pluggable hole 1.
                case ScriptNodeType.MapRendererSetMap:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugMap = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetMap( ";
                        l_sSerializedNode += l_plugMap.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                case ScriptNodeType.MapRendererGetMap:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetMap()";
                    }
                    break;
                // The tile set comes from pluggable hole 1.
                case ScriptNodeType.MapRendererSetTileSet:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugTileSet = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetTileSet( ";
                        l_sSerializedNode += l_plugTileSet.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                case ScriptNodeType.MapRendererGetTileSet:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetTileSet()";
                    }
                    break;
                // The font comes from pluggable hole 1.
                case ScriptNodeType.TextRendererSetFont:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugFont = (ScriptNodeHolePluggable)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetFont( " + l_plugFont.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.TextRendererGetFont:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetFont()";
                    }
                    break;
                // The text comes from string hole 1.
                case ScriptNodeType.TextRendererSetText:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeText = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetText( " + l_holeText.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.TextRendererGetText:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetText()";
                    }
                    break;
                // Hole 1 uses its own alignment hole type, which produces the argument text.
                case ScriptNodeType.TextRendererSetAlignment:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleTextAlignment l_holeTextAlignment = (ScriptNodeHoleTextAlignment)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetAlignment( " + l_holeTextAlignment.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.TextRendererGetAlignment:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetAlignment()";
                    }
                    break;
                // A plain string appended after "TextRenderer.Alignment.".
                case ScriptNodeType.TextAlignment:
                    {
                        string l_sAlignment = (string)Data.HoleValues[0];

                        l_sSerializedNode += "TextRenderer.Alignment." + l_sAlignment;
                    }
                    break;
                // The argument is left out only when the hole has no plugged node and its raw
                // value is empty, which gives ":GetTextWidth()". Otherwise it is written with
                // spaces around it, as in ":GetTextWidth( x )".
                case ScriptNodeType.TextRendererGetTextWidth:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleString l_holeText = (ScriptNodeHoleString)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetTextWidth(";
                        // Either condition alone is enough to write the argument: a plugged node
                        // counts even when RawValue is empty, and a non-empty RawValue counts even
                        // when nothing is plugged.
                        if ( l_holeText.NodeId != UInt32.MaxValue || l_holeText.RawValue != string.Empty )
                        {
                            l_sSerializedNode += " " + l_holeText.SerializeToLua( _script, _uiScriptAPIVersion ) + " ";
                        }
                        l_sSerializedNode += ")";
                    }
                    break;
                // The body type comes from its own hole type in position 1.
                case ScriptNodeType.PhysicsSetBodyType:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePhysicsBodyType l_holeBodyType = (ScriptNodeHolePhysicsBodyType)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetBodyType( " + l_holeBodyType.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A plain string appended after "Physics.BodyType.".
                case ScriptNodeType.PhysicsBodyType:
                    {
                        string l_sBodyType = (string)Data.HoleValues[0];

                        l_sSerializedNode += "Physics.BodyType." + l_sBodyType.ToString();
                    }
                    break;
                // The mass comes from number hole 1.
                case ScriptNodeType.PhysicsSetMass:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeMass = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetMass( " + l_holeMass.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // True in hole 1 selects SetFreezeRotation and false selects SetFreezePosition.
                // Boolean holes 2, 3 and 4 are written in that order as the three arguments.
                case ScriptNodeType.PhysicsSetFreezePositionOrRotation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bFreezeRotation = (bool)Data.HoleValues[1];
                        ScriptNodeHoleBoolean l_holeFreeze0 = (ScriptNodeHoleBoolean)Data.HoleValues[2];
                        ScriptNodeHoleBoolean l_holeFreeze1 = (ScriptNodeHoleBoolean)Data.HoleValues[3];
                        ScriptNodeHoleBoolean l_holeFreeze2 = (ScriptNodeHoleBoolean)Data.HoleValues[4];

                        string l_sFreeze = l_bFreezeRotation ? "SetFreezeRotation" : "SetFreezePosition";

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":" + l_sFreeze + "( "
                            + l_holeFreeze0.SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                            + l_holeFreeze1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                            + l_holeFreeze2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The half extents come from vector hole 1.
                case ScriptNodeType.PhysicsSetupAsBox:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeHalfExtents = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetupAsBox( " + l_holeHalfExtents.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The radius comes from number hole 1.
                case ScriptNodeType.PhysicsSetupAsSphere:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeRadius = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetupAsSphere( " + l_holeRadius.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Radius and length come from holes 1 and 2, in that order.
                case ScriptNodeType.PhysicsSetupAsCapsule:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeRadius = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holeLength = (ScriptNodeHoleNumber)Data.HoleValues[2];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetupAsCapsule( " + l_holeRadius.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + l_holeLength.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The map comes from hole 1 and the tile set from hole 2, both pluggable.
                case ScriptNodeType.PhysicsSetupAsMap:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHolePluggable l_plugMap = (ScriptNodeHolePluggable)Data.HoleValues[1];
                        ScriptNodeHolePluggable l_plugTileSet = (ScriptNodeHolePluggable)Data.HoleValues[2];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetupAsMap( " + l_plugMap.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ", " + l_plugTileSet.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += " )";
                    }
                    break;
                // The target position comes from vector hole 1.
                case ScriptNodeType.PhysicsWarpPosition:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holePosition = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":WarpPosition( " + l_holePosition.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // False in hole 1 emits OffsetPosition and true emits OffsetPositionOriented. The
                // vector comes from hole 2, not hole 1.
                case ScriptNodeType.PhysicsOffsetPosition:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bOriented = (bool)Data.HoleValues[1];
                        ScriptNodeHoleVector3 l_holeOffset = (ScriptNodeHoleVector3)Data.HoleValues[2];

                        string l_sOffsetPosition = ( !l_bOriented ) ? "OffsetPosition" : "OffsetPositionOriented";

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":" + l_sOffsetPosition + "( " + l_holeOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The angles come from vector hole 1.
                case ScriptNodeType.PhysicsWarpEulerAngles:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeEulerAngles = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":WarpEulerAngles( " + l_holeEulerAngles.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The orientation comes from quaternion hole 1.
                case ScriptNodeType.PhysicsWarpOrientation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleQuaternion l_holeOrientation = (ScriptNodeHoleQuaternion)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":WarpOrientation( " + l_holeOrientation.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The offset comes from vector hole 1.
                case ScriptNodeType.PhysicsOffsetEulerAngles:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeEulerAnglesOffset = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":OffsetEulerAngles( " + l_holeEulerAnglesOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The offset comes from quaternion hole 1.
                case ScriptNodeType.PhysicsOffsetOrientation:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleQuaternion l_holeOrientation = (ScriptNodeHoleQuaternion)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":OffsetOrientation( " + l_holeOrientation.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments.
                case ScriptNodeType.PhysicsGetLinearVelocity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetLinearVelocity()";
                    }
                    break;
                // The velocity comes from vector hole 1.
                case ScriptNodeType.PhysicsSetLinearVelocity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeLinearVelocity = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetLinearVelocity( " + l_holeLinearVelocity.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments.
                case ScriptNodeType.PhysicsGetAngularVelocity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetAngularVelocity()";
                    }
                    break;
                // The velocity comes from vector hole 1.
                case ScriptNodeType.PhysicsSetAngularVelocity:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeAngularVelocity = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetAngularVelocity( " + l_holeAngularVelocity.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // True in hole 1 emits ApplyImpulse and false emits ApplyForce. The vector comes
                // from hole 2.
                case ScriptNodeType.PhysicsApplyForceOrImpulse:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bImpulse = (bool)Data.HoleValues[1];
                        ScriptNodeHoleVector3 l_holeForce = (ScriptNodeHoleVector3)Data.HoleValues[2];

                        string l_sForce = l_bImpulse ? ":ApplyImpulse( " : ":ApplyForce( ";

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += l_sForce + l_holeForce.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Same hole layout as the force case: the object in hole 0, the flag in hole 1,
                // the vector in hole 2.
                case ScriptNodeType.PhysicsApplyTorqueOrAngularImpulse:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        bool l_bAngularImpulse = (bool)Data.HoleValues[1];
                        ScriptNodeHoleVector3 l_holeTorque = (ScriptNodeHoleVector3)Data.HoleValues[2];

                        // HoleValues[1] true emits ApplyTorqueImpulse and false emits
                        // ApplyTorque.
                        string l_sTorque = l_bAngularImpulse ? ":ApplyTorqueImpulse( " : ":ApplyTorque( ";

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += l_sTorque + l_holeTorque.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments.
                case ScriptNodeType.PhysicsGetFriction:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetFriction()";
                    }
                    break;
                // The friction comes from number hole 1.
                case ScriptNodeType.PhysicsSetFriction:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeFriction = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetFriction( " + l_holeFriction.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments.
                case ScriptNodeType.PhysicsGetAnisotropicFriction:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetAnisotropicFriction()";
                    }
                    break;
                // The value comes from vector hole 1.
                case ScriptNodeType.PhysicsSetAnisotropicFriction:
                    {
                        ScriptNodeHolePluggable l_plugGameObject = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleVector3 l_holeAnisotropicFriction = (ScriptNodeHoleVector3)Data.HoleValues[1];

                        l_sSerializedNode += l_plugGameObject.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetAnisotropicFriction( " + l_holeAnisotropicFriction.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // The map is hole 0 and the coordinates are holes 1 to 3. The text uses ", " after
                // x but a bare "," after y, so the result looks like "m:GetBlockIDAt( x, y,z )".
                case ScriptNodeType.MapGetBlockIDAt:
                    {
                        ScriptNodeHolePluggable l_plugMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePositionX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holePositionY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                        ScriptNodeHoleNumber l_holePositionZ = (ScriptNodeHoleNumber)Data.HoleValues[3];

                        l_sSerializedNode += l_plugMap.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetBlockIDAt( "
                            + l_holePositionX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                            + l_holePositionY.SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                            + l_holePositionZ.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Same layout and separators as GetBlockIDAt.
                case ScriptNodeType.MapGetBlockOrientationAt:
                    {
                        ScriptNodeHolePluggable l_plugMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePositionX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holePositionY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                        ScriptNodeHoleNumber l_holePositionZ = (ScriptNodeHoleNumber)Data.HoleValues[3];

                        l_sSerializedNode += l_plugMap.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetBlockOrientationAt( "
                            + l_holePositionX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                            + l_holePositionY.SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                            + l_holePositionZ.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Six holes: map, x, y, z, block id, then an orientation hole. They are written as
                // "m:SetBlockAt( x, y,z,id,o )".
                case ScriptNodeType.MapSetBlockAt:
                    {
                        ScriptNodeHolePluggable l_plugMap = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePositionX = (ScriptNodeHoleNumber)Data.HoleValues[1];
                        ScriptNodeHoleNumber l_holePositionY = (ScriptNodeHoleNumber)Data.HoleValues[2];
                        ScriptNodeHoleNumber l_holePositionZ = (ScriptNodeHoleNumber)Data.HoleValues[3];
                        ScriptNodeHoleNumber l_holeBlockID = (ScriptNodeHoleNumber)Data.HoleValues[4];
                        ScriptNodeHoleMapBlockOrientation l_holeOrientation = (ScriptNodeHoleMapBlockOrientation)Data.HoleValues[5];

                        l_sSerializedNode += l_plugMap.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetBlockAt( "
                            + l_holePositionX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", "
                            + l_holePositionY.SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                            + l_holePositionZ.SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                            + l_holeBlockID.SerializeToLua( _script, _uiScriptAPIVersion ) + ","
                            + l_holeOrientation.SerializeToLua( _script, _uiScriptAPIVersion )
                            + " )";
                    }
                    break;
                // Hole 0 holds a boxed BlockOrientation, and its enum member name is appended
                // after "Map.BlockOrientation.". A stored value with no named member would print
                // as a number through Enum.ToString.
                case ScriptNodeType.MapBlockOrientation:
                    {
                        BlockOrientation l_enumOrientation = (BlockOrientation)Data.HoleValues[0];

                        l_sSerializedNode += "Map.BlockOrientation." + l_enumOrientation.ToString();
                    }
                    break;
                // The block type id comes from number hole 1.
                case ScriptNodeType.TileSetGetBlockTypeShape:
                    {
                        ScriptNodeHolePluggable l_plugTileSet = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeBlockTypeID = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugTileSet.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetBlockTypeShape( " + l_holeBlockTypeID.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // Writes Play on whatever hole 0 renders. SoundInstancePlay below produces the
                // same text for a sound instance.
                case ScriptNodeType.SoundPlay:
                    {
                        ScriptNodeHolePluggable l_plugAsset = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugAsset.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":Play()";
                    }
                    break;
                // Creates an instance from the asset in hole 0. The instance calls below take such
                // an instance through their own hole 0.
                case ScriptNodeType.SoundCreateInstance:
                    {
                        ScriptNodeHolePluggable l_plugSoundAsset = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundAsset.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":CreateInstance()";
                    }
                    break;
                // A call with no arguments on the instance in hole 0; Stop, Pause and Resume below
                // follow the same pattern.
                case ScriptNodeType.SoundInstancePlay:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":Play()";
                    }
                    break;
                case ScriptNodeType.SoundInstanceStop:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":Stop()";
                    }
                    break;
                case ScriptNodeType.SoundInstancePause:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":Pause()";
                    }
                    break;
                case ScriptNodeType.SoundInstanceResume:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":Resume()";
                    }
                    break;
                // A getter with no arguments on the instance.
                case ScriptNodeType.SoundInstanceGetState:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetState()";
                    }
                    break;
                // The loop flag comes from boolean hole 1.
                case ScriptNodeType.SoundInstanceSetLoop:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleBoolean l_holeLoop = (ScriptNodeHoleBoolean)Data.HoleValues[1];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetLoop( " + l_holeLoop.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.SoundInstanceGetLoop:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetLoop()";
                    }
                    break;
                // The volume comes from number hole 1. Pitch and pan below use the same setter
                // layout.
                case ScriptNodeType.SoundInstanceSetVolume:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holeVolume = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetVolume( " + l_holeVolume.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.SoundInstanceGetVolume:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetVolume()";
                    }
                    break;
                case ScriptNodeType.SoundInstanceSetPitch:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePitch = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetPitch( " + l_holePitch.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                case ScriptNodeType.SoundInstanceGetPitch:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetPitch()";
                    }
                    break;
                case ScriptNodeType.SoundInstanceSetPan:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];
                        ScriptNodeHoleNumber l_holePan = (ScriptNodeHoleNumber)Data.HoleValues[1];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":SetPan( " + l_holePan.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    }
                    break;
                // A getter with no arguments, like the volume and pitch getters.
                case ScriptNodeType.SoundInstanceGetPan:
                    {
                        ScriptNodeHolePluggable l_plugSoundInstance = (ScriptNodeHolePluggable)Data.HoleValues[0];

                        l_sSerializedNode += l_plugSoundInstance.SerializeToLua( _script, _uiScriptAPIVersion );
                        l_sSerializedNode += ":GetPan()";
                    }
                    break;
            }
            // After the switch, every node, statement or expression, continues with its down
            // chain: a newline, then the next node at the same indentation level. The recursion
            // walks the whole chain and stops at the node whose DownNodeId is UInt32.MaxValue.
            if ( DownNodeId != UInt32.MaxValue )
            {
                l_sSerializedNode += "\n"
                    + _script.NodesById[DownNodeId].SerializeToLua( _script, _iIndentationLevel, _uiScriptAPIVersion );
            }

            // The result has no trailing newline unless the node's own case added one. The block
            // cases above add the "\n" after a child chain themselves.
            return l_sSerializedNode;
        }
    }
}
