using System.Reflection;

namespace GalveTix.DrabeTo
{
	/// <summary>
	/// Boolean switch; it takes no value, and naming it sets it to true.
	/// </summary>
	public class BoolSwitch : CommandSwitch
	{
		public BoolSwitch(CommandLineSwitchAttribute switchAttribute, object clientObject, PropertyInfo clientPropertyInfo)
			: base(switchAttribute, clientObject, clientPropertyInfo)
		{
			initialise();
		}

		private void initialise()
		{
			// Only closes the group that the base class opens: no value follows the name.
			valuePattern = @")";
			Value = false;
			typeName = "Boolean";
		}

		public override bool ParseValue(string value)
		{
			Value = true;
			return true;
		}
	}
}
