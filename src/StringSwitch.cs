/*
 * A switch handler holding text: a quoted phrase or one word after the switch name. It defaults to
 * an empty string and does no validation.
 */
using System.Reflection;

namespace GalveTix.DrabeTo
{
	public class StringSwitch : CommandSwitch
	{
		public StringSwitch(CommandLineSwitchAttribute switchAttribute, object clientObject, PropertyInfo clientPropertyInfo)
			: base(switchAttribute, clientObject, clientPropertyInfo)
		{
			initialise();
		}
		
		public StringSwitch(string name, string description, bool p_Documented, object clientObject, PropertyInfo clientPropertyInfo)
			: base(name, description, p_Documented, clientObject, clientPropertyInfo)
		{
			initialise();
		}

		private void initialise()
		{
			// The trailing {0,1} makes the value optional. The quoted form is lazy, so it stops at
			// the first closing quote.
			valuePattern = @")(((?:"")(?<value>.+?)(?:""))|(?<value>\S+)){0,1}";
			switchValue = "";
			typeName = "<name>";
		}
		
		public override bool ParseValue(string value)
		{
			Value = value;
			return true;
		}
		
		public string StringValue
		{
			get
			{
				return (string)Value;
			}
			set
			{
				Value = value;
			}
		}

		/// <summary>
		/// An empty override, so any string, including an empty one, is accepted.
		/// </summary>
		public override void Validate()
		{
		}
	}
}
