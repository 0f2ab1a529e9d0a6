using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace GalveTix.DrabeTo
{
	/// <summary>
	/// A switch bound to one property of a settings object; a parsed value is stored in that
	/// property.
	/// </summary>
	public abstract class CommandSwitch : ICommandSwitch
	{
		private string name = "";
		private string description = "";
		private bool documented = false;
		private string[] aliases = new string[0];
		private bool isExplicit = false;
		private object clientObject;
		private PropertyInfo clientPropertyInfo;

		/// <summary>
		/// Completes the pattern that ParseNextSwitch opens after the switch name; it must close
		/// that group and may capture a group named value.
		/// </summary>
		protected string valuePattern = ")";
		protected object switchValue;
		protected string typeName = "";

		protected CommandSwitch(CommandLineSwitchAttribute switchAttribute, object clientObject, PropertyInfo clientPropertyInfo)
			: this(switchAttribute.Name, switchAttribute.Description, switchAttribute.Documented, clientObject, clientPropertyInfo)
		{
			aliases = switchAttribute.Aliases;
		}

		protected CommandSwitch(string name, string description, bool p_Documented, object clientObject, PropertyInfo clientPropertyInfo)
		{
			this.name = name;
			this.description = description;
			this.documented = p_Documented;
			this.clientObject = clientObject;
			this.clientPropertyInfo = clientPropertyInfo;
		}

		public object Value
		{
			get { return switchValue; }
			set
			{
				switchValue = value;
				clientPropertyInfo.SetValue(clientObject, value, null);
			}
		}

		public bool Explicit
		{
			get { return isExplicit; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		public string[] Aliases
		{
			get { return aliases; }
		}

		public string TypeName
		{
			get { return typeName; }
		}

		public bool Documented
		{
			get { return documented; }
		}

		/// <summary>
		/// Finds this switch, by its name or an alias in any case, after "-", "--" or "/", parses
		/// its value and returns the command line with that match replaced by a space.
		/// </summary>
		public string ParseNextSwitch(string p_CommandLine)
		{
			string names = name;
			foreach (string alias in aliases)
			{
				names += "|" + alias;
			}
			Regex regex = new Regex(@"(\s|^)(-{1,2}|/)(" + names + @")(\s+|$" + valuePattern, RegexOptions.IgnoreCase);
			Match match = regex.Match(p_CommandLine);
			if (!match.Success)
			{
				return p_CommandLine;
			}

			ParseValue(match.Groups["value"].Value);
			isExplicit = true;
			return p_CommandLine.Substring(0, match.Index) + " " + p_CommandLine.Substring(match.Index + match.Length);
		}

		public abstract bool ParseValue(string value);

		public virtual void Validate()
		{
		}

		/// <summary>
		/// Makes one handler for each property of the settings object that carries a
		/// CommandLineSwitch attribute, chosen by the property's type.
		/// </summary>
		public static CommandSwitchArrayList CreateCommandSwitchHandlers(object applicationSettingsObject)
		{
			CommandSwitchArrayList handlers = new CommandSwitchArrayList();
			foreach (PropertyInfo propertyInfo in applicationSettingsObject.GetType().GetProperties())
			{
				CommandLineSwitchAttribute attribute = (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(CommandLineSwitchAttribute));
				if (attribute == null)
				{
					continue;
				}

				Type type = propertyInfo.PropertyType;
				if (type == typeof(string))
				{
					handlers.Add(new StringSwitch(attribute, applicationSettingsObject, propertyInfo));
				}
				else if (type == typeof(int))
				{
					handlers.Add(new IntSwitch(attribute, applicationSettingsObject, propertyInfo));
				}
				else if (type.IsEnum)
				{
					handlers.Add(new EnumSwitch(attribute, type, applicationSettingsObject, propertyInfo));
				}
				else if (type == typeof(bool))
				{
					handlers.Add(new BoolSwitch(attribute, applicationSettingsObject, propertyInfo));
				}
			}
			return handlers;
		}
	}
}
