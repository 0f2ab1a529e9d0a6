/*
 * Runs the whole update. It rebuilds the command line and parses it into the shared switches.
 * Unless help was shown, it moves to the input file's folder, loads the update steps from that
 * file and executes them over a SQL connection. Server messages that start with the warning prefix
 * are collected during execution and written to the log afterwards. The log is closed in a finally
 * block even if loading or executing throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using GalveTix.DrabeTo.Properties;

namespace GalveTix.DrabeTo
{
    public class DatabaseUpdater
    {
		/// <summary>
		/// Compared against lowercased message text, so the prefix must stay lower case.
		/// </summary>
		private const string c_Warningprefix = "mgswarning:";
        // Collection of individual update steps, which make up the procedure 
        // for updating a customer's database.
		private UpdateStepCollection UpdateSteps;
		List<string> m_InfoWarnings = new List<string>();

		LogWriter LogFile = LogWriter.GetInstance();
		DatabaseUpdateCommandLineSwitches switches = DatabaseUpdateCommandLineSwitches.GetInstance();
        public DatabaseUpdater()
        {
            UpdateSteps = new UpdateStepCollection();
        }

        public bool Execute(string[] p_CommandLineArgs, TextWriter p_StandardOutput, TextWriter p_StandardError)
        {
			bool success = true;
            string commandLine = reconstructCommandLine(p_CommandLineArgs);

			// Returns false for unknown switches or a missing file. A help request returns true
			// with Help set.
			success = switches.ParseCommandLine(commandLine);

            if (success && !switches.Help)
            {
				try
				{
					ChangeWorkingDirectory();
					// Only the file name is passed because ChangeWorkingDirectory has already
					// moved into its folder. Relative step file names then resolve from that
					// folder as well.
					success = UpdateSteps.Load(Path.GetFileName(switches.InputFileName));
					if (success)
					{
						SqlConnection sqlConnection = null;
						success = CreateSQLConnection(out sqlConnection);
						if (success)
						{
							// Subscribed before Execute opens the connection, so warnings from
							// every step are captured.
							sqlConnection.InfoMessage += new SqlInfoMessageEventHandler(sqlConnection_InfoMessage);
							success = UpdateSteps.Execute(sqlConnection);
						}
					}
				}
				finally
				{
					LogMessages();
					LogFile.Close();
				}
            }
            return success;
		}

		private void sqlConnection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			// The prefix test ignores case, and the prefix is cut off before the message is
			// stored. For example, "MGSWARNING:Index rebuilt" is stored as "Index rebuilt".
			if (e.Message.ToLower().StartsWith(c_Warningprefix))
			{
				m_InfoWarnings.Add(e.Message.Substring(c_Warningprefix.Length));
			}
		}

		private void LogMessages()
		{
			foreach (string mess in m_InfoWarnings)
			{
				LogFile.WriteLine(mess);
			}
		}

		private void ChangeWorkingDirectory()
		{
			// This is null or empty when the input path has no folder part, and then the directory
			// is left unchanged.
			string workingDirectory = Path.GetDirectoryName(switches.InputFileName);
			if (!string.IsNullOrEmpty(workingDirectory) && workingDirectory != Environment.CurrentDirectory)
			{
				Environment.CurrentDirectory = workingDirectory;
			}

		}


		private bool CreateSQLConnection(out SqlConnection p_SqlConnection)
        {
			bool success = true;
			string connectionString = switches.SQLConnectionString;

			if (connectionString != null && connectionString != string.Empty)
			{

				// Removes an ODBC-style driver entry, which SqlConnection does not recognise as a
				// keyword.
				connectionString = Regex.Replace(connectionString, "Driver={SQL Server};", "", RegexOptions.IgnoreCase);
                try
                {
					p_SqlConnection = new SqlConnection(connectionString);
				}
                catch (Exception)
                {
					success = false;
					p_SqlConnection = null;
					LogFile.WriteLine(Resources.ErrorReadingConnectionString);
				}

			}
			else
			{
				success = false;
				p_SqlConnection = null;
				LogFile.WriteLine(Resources.ErrorReadingConnectionString);
			}

			return success;
        }


        /// <summary>
        /// Puts a space before each argument. An argument is quoted when it contains a space or tab
        /// after its first character. For example, {"-in", "my file.xml"} gives " -in \"my
        /// file.xml\"".
        /// </summary>
        private static string reconstructCommandLine(string[] commandLineArgs)
        {
            StringBuilder commandLine = new StringBuilder();
            foreach (string arg in commandLineArgs)
            {
                if (arg.IndexOfAny(new char[] { ' ', '\t' }) > 0)
                {
                    commandLine.AppendFormat(" \"{0}\"", arg);
                }
                else
                {
                    commandLine.AppendFormat(" {0}", arg);
                }
            }
            return commandLine.ToString();
        }
    }
}
