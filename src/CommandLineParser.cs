/*
 * Parses a command line against a set of switch handlers built from a settings object, then
 * produces usage and settings text. The constructor gets the handlers from
 * CommandSwitch.CreateCommandSwitchHandlers. Parse passes the text to each handler in list order
 * through ParseNextSwitch, and each handler returns the text it did not consume. Parse then
 * validates every handler. The leftover text is kept in remainingCommandLine and scanned by
 * UnmatchedSwitches, so that property only means something after Parse has run.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;

namespace GalveTix.DrabeTo
{
	public sealed class CommandLineParser
	{
		/// <summary>
		/// Holds the text that no handler consumed during the last Parse. It is empty before Parse
		/// is called.
		/// </summary>
		private string remainingCommandLine = "";
		private CommandSwitchArrayList commandSwitches = new CommandSwitchArrayList();
		 
		public CommandLineParser(object applicationSettingsObject)
		{
			commandSwitches.AddRange(CommandSwitch.CreateCommandSwitchHandlers(applicationSettingsObject));
		}
		
		public CommandSwitchArrayList Switches
		{
			get { return commandSwitches; }
		}
		
		public string[] UnmatchedSwitches
		{
			get
			{
				// A match is a word that starts with one or two dashes or a slash and runs to the
				// next whitespace or the end of the text. For example, "a -x /y" yields "-x" and
				// "/y".
				String wordMatch = @"(\s|^)(?<match>(-{1,2}|/)(.+?))(?=(\s|$))";
				Regex wordMatchRegex = new Regex(wordMatch, RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);		
				
				MatchCollection matches = wordMatchRegex.Matches(remainingCommandLine);

				ArrayList matchList = new ArrayList();
				foreach (Match match in matches)
				{
					matchList.Add(match.Groups["match"].Value);
				}
				
				return matchList.ToArray(typeof(string)) as string[];
			}
		}
		
		/// <summary>
		/// Joins the arguments with single spaces and adds no quoting. An argument that contains
		/// spaces therefore becomes several words: {"-in", "a b"} becomes "-in a b".
		/// </summary>
		public void Parse(string[] args)
		{
			string commandLine = "";
			foreach (string commandLineArg in args)
			{
				if (commandLine.Length > 0)
				{
					commandLine += " ";
				}
				commandLine += commandLineArg;
			}
			
			Parse(commandLine, false);
		}
		
        public void Parse(string commandLine, bool includesProgramName)
		{
			if (includesProgramName)
			{
				remainingCommandLine = trimOffApplicationName(commandLine);
			}
			else
			{
				remainingCommandLine = commandLine;
			}
			
			// Each handler sees only the text that earlier handlers left, so list order decides
			// which handler claims text first.
			foreach (CommandSwitch commandSwitch  in commandSwitches)
			{
				remainingCommandLine = commandSwitch.ParseNextSwitch(remainingCommandLine);
			}
			
			// Validation runs only after every handler has parsed.
			foreach (CommandSwitch commandSwitch  in commandSwitches)
			{
				commandSwitch.Validate();
			}
        }
		
		public string Usage
		{
			get
			{
				StringBuilder builder = new StringBuilder();

                builder.AppendFormat("{0}\n", Properties.Resources.CommandSwitchSyntax);
                builder.Append("\n");
                builder.AppendFormat("\t{0}\n", Properties.Resources.CommandLineFormat);
                builder.Append("\n");   
                builder.AppendFormat("\t{0}\n", Properties.Resources.CommandLineOptionsLabel);
                builder.Append("\n");
				
				foreach (CommandSwitch commandSwitch  in Switches)
				{
					if (commandSwitch.Documented)
					{
						// Only documented switches are listed, with the name padded to ten
						// characters, then the type name and the description. The aliases of
						// undocumented switches are left out too.
						builder.AppendFormat("\t-{0,-10} {1} \t{2}\n", commandSwitch.Name, commandSwitch.TypeName, commandSwitch.Description);
						foreach (string aliasName in commandSwitch.Aliases)
						{
							// Leading backslashes are trimmed from alias names for display.
							builder.AppendFormat("\t-{0,-10} \t\t * Alias for \"-{1}\" switch\n", aliasName.TrimStart('\\'), commandSwitch.Name);
						}
					}
				}
				
				return builder.ToString();
			}
		}

		public string Options
		{
			get
			{
				StringBuilder builder = new StringBuilder();

                builder.AppendFormat("{0}\n", "Option settings:");
				builder.Append("\n");
				
				foreach (CommandSwitch commandSwitch  in Switches)
				{
					// Lists every switch, documented or not, with its current value.
					builder.AppendFormat("\t{0,-10} {1}\n", commandSwitch.Name, commandSwitch.Value.ToString());
				}
				
				return builder.ToString();
			}
		}
		
		public string ExplicitOptions
		{
			get
			{
				// Records whether any switch was set on the command line, so a default-settings
				// line can stand in for an empty list.
				bool anyFound = false;
				
				StringBuilder builder = new StringBuilder();

                builder.AppendFormat("{0}\n", "Options set:");
				builder.Append("\n");
				
				foreach (CommandSwitch commandSwitch  in Switches)
				{
					if (commandSwitch.Explicit)
					{
						builder.AppendFormat("\t{0,-10} {1}\n", commandSwitch.Name, commandSwitch.Value.ToString());
						anyFound = true;
					}
				}
				
				if (!anyFound)
				{
					builder.AppendFormat("\tNo options set.  Using default settings.\n");
				}
								
				return builder.ToString();
			}
		}
		
		private string trimOffApplicationName(string commandLine)
		{
			// The program name is either a leading quoted string or a run of non-whitespace
			// characters, and the remainder keeps its leading space. For example, "app.exe -h"
			// gives the remainder " -h".
			Regex regex = new Regex(@"^(?<commandLine>("".+""|(\S)+))(?<remainder>.+)", RegexOptions.ExplicitCapture);
			Match match = regex.Match(commandLine);
			string strippedArg;
			if (match.Groups["commandLine"] != null)
			{
				strippedArg = match.Groups["remainder"].Value;
			}
			else
			{
				strippedArg = "";
			}
			
			return strippedArg;
		}
	}
}
