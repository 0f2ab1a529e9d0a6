/*
 * Splits a SQL script file into batches at lines that contain only GO, so each batch can run
 * separately. While reading, lines that switch to, or set, either of two default database names
 * are rewritten to use the database name from the command-line switches. Brackets and quotes in
 * that name are escaped.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace GalveTix.DrabeTo
{
    public static class SQLParser
	{
        public static StringCollection SplitFileIntoSQLStatements(string p_FileName)
		{
			StringCollection sqlStatements = new StringCollection();
			// Closed in finally, so the file is released even when a later step throws.
			StreamReader reader = new StreamReader(p_FileName);

			try
			{
				StringBuilder statementBuilder = new StringBuilder();
				string line;

				while ((line = reader.ReadLine()) != null)
				{
					// Test if SQL scrip switches databases: the whole line must be the switch to a default name.
					Match matchGalveTixDBCommand = Regex.Match(line, @"^\s*(USE)\s+(\[GalveTix\]|GalveTix)\s*;?\s*(--.*)?$", RegexOptions.IgnoreCase);
					Match matchFNMPDataWarehouseDBCmd = Regex.Match(line, @"^\s*(USE)\s+(\[FNMPDataWarehouse\]|FNMPDataWarehouse)\s*;?\s*(--.*)?$", RegexOptions.IgnoreCase);
					Match matchGalveTixDBName = Regex.Match(line, @"^\s*SET @valviNiaName = 'GalveTix'\s*;?\s*(--.*)?$", RegexOptions.IgnoreCase);
					Match matchFNMPDataWarehouseDBName = Regex.Match(line, @"^\s*SET @valviNiaName = 'FNMPDataWarehouse'\s*;?\s*(--.*)?$", RegexOptions.IgnoreCase);

					if (matchGalveTixDBCommand.Success || matchFNMPDataWarehouseDBCmd.Success)
					{
						string databaseName = DatabaseUpdateCommandLineSwitches.GetInstance().DatabaseName;
						// Doubling "]" keeps the name inside the bracketed identifier, so a]b
						// becomes [a]]b].
						line = "USE [" + databaseName.Replace("]", "]]") + "];";
						statementBuilder.AppendLine(line);
					}
					else
					{
						if (matchGalveTixDBName.Success || matchFNMPDataWarehouseDBName.Success)
						{
							//Replace the default database name by the one specified by the user.
							string databaseName = DatabaseUpdateCommandLineSwitches.GetInstance().DatabaseName;
							// Single quotes are doubled to keep the name inside the literal, and a
							// null name becomes an empty string.
							line = "SET @valviNiaName = '" + (databaseName ?? string.Empty).Replace("'", "''") + "'";
							statementBuilder.AppendLine(line);
						}
						else
						{
							// GO is matched case-insensitively after trimming. For example, "  go
							// " ends a batch, but "GO 5" and "GO -- x" do not.
							if (line.ToUpper().Trim() != "GO")
							{
								statementBuilder.AppendLine(line);
							}
							else
							{
								// Blank-line-only text still counts as a batch.
								if (statementBuilder.ToString() != string.Empty)
								{
									sqlStatements.Add(statementBuilder.ToString());
								}
								statementBuilder = new StringBuilder();
							}
						}
					}
				}
				// Keeps the final batch when the file does not end with GO.
				if (statementBuilder.ToString() != string.Empty)
				{
					sqlStatements.Add(statementBuilder.ToString());
				}
			}
			finally
			{
			reader.Close();
			}
			return sqlStatements;
		}
	}
}
