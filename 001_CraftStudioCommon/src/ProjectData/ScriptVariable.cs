/*
 * Models a script variable: an id, a name, a type and a default value that holds a string, a
 * number and a boolean side by side.
 */
using System;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptVariable
    {
        public ushort Id = 0;
        
        public string VariableName;
        /// <summary>
        /// Not set by the constructor, so it starts as Boolean, the zero member.
        /// </summary>
        public ScriptVariableType VariableType;

        ScriptVariableValue mDefaultValue;
        public ScriptVariable(ushort _uiId, string _strName)
        {
            Id = _uiId;
            VariableName = _strName;
            SetDefaultValue(new ScriptVariableValue());
        }


        
        /// <summary>
        /// Returns the stored object itself, so edits through it change this default.
        /// </summary>
        public ScriptVariableValue DefaultValue { get { return mDefaultValue; } }


        void SetDefaultValue(ScriptVariableValue _value)
        {
            mDefaultValue = _value;
        }

        public enum ScriptVariableType : byte
        {
            Boolean,
            Number,
            String
        }

    }

    public class ScriptVariableValue
    {
        
        public string StringValue = "";
        public double NumberValue = 0;
        public bool BooleanValue = false;
        public ScriptVariableValue()
        {
        }


        /// <summary>
        /// Copies all three fields, giving a value that can change apart from its source.
        /// </summary>
        public ScriptVariableValue Clone()
        {
            ScriptVariableValue val = new ScriptVariableValue();
            val.StringValue = StringValue;
            val.BooleanValue = BooleanValue;
            val.NumberValue = NumberValue;
            return val;
        }
    }
}
