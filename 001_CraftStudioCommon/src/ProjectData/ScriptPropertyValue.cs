/*
 * Holds a script property value in three fields at once, one per type, defaulting to an empty
 * string, false and zero; Clone copies all three into a new object.
 */
using System;

namespace CraftStudioCommon.ProjectData
{
	public class ScriptPropertyValue
	{
        public string StringValue = String.Empty;
        public bool BooleanValue = false;
        public double NumberValue = 0;
		
		public ScriptPropertyValue()
		{
		}
		
		public ScriptPropertyValue Clone()
        {
            ScriptPropertyValue newPropertyValue = new ScriptPropertyValue();
            newPropertyValue.StringValue = StringValue;
            newPropertyValue.BooleanValue = BooleanValue;
            newPropertyValue.NumberValue = NumberValue;
            return newPropertyValue;
        }
    }
}
