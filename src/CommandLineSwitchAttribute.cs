/*
 * Marks a settings property as a command-line switch, with a name, a description, aliases and a
 * flag that decides whether usage text lists it. When the shared static ResourceManager is set,
 * Name, Description and Aliases treat the stored strings as resource keys and return the looked-up
 * text. Otherwise they return the strings as given. Because the manager is static, setting it
 * affects every instance at once.
 */
using System;
using System.Collections;
using System.Resources;

namespace GalveTix.DrabeTo
{
	[AttributeUsage(AttributeTargets.Property)]
	public class CommandLineSwitchAttribute : Attribute
	{
		private string name = "";
		private string description = "";
		/// <summary>
		/// Shared by all instances. Null means no localisation.
		/// </summary>
		private static ResourceManager resourceManager = null;
		private ArrayList aliases = new ArrayList();
		private bool documented = false;
		 
		public CommandLineSwitchAttribute(string name, string description, bool p_Documented)
		{
			this.name = name;
			this.description = description;
			this.Documented = p_Documented;
		}
		
		public CommandLineSwitchAttribute(string name, string description, bool p_Documented, string alias)
			: this(name, description, p_Documented)
		{
			aliases.Add(alias);
		}

		public CommandLineSwitchAttribute(string name, string description, bool p_Documented, string alias1, string alias2)
			: this(name, description, p_Documented)
		{
			aliases.Add(alias1);
			aliases.Add(alias2);
		}
		
		public CommandLineSwitchAttribute(string name, string description, bool p_Documented, string[] aliases)
			: this(name, description, p_Documented)
		{
			this.aliases.AddRange(aliases);
		}
		
		public static ResourceManager ResourceManager
		{
			get {return resourceManager;}
			set {resourceManager = value;}
		}
		
		public bool Localised
		{
			get {return !(resourceManager == null);}
		}

		public string Name
		{
			get 
			{
				if (!Localised)
				{
					return name;
				}
				else
				{
					// When localised, the stored name is used as a resource key.
					return resourceManager.GetString(name);
				}
			}
		}
		
		public string Description
		{
			get 
			{
				if (!Localised)
				{
					return description;
				}
				else
				{
					return resourceManager.GetString(description);
				}
			}
		}
		
		public string[] Aliases
		{
			get 
			{
				// Localisation works on a new array, so the stored keys are not overwritten and a
				// later read still looks them up by key.
				string[] aliasNames = (string[])(aliases.ToArray(typeof(string)));
				if (Localised)
				{
					for (int aliasCount = 0; aliasCount < aliasNames.Length; aliasCount++)
					{
						aliasNames[aliasCount] = resourceManager.GetString(aliasNames[aliasCount]);
					}
				}
				return aliasNames;
			}
		}

		public bool Documented
		{
			get {return documented;}
			set {documented = value;}
		}
		
	}
}
