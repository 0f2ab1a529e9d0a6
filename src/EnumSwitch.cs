/*
 * A switch handler whose value is a member of a given enum type, parsed by name without regard to
 * case.
 */
using System;
using System.Reflection;

namespace GalveTix.DrabeTo
{
	public class EnumSwitch
	 : CommandSwitch
	{
		protected Type enumType;
		
		public EnumSwitch(CommandLineSwitchAttribute switchAttribute, Type type, object clientObject, PropertyInfo clientPropertyInfo) 
			: base (switchAttribute, clientObject, clientPropertyInfo)
		{
			initialise(type);
		}

		public EnumSwitch(string name, string description, bool p_Documented, Type type, object clientObject, PropertyInfo clientPropertyInfo) 
			: base (name, description, p_Documented, clientObject, clientPropertyInfo)
		{
			initialise(type);
		}
		
		private void initialise(Type type)
		{
			enumType = type;
			// Defaults to the first value that Enum.GetValues returns for the type.
			switchValue = Enum.GetValues(type).GetValue(0);
			// Begins with a closing parenthesis, which closes a group opened before it. The value
			// is either quoted text or one word.
			valuePattern = @")((?:"")(?<value>.+)(?:"")|(?<value>\S+))";
			typeName = "Enum";
		}
		
		public override bool ParseValue(string value)
		{
			try
			{
				Value = Enum.Parse(enumType, value, true);
			}
			catch (Exception e)
			{
				// Any parse failure, such as an unknown name, is rethrown as
				// SwitchParsingException with the original exception as the inner one.
				throw new SwitchParsingException("Error parsing value \"" + value + "\" for enum switch " + Name, e);
			}
			return true;
		}
		
		public string[] Enumerations
		{
			get
			{
				return Enum.GetNames(enumType);
			}
		}
	}
}
