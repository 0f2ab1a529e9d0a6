/*
 * A switch handler whose value is an Int32, zero until a value is parsed. IntValue gives typed
 * access to the same Value.
 */
using System;
using System.Reflection;

namespace GalveTix.DrabeTo
{
	/// <summary>
	/// Integer switch; its value pattern takes the one word after the switch name.
	/// </summary>
	public class IntSwitch : CommandSwitch
	{
		public IntSwitch(CommandLineSwitchAttribute switchAttribute, object clientObject, PropertyInfo clientPropertyInfo)
			: base(switchAttribute, clientObject, clientPropertyInfo)
		{
			initialise();
		}
		
		public IntSwitch(string name, string description, bool p_Documented, object clientObject, PropertyInfo clientPropertyInfo)
			: base(name, description, p_Documented, clientObject, clientPropertyInfo)
		{
			initialise();
		}
		
		private void initialise()
		{
			valuePattern = @")((?<value>\S+))";
			Value = 0;
			typeName = "Integer";
		}
		
		public override bool ParseValue(string value)
		{
			try
			{
				// Accepts an optional sign followed by digits, such as "-12". Input such as "1.5",
				// empty text or a number outside the Int32 range fails and is rethrown as
				// SwitchParsingException.
				Value = Int32.Parse(value);
			}
			catch (Exception e)
			{
				throw new SwitchParsingException("Unable to parse value \"" + value + "\" for integer switch " + Name, e);
			}
			return true;
		}
		
		public int IntValue
		{
			get
			{
				// Unboxes the value, so Value must hold an int.
				return (int)Value;
			}
			set
			{
				Value = value;
			}
		}
		 
	}
}
