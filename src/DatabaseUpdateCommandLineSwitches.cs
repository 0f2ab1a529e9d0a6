/*
 * Holds the tool's settings as properties tagged with switch attributes, so a CommandLineParser
 * built on this object fills them from the command line. ParseCommandLine rejects unknown
 * switches, then turns on help when it is asked for or when the line or the input file is empty.
 * It also rejects an input file that does not exist. In each of these cases it prints usage
 * through the log writer. SQLConnectionString then builds a connection string from the parsed SQL
 * settings.
 */
using System;
using System.IO;
using GalveTix.DrabeTo.Properties;

namespace GalveTix.DrabeTo
{
    // Used to parse the command line, and hold values of each switch.
    // Defines all switches required for the command line tool.
    // Implements a singleton pattern, so only one instance allowed.
    public class DatabaseUpdateCommandLineSwitches
    {
        /// <summary>
        /// The single instance, created lazily by GetInstance.
        /// </summary>
        private static DatabaseUpdateCommandLineSwitches switches;
        private bool m_help;
		private bool m_NoProgess;
		private string m_InputFileName;
				
        private DatabaseUpdateCommandLineSwitches()
        {
            // Switch names and descriptions on this class are resource keys, so the attribute must
            // look them up through the project resources.
            CommandLineSwitchAttribute.ResourceManager = Properties.Resources.ResourceManager;
        }

        public static DatabaseUpdateCommandLineSwitches GetInstance()
        {
            // Locking on the type makes the null check and the creation one step, so concurrent
            // first calls get the same instance.
            lock (typeof(DatabaseUpdateCommandLineSwitches))
            {
                if (switches == null)
                {
                    switches = new DatabaseUpdateCommandLineSwitches();
                }
                return switches;
            }
        }

        [CommandLineSwitch("HelpSwitch1", "HelpSwitchDescription", true, "HelpSwitch2", "HelpSwitch3")]
        public bool Help
        {
            get { return m_help; }
            set { m_help = value; }
        }

		[CommandLineSwitch("NoProgessSwitch", "NoProgessSwitch", false)]
		public bool NoProgress
		{
			get { return m_NoProgess; }
			set { m_NoProgess = value; }
		}

		[CommandLineSwitch("InputFileNameSwitch", "InputFileNameSwitchDescription", true)]
        public string InputFileName
        {
			// Both accessors turn null into an empty string, so callers can compare with
			// string.Empty without a null check.
			get { return m_InputFileName ?? string.Empty; }
			set { m_InputFileName = value ?? string.Empty; }
        }

		[CommandLineSwitch("SQLServerNameSwitch", "SQLServerNameSwitchDescription", true)]
		public string SQLServerName
		{
			get;
			set;
		}

		[CommandLineSwitch("DatabaseNameSwitch", "DatabaseNameSwitchDescription", true)]
		public string DatabaseName
		{
			get;
			set;
		}

		[CommandLineSwitch("SQLUserNameSwitch", "SQLUserNameSwitchDescription", true)]
		public string SQLUserName
		{
			get;
			set;
		}

		[CommandLineSwitch("SQLAuthenticationTypeSwitch", "SQLAuthenticationTypeDescription", true)]
		public string SQLAuthenticationType
		{
			get;
			set;
		}

		[CommandLineSwitch("SQLUserPasswordSwitch", "SQLUserPasswordSwitchDescription", true)]
		public string SQLUserPassword
		{
			get;
			set;
		}

		public string SQLConnectionString
		{
			get
			{
				string connectionString = "";

                // Always names the master database. The authentication type chooses between
                // integrated security and a user ID. For example, server "srv" with type
                // "WindowsNT" gives
                // "Server=srv;Pooling=false;Database=master;Trusted_Connection=yes;".
                connectionString = "Server=" + SQLServerName + ";" + 
						"Pooling=false;" + 
						"Database=master;";
				// The comparison is exact and case-sensitive. Any other value, including null,
				// takes the user ID path.
				if (SQLAuthenticationType == "WindowsNT")
				{
					connectionString += "Trusted_Connection=yes;";
				}
				else
				{
					connectionString += "User ID=" + SQLUserName + ";";
					// The password entry is left out when the value is null, but an empty string
					// still adds "Password=;".
					if (SQLUserPassword != null)
					{
						connectionString += "Password=" + SQLUserPassword + ";";
					}
				}
				
				return connectionString;
			}
		}

        public bool ParseCommandLine(string p_CommandLine)
        {
            // Points the static manager at these resources before the parser is built and switch
            // names are read.
            CommandLineSwitchAttribute.ResourceManager = Properties.Resources.ResourceManager;
            CommandLineParser parser = new CommandLineParser(this);
            parser.Parse(p_CommandLine, false);

            // Any leftover word that starts with a dash or slash counts as an error. The help
            // branch keeps success true, so callers must also check Help.
            bool success = (parser.UnmatchedSwitches.Length == 0);
            if (!success)
            {
                consoleOutput("{0}", Properties.Resources.MsgCommandLineError);
                consoleOutput("");   
                consoleOutput("{0}", parser.Usage);
            }
			else if (Help || p_CommandLine.Trim() == string.Empty || InputFileName == string.Empty)
            {
                // Forces Help on when the line is blank or no input file was given, so the caller
                // skips the update.
                m_help = true;
                consoleOutput("{0}", parser.Usage);
            }
            else if (!File.Exists(InputFileName))
            {
                // The resource message is used as the format string, with the file name as its
                // argument.
                consoleOutput(Properties.Resources.MsgFileDoesNotExist, InputFileName);
                consoleOutput("");   
                consoleOutput("{0}", parser.Usage);
                success = false;                
            }
           
            return success;
        }

        private void consoleOutput(string format, params object[] args)
        {
			LogWriter.GetInstance().WriteLine(format, args);
        }
    }
}
