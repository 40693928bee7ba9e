/*
 * Component that links a game object to a script entry by id and keeps a value for each of that
 * script's properties. The state can change in three ways: Deserialize reads it from a versioned
 * binary stream, ApplyMessage applies edits from a network buffer, and UpdateAssetReferences
 * remaps ids. Serialize always writes the current layout, and Deserialize reads that layout back
 * in full only for format 11 and later. ApplyMessage expects each payload to follow its type byte
 * in the order its case reads it. A failed read surfaces as
 * GameObjectComponentInvalidMessageException.
 */
using System;
using System.Collections.Generic;
using CraftStudioCommon.Serialization;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public class ScriptedBehavior : Component
    {
        /// <summary>
        /// Starts as ProjectEntry.InvalidEntryId. Deserialize leaves it there for streams older
        /// than format 5, and UpdateAssetReferences falls back to it when the id is not in the
        /// mapping.
        /// </summary>
        public ushort ScriptId = ProjectEntry.InvalidEntryId;
        /// <summary>
        /// Keyed by property reference id. Each value has boolean, number and string slots, and
        /// Serialize writes all three for every entry whatever the property's type.
        /// </summary>
        public Dictionary<ushort, ScriptPropertyValue> ScriptPropertyValuesById { get; private set; }

        public ScriptedBehavior()
        {
            ScriptPropertyValuesById = new Dictionary<ushort, ScriptPropertyValue>();
        }
        
        /// <summary>
        /// Deep copy: each ScriptPropertyValue is cloned, so editing the copy's values leaves this
        /// instance's values untouched.
        /// </summary>
        public override Component Clone()
        {
            ScriptedBehavior kCopy = new ScriptedBehavior();
            kCopy.ScriptId = this.ScriptId;
            foreach (KeyValuePair<ushort, ScriptPropertyValue> kvp in ScriptPropertyValuesById)
            {
                kCopy.ScriptPropertyValuesById[kvp.Key] = kvp.Value.Clone();
            }

            return kCopy;
        }
        
        public override void Serialize(System.IO.BinaryWriter _writer)
        {
            _writer.Write((byte)GameObjectComponentType.ScriptedBehavior);
            _writer.Write(ScriptId);
            // Placeholder ushort that Deserialize reads and discards for format 5 and later.
            // Dropping it would shift every later field by two bytes for readers of those formats.
            _writer.Write(ProjectEntry.InvalidEntryId);
            // Written as ushort to match the ReadUInt16 count in Deserialize.
            _writer.Write((ushort)ScriptPropertyValuesById.Count);
            foreach (KeyValuePair<ushort, ScriptPropertyValue> kvp in ScriptPropertyValuesById)
            {
                _writer.Write(kvp.Key);
                _writer.Write(kvp.Value.BooleanValue);
                _writer.Write(kvp.Value.NumberValue);
                _writer.Write(kvp.Value.StringValue);
            }
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, gated by format version. Below 5 there
        /// is no script id, so it stays invalid, and below 11 there are no property values. The
        /// leading type byte that Serialize writes is not read here.
        /// </summary>
        public static Component Deserialize(System.IO.BinaryReader _reader, ushort _uiFormatVersion)
        {
            ScriptedBehavior behavior = new ScriptedBehavior();

            if (_uiFormatVersion >= 5)
            {
                behavior.ScriptId = _reader.ReadUInt16();
                // Read dead file id
                _reader.ReadUInt16();
            }

            if (_uiFormatVersion >= 11)
            {
                ushort uiNumPropertyValues = _reader.ReadUInt16();
                for (int i = 0; i < uiNumPropertyValues; ++i)
                {
                    ushort uiPropertyReferenceId = _reader.ReadUInt16();
                    bool bBoolValue = _reader.ReadBoolean();
                    double dNumberValue = _reader.ReadDouble();
                    string strStringValue = _reader.ReadString();

                    // Dictionary.Add throws if the stream holds the same property reference id
                    // twice.
                    behavior.ScriptPropertyValuesById.Add(uiPropertyReferenceId, new ScriptPropertyValue());
                    behavior.ScriptPropertyValuesById[uiPropertyReferenceId].BooleanValue = bBoolValue;
                    behavior.ScriptPropertyValuesById[uiPropertyReferenceId].NumberValue = dNumberValue;
                    behavior.ScriptPropertyValuesById[uiPropertyReferenceId].StringValue = strStringValue;
                }
            }

            return behavior;
        }
        /// <summary>
        /// Example: with mapping {5→12}, ScriptId 5 becomes 12. TryGetValue writes its out argument
        /// even on a miss, so the miss branch must restore InvalidEntryId rather than leave the
        /// default 0.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            if (!_aEntryMapping.TryGetValue(ScriptId, out ScriptId))
            {
                ScriptId = ProjectEntry.InvalidEntryId;
            }
        }
        
        public enum MessageType
        {
            SetScriptId,
            SetRevisionId,
            AddScriptPropertyReference,
            RemoveScriptPropertyReference,
            SetScriptPropertyReferenceValue,
        }

        /// <summary>
        /// Each message starts with a MessageType byte, followed by a payload specific to that
        /// type. Casting the byte never fails for undefined values, so those reach the default case
        /// and throw.
        /// </summary>
        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType eType;
            try
            {
                eType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior message");
            }
            switch (eType)
            {
                case MessageType.SetScriptId:
                    try
                    {
                        ScriptId = _msg.ReadUInt16();
                        // Property values are cleared so that none carry over to the newly
                        // assigned script.
                        ScriptPropertyValuesById.Clear();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior SetScriptId message");
                    }
                    break;

                case MessageType.AddScriptPropertyReference:
                    try
                    {
                        ushort uiPropertyReferenceId = _msg.ReadUInt16();
                        ScriptProperty.ScriptPropertyType ePropertyReferenceType = (ScriptProperty.ScriptPropertyType)_msg.ReadByte();

                        ScriptPropertyValue newValue = new ScriptPropertyValue();
                        // The entry is stored before its payload is read and replaces any existing
                        // value with the same id. If the payload read then fails, the entry
                        // remains with default values. A type outside the three handled ones reads
                        // no payload and leaves the defaults.
                        ScriptPropertyValuesById[uiPropertyReferenceId] = newValue;
                        switch (ePropertyReferenceType)
                        {
                            case ScriptProperty.ScriptPropertyType.Boolean:
                                newValue.BooleanValue = _msg.ReadBoolean();
                                break;
                            case ScriptProperty.ScriptPropertyType.Number:
                                newValue.NumberValue = _msg.ReadDouble();
                                break;
                            case ScriptProperty.ScriptPropertyType.String:
                                newValue.StringValue = _msg.ReadString();
                                break;
                        }
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior AddScriptPropertyReference message");
                    }
                    break;
                    
                case MessageType.RemoveScriptPropertyReference:
                    try
                    {
                        ushort uiPropertyReferenceId = _msg.ReadUInt16();
                        
                        // Removing an id that is not present does nothing.
                        ScriptPropertyValuesById.Remove(uiPropertyReferenceId);
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior RemoveScriptPropertyReference message");
                    }
                    break;
                    
                case MessageType.SetScriptPropertyReferenceValue:
                    try
                    {
                        ushort uiPropertyReferenceId = _msg.ReadUInt16();
                        ScriptProperty.ScriptPropertyType eValueType = (ScriptProperty.ScriptPropertyType)_msg.ReadByte();

                        ScriptPropertyValue value;
                        // For an id with no stored value the payload is left unread and the
                        // message has no effect.
                        if (ScriptPropertyValuesById.TryGetValue(uiPropertyReferenceId, out value))
                        {
                            switch (eValueType)
                            {
                                case ScriptProperty.ScriptPropertyType.Boolean:
                                    value.BooleanValue = _msg.ReadBoolean();
                                    break;
                                case ScriptProperty.ScriptPropertyType.Number:
                                    value.NumberValue = _msg.ReadDouble();
                                    break;
                                case ScriptProperty.ScriptPropertyType.String:
                                    value.StringValue = _msg.ReadString();
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior RemoveScriptPropertyReference message");
                    }
                    break;

                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior message type");
            }
        }
    }
}
