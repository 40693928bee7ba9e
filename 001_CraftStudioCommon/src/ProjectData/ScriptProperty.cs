/*
 * Describes a numbered, named script property with a type and a default value; the default value
 * object is created here and can be changed but not replaced.
 */
using System;
namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// ScriptProperty class
    /// </summary>
	public class ScriptProperty
	{
        public ushort Id;
        public string PropertyName;
        /// <summary>
        /// Until set, this is Boolean, the enum's zero value.
        /// </summary>
        public ScriptPropertyType PropertyType;
        public ScriptPropertyValue DefaultValue { get; private set; }

        public ScriptProperty(ushort _uiId, string _strName)
        {
            Id = _uiId;
            PropertyName = _strName;
            DefaultValue = new ScriptPropertyValue();
        }

        public enum ScriptPropertyType : byte
        {
            Boolean = 0,
            Number = 1,
            String = 2,
        }
    }
}
