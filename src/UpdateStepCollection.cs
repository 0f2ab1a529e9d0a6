/*
 * Loads update steps from an XML file and runs them in step-number order on one connection. Load
 * reads the product name from the root UpdateSteps element and creates one UpdateStep for each SQL
 * child. It stops at the first step that fails to load or repeats a step number. Execute opens the
 * connection, runs steps until one fails, closes the connection in every case, and then logs
 * whether the update finished or failed.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Xml;
using GalveTix.DrabeTo.Properties;

namespace GalveTix.DrabeTo
{
    public class UpdateStepCollection
	{
        /// <summary>
        /// Keyed by step number, so iterating Values yields the steps in ascending order whatever
        /// their order in the file.
        /// </summary>
        private SortedList updateSteps;
		public UpdateStepCollection()
		{
			updateSteps = new SortedList();
		}

		LogWriter LogFile = LogWriter.GetInstance();
		private string m_ProductName;
		public string ProductName
		{ 
			get { return m_ProductName; }
			set { m_ProductName = value; }
		}

		private bool Add(UpdateStep p_UpdateStep)
		{
			//add a step to the list of UpdateSteps
			if (updateSteps.ContainsKey(p_UpdateStep.StepNumber))
			{
				LogFile.WriteLine(Resources.FailureAddingUpdateStep, p_UpdateStep.StepName);
				return false;
			}
			else
			{
				updateSteps.Add(p_UpdateStep.StepNumber, p_UpdateStep);
			return true;
		}
		}

		public bool Load(string p_XMLFileName)
		{
			//Loads all the update steps into the collection
			XmlDocument doc = LoadXMLFile(p_XMLFileName);
			XmlNode productNameNode = doc.SelectSingleNode("UpdateSteps");
			// A missing root element or productname attribute makes this throw instead of
			// returning false.
			ProductName = productNameNode.Attributes.GetNamedItem("productname").Value;
			return ParseXMLForUpdateSteps(doc);
		}

		public bool Execute(SqlConnection p_SqlConnection)
		{
			//execute all the update steps is the collection.
			bool success = true;
			LogFile.WriteLine(Resources.UpdateStart, ProductName, DateTime.Now.ToString());
			LogFile.WriteLine("");
			try
			{
				p_SqlConnection.Open();
				// Steps numbered 3, 1, 2 in the file run as 1, 2, 3.
				foreach (UpdateStep u in updateSteps.Values)
				{
					if (!u.Execute(p_SqlConnection))
					{
						success = false;
						break;
                    }
				}
			}
			finally
			{
			// Closed in finally, so the connection is released even when a step throws.
			p_SqlConnection.Close();
			}
			if (success)
				LogFile.WriteLine(Resources.UpdateFinished, ProductName);
			else
				LogFile.WriteLine(Resources.UpdateFailed, ProductName);
			return success;
		}

		private void KillExistingConnectionsToDatabase(SqlConnection p_SqlConnection)
		{
			LogFile.WriteLine(Resources.CheckingForExistingConnections);
			// The name is read before switching to master, because afterwards Database would
			// report master.
			string DatabaseName = p_SqlConnection.Database;
			SqlCommand command = new SqlCommand();
			command.Connection = p_SqlConnection;
			command.CommandText = "use master";
			command.ExecuteNonQuery();
			command.CommandText =
			"select spid, hostname, loginame from dbo.sysprocesses where db_name(dbid) = @databaseName";
			command.Parameters.AddWithValue("@databaseName", DatabaseName);
			SqlDataReader reader = command.ExecuteReader();
			Hashtable processes = new Hashtable();
			while (reader.Read())
			{
				// Maps each session id to a log line built from its id, host and login.
				processes.Add(reader["spid"].ToString(), string.Format(Resources.ExistingConnectionDetail
					, reader["spid"].ToString().Trim()
					, reader["hostname"].ToString().Trim()
					, reader["loginame"].ToString().Trim()));
			}
			reader.Close();
			command.Parameters.Clear();
			LogFile.WriteLine(Resources.FoundConnectionCount, processes.Count);
			foreach (DictionaryEntry process in processes)
			{
				LogFile.WriteLine(Resources.KillConnection, process.Value);
				command.CommandText = "kill " + process.Key;
				command.ExecuteNonQuery();
			}
			LogFile.WriteLine("");
			// Switches back to the original database, with "]" doubled to keep the name inside the
			// brackets.
			command.CommandText = "use [" + DatabaseName.Replace("]", "]]") + "]";
			command.ExecuteNonQuery();
		}

        private bool ParseXMLForUpdateSteps(XmlDocument xmlDoc)
        {
			bool success = true;
			// Reads only the SQL elements directly under the root UpdateSteps element.
			XmlNodeList stepNodes = xmlDoc.SelectNodes("UpdateSteps/SQL");
            foreach (XmlNode stepNode in stepNodes)
            {
				success = CreateUpdateStep(stepNode);
				if (!success)
					break;
			}
			return success;
		}

		private bool CreateUpdateStep(XmlNode stepNode)
		{
			bool success = true;
			UpdateStep updateStep = new UpdateStep();
			success = updateStep.LoadUpdateStep(stepNode);
			if (success)
				success = this.Add(updateStep);
			return success;
		}

		private static XmlDocument LoadXMLFile(string p_FileName)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null; // prevents external entities and schemas from being resolved
			xmlDoc.Load(p_FileName);
			return xmlDoc;
		}

    }
}
