/*
 * One update step that runs a SQL script file. The constructor reads the file name and step number
 * from an XML node's attributes. Execute splits the file into batches and runs them in order on
 * the given open connection. It stops at the first SQL error, after logging the message, the stack
 * trace and the failing statement.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Xml;
using GalveTix.DrabeTo.Properties;

namespace GalveTix.DrabeTo
{
    public class FileStep
    {
		LogWriter LogFile = LogWriter.GetInstance();
		public FileStep(XmlNode p_XmlNode)
		{
			// A missing attribute makes GetNamedItem return null, so construction throws.
			FileName = p_XmlNode.Attributes.GetNamedItem("filename").Value;
			StepNumber = Convert.ToInt32(p_XmlNode.Attributes.GetNamedItem("stepnumber").Value);
			
		}

		public string FileName{get;set;}

		public int StepNumber{get;set;}

		public bool Execute(SqlConnection p_SqlConnection)
		{
			//Execute the file contained in this step.
			bool success = true;

			StringCollection sqlStatements = SQLParser.SplitFileIntoSQLStatements(FileName);
			LogFile.WriteLine(Resources.RunningFileStep, FileName);

			foreach (string sql in sqlStatements)
			{
				SqlCommand sqlCommand = new SqlCommand(sql, p_SqlConnection);
				// A timeout of zero means no time limit, so long scripts are not cut off.
				sqlCommand.CommandTimeout = 0;                
				try
				{
					// Only SqlException is caught here. Other exceptions propagate to the caller.
					sqlCommand.ExecuteNonQuery();
				}
				catch (SqlException sqlEx)
				{
					LogFile.Indent();
					LogFile.WriteLine("");
					LogFile.WriteLine(Resources.FileStepError, FileName);
					LogFile.WriteLine(sqlEx.Message);
					LogFile.WriteLine("");
					LogFile.WriteLine(Resources.StackTrace);
					LogFile.WriteLine("");
					LogFile.WriteLine(sqlEx.StackTrace);
					LogFile.WriteLine("");
					LogFile.WriteLine(Resources.SQLStatement);
					LogFile.WriteLine("");
					LogFile.WriteLine(sql);
					LogFile.WriteLine("");
					LogFile.Outdent();
					success = false;
					// The remaining batches are skipped once one fails.
					break;
				}
			}
			LogFile.WriteLine(string.Empty);

			//Return success
			return success;
		}
	}
}
