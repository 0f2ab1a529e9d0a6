using System;
using System.IO;
using GalveTix.DrabeTo;
using MySqlConnector;
using Xunit;

// The switches object is a singleton and the log goes to the console: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalveTix.DrabeTo.Tests
{
	/// <summary>
	/// Runs the program's own DatabaseUpdater with arguments as a user types them, and reads back
	/// what it logged.
	/// </summary>
	static class Runner
	{
		public static bool Execute(out string log, params string[] args)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				return new DatabaseUpdater().Execute(args, Console.Out, Console.Error);
			}
			finally
			{
				Console.SetOut(console);
				log = output.ToString();
			}
		}

		/// <summary>Writes a steps file with the given SQL elements and scripts into a new folder.</summary>
		public static string StepsFile(string sqlElements, params string[] scriptNamesAndTexts)
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "drabeto " + Guid.NewGuid())).FullName;
			for (int i = 0; i < scriptNamesAndTexts.Length; i += 2)
			{
				File.WriteAllText(Path.Combine(folder, scriptNamesAndTexts[i]), scriptNamesAndTexts[i + 1]);
			}
			string steps = Path.Combine(folder, "steps.xml");
			File.WriteAllText(steps, "<UpdateSteps productname=\"Test\">" + sqlElements + "</UpdateSteps>");
			return steps;
		}

		public static string Example
		{
			get
			{
				DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
				while (!File.Exists(Path.Combine(folder.FullName, "example", "steps.xml")))
				{
					folder = folder.Parent;
				}
				return Path.Combine(folder.FullName, "example", "steps.xml");
			}
		}

		/// <summary>Runs SQL on the MariaDB behind the stand-in, with @db as its one parameter.</summary>
		public static object MariaDb(string sql, string database = null)
		{
			using (MySqlConnection connection = new MySqlConnection("Server=localhost;User ID=drabeto;Password=drabeto"))
			{
				connection.Open();
				MySqlCommand command = new MySqlCommand(sql, connection);
				command.Parameters.AddWithValue("@db", database);
				return command.ExecuteScalar();
			}
		}
	}
}
