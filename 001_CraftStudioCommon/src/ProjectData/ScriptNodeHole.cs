/*
 * Models the input slots of script nodes, each of which either holds a link to another node,
 * through NodeId, or falls back to a typed literal of its own. Every subclass overrides the same
 * three operations the same way. SerializeToLua emits the literal as Lua source while NodeId is
 * uint.MaxValue and otherwise defers to the base, which serializes the linked node found in the
 * script's NodesById. Serialize writes NodeId first and then the literal fields, and that order of
 * Write calls fixes the binary layout of each hole type. DuplicateRawValue copies only the literal
 * into a fresh hole.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Globalization;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeHolePluggable
    {
        /// <summary>
        /// uint.MaxValue means nothing is plugged in; any other value is used as a key into
        /// Script.NodesById when generating Lua.
        /// </summary>
        public uint NodeId = uint.MaxValue; // sort of ScriptNodeId
        public ScriptNodeHolePluggable()
        {}
        public virtual string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            // An unplugged hole with no literal of its own is nil.
            if( NodeId == uint.MaxValue ) {
                return "nil";
            }
            // The hole's Lua text is whatever the linked node produces, and 0 is passed as that
            // call's second argument.
            return _script.NodesById[NodeId].SerializeToLua(_script, 0, _uiScriptAPIVersion);
        }
        /// <summary>
        /// The writer is typed as object and cast to dynamic, so the Write overload is chosen at
        /// run time from the argument's type; NodeId is a uint, so the uint overload is used.
        /// </summary>
        public virtual void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
        }
        /// <summary>
        /// The new hole keeps the default NodeId of uint.MaxValue, so a duplicate is always
        /// unplugged; only literal values carry over, and subclasses add their own.
        /// </summary>
        public virtual ScriptNodeHolePluggable DuplicateRawValue()
        {
            return new ScriptNodeHolePluggable();
        }
    }
    public class ScriptNodeHoleString : ScriptNodeHolePluggable
    {
        /// <summary>
        /// Starts empty, so a new unplugged string hole emits the ToLuaString form of an empty
        /// string rather than nil.
        /// </summary>
        public string RawValue = "";
        public ScriptNodeHoleString()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // The text goes through the ToLuaString extension instead of being concatenated
                // into the output as it is.
                return RawValue.ToLuaString();
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleString();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleNumber : ScriptNodeHolePluggable
    {
        public double RawValue;
        public ScriptNodeHoleNumber()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // Invariant culture keeps a dot as the decimal separator; 1.5 prints as "1.5" and
                // not "1,5", which Lua would read as two separate values.
                return RawValue.ToString(CultureInfo.InvariantCulture);
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleNumber();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleBoolean : ScriptNodeHolePluggable
    {
        public bool RawValue;
        public ScriptNodeHoleBoolean()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // Emitted as the Lua keywords, not as C#'s "True" or "False".
                return (RawValue ? "true" : "false");
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write( (byte)(RawValue ? 1 : 0) );
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleBoolean();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleVector3 : ScriptNodeHolePluggable
    {
        public Vector3 RawValue;
        public ScriptNodeHoleVector3()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // Each float is formatted with invariant culture; for example, (1, 2.5, 0) becomes
                // "Vector3:New( 1, 2.5, 0 )".
                return "Vector3:New( "+
                    RawValue.X.ToString(CultureInfo.InvariantCulture)+", "+
                    RawValue.Y.ToString(CultureInfo.InvariantCulture)+", "+
                    RawValue.Z.ToString(CultureInfo.InvariantCulture)+" )";
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue.X);
            ((dynamic)_writer).Write(RawValue.Y);
            ((dynamic)_writer).Write(RawValue.Z);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleVector3();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleQuaternion : ScriptNodeHolePluggable
    {
        /// <summary>
        /// Defaults to the identity (0, 0, 0, 1) rather than the struct's all-zero default, so a
        /// new unplugged hole means no rotation.
        /// </summary>
        public Quaternion RawValue = Quaternion.Identity;
        public ScriptNodeHoleQuaternion()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // Arguments follow the struct's X, Y, Z, W field order with W last; the identity
                // default emits "Quaternion:New( 0, 0, 0, 0, 1 )" minus the extra zero, that is
                // "Quaternion:New( 0, 0, 0, 1 )".
                return "Quaternion:New( "+
                    RawValue.X.ToString(CultureInfo.InvariantCulture)+", "+
                    RawValue.Y.ToString(CultureInfo.InvariantCulture)+", "+
                    RawValue.Z.ToString(CultureInfo.InvariantCulture)+", "+
                    RawValue.W.ToString(CultureInfo.InvariantCulture)+" )";
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue.X);
            ((dynamic)_writer).Write(RawValue.Y);
            ((dynamic)_writer).Write(RawValue.Z);
            ((dynamic)_writer).Write(RawValue.W);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleQuaternion();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleMapBlockOrientation : ScriptNodeHolePluggable
    {
        public BlockOrientation RawValue;
        public ScriptNodeHoleMapBlockOrientation()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // Enum ToString yields the member name, so the Lua side refers to the orientation
                // by name.
                return "Map.BlockOrientation." + RawValue.ToString();
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write((byte)RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleMapBlockOrientation();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    /// <summary>
    /// The three enum holes below keep the member name as text, e.g. "Center", and write it into
    /// the Lua table path of that enum.
    /// </summary>
    public class ScriptNodeHoleTextAlignment : ScriptNodeHolePluggable
    {
        /// <summary>
        /// Stored as plain text, not as an enum, so no check is made that the name exists in
        /// TextRenderer.Alignment before it is appended.
        /// </summary>
        public string RawValue = "Left";
        public ScriptNodeHoleTextAlignment()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                return "TextRenderer.Alignment." + RawValue;
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleTextAlignment();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHoleCameraProjectionMode : ScriptNodeHolePluggable
    {
        /// <summary>
        /// Unplugged new holes emit "Camera.ProjectionMode.Perspective" until the text is changed.
        /// </summary>
        public string RawValue = "Perspective";
        public ScriptNodeHoleCameraProjectionMode()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                // RawValue is appended as it stands, so it must already match a member name in the
                // Lua table.
                return "Camera.ProjectionMode." + RawValue;
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            var duplicate = new ScriptNodeHoleCameraProjectionMode();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
    public class ScriptNodeHolePhysicsBodyType : ScriptNodeHolePluggable
    {
        /// <summary>
        /// Unplugged new holes emit "Physics.BodyType.Dynamic" until the text is changed.
        /// </summary>
        public string RawValue = "Dynamic";
        public ScriptNodeHolePhysicsBodyType()
        {}
        public override string SerializeToLua(Script _script, ushort _uiScriptAPIVersion)
        {
            if( NodeId == uint.MaxValue ) {
                return "Physics.BodyType." + RawValue;
            }
            return base.SerializeToLua(_script, _uiScriptAPIVersion);
        }
        public override void Serialize(object _writer)
        {
            ((dynamic)_writer).Write(NodeId);
            ((dynamic)_writer).Write(RawValue);
        }
        public override ScriptNodeHolePluggable DuplicateRawValue()
        {
            // Strings are immutable, so sharing the reference gives the duplicate an independent
            // value.
            var duplicate = new ScriptNodeHolePhysicsBodyType();
            duplicate.RawValue = RawValue;
            return duplicate;
        }
    }
}
