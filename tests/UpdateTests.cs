using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using GalveTix.DrabeTo.Properties;
using Xunit;

namespace GalveTix.DrabeTo.Tests
{
	/// <summary>
	/// Updates through the SQL Server stand-in, which the README's test command starts.
	/// </summary>
	public class UpdateTests
	{
		/// <summary>
		/// Passes every switch that a SQL-authenticated run needs; the default password is the one
		/// Runner.MariaDb also connects with.
		/// </summary>
		private static bool Update(out string log, string steps, string database, string password = "drabeto")
		{
			return Runner.Execute(out log, "-file", steps, "-server", "localhost", "-database", database, "-auth", "SQL", "-user", "drabeto", "-password", password);
		}

		private static long TableCount(string database)
		{
			// The database name goes in as @db, so names with spaces need no quoting.
			return Convert.ToInt64(Runner.MariaDb("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @db", database));
		}

		[Fact]
		public void UpdateRunsStepsInOrderIntoNamedDatabase()
		{
			Runner.MariaDb("DROP DATABASE IF EXISTS `DrabeTo Example`");
			// The steps file is passed by a path relative to the working directory.
			string relativeSteps = Path.GetRelativePath(Environment.CurrentDirectory, Runner.Example);
			// The log is the assertion message, so a failure shows what the updater wrote.
			Assert.True(Update(out string log, relativeSteps, "DrabeTo Example"), log);

			int first = log.IndexOf(string.Format(Resources.RunningFileStep, "1 create database.sql"));
			int second = log.IndexOf(string.Format(Resources.RunningFileStep, "2 add customers.sql"));
			int third = log.IndexOf(string.Format(Resources.RunningFileStep, "3 add orders.sql"));
			Assert.True(0 < first && first < second && second < third, log);
			Assert.Contains(string.Format(Resources.UpdateFinished, "GalveTix"), log);
			Assert.Equal(2L, Convert.ToInt64(Runner.MariaDb("SELECT COUNT(*) FROM `DrabeTo Example`.`Order`")));
		}

		[Fact]
		public void FailingBatchStopsTheUpdate()
		{
			Runner.MariaDb("DROP DATABASE IF EXISTS `drabeto fail`");
			Runner.MariaDb("CREATE DATABASE `drabeto fail`");
			// The elements are listed 3, 2, 1, but steps run by number. So a.sql runs first, b.sql
			// fails in its second batch, and c.sql never runs.
			string steps = Runner.StepsFile("<SQL stepnumber=\"3\" filename=\"c.sql\"/><SQL stepnumber=\"2\" filename=\"b.sql\"/><SQL stepnumber=\"1\" filename=\"a.sql\"/>",
				"a.sql", "USE GalveTix\nGO\nCREATE TABLE t1 (a INT);\n",
				"b.sql", "USE GalveTix\nGO\nCREATE TABLE {bad;\nGO\nCREATE TABLE t2 (a INT);\n",
				"c.sql", "USE GalveTix\nGO\nCREATE TABLE t3 (a INT);\n");

			Assert.False(Update(out string log, steps, "drabeto fail"));
			Assert.Contains(string.Format(Resources.FileStepError, "b.sql"), log);
			Assert.Contains("near '{bad'", log);
			Assert.Contains(Resources.SQLStatement, log);
			Assert.Contains("CREATE TABLE {bad;", log);
			Assert.DoesNotContain(string.Format(Resources.RunningFileStep, "c.sql"), log);
			Assert.Contains(string.Format(Resources.UpdateFailed, "Test"), log);
			// Only t1 from a.sql exists: t2 comes after the failing batch in b.sql, and c.sql
			// never ran.
			Assert.Equal(1L, TableCount("drabeto fail"));
		}

		[Fact]
		public void ServerWarningsAreLoggedAtTheEnd()
		{
			Runner.MariaDb("CREATE DATABASE IF NOT EXISTS drabeto_warn");
			string steps = Runner.StepsFile("<SQL stepnumber=\"1\" filename=\"w.sql\"/>",
				"w.sql", "USE GalveTix\nGO\nSIGNAL SQLSTATE '01000' SET MESSAGE_TEXT = 'MGSWarning:check the totals';\nGO\nSIGNAL SQLSTATE '01000' SET MESSAGE_TEXT = 'a plain note';\n");

			Assert.True(Update(out string log, steps, "drabeto_warn"), log);
			// Only the message with the MGSWarning prefix is logged, without that prefix, as the
			// last line after the finish message.
			Assert.EndsWith(string.Format(Resources.UpdateFinished, "Test") + Environment.NewLine + "check the totals" + Environment.NewLine, log);
			Assert.DoesNotContain("a plain note", log);
		}

		[Fact]
		public void DuplicateStepNumberRunsNothing()
		{
			string steps = Runner.StepsFile("<SQL stepnumber=\"1\" filename=\"a.sql\"/><SQL stepnumber=\"1\" filename=\"b.sql\"/>",
				"a.sql", "CREATE DATABASE drabeto_duplicate;\n", "b.sql", "CREATE DATABASE drabeto_duplicate;\n");

			Assert.False(Update(out string log, steps, "drabeto_duplicate"));
			// The log holds just the one failure line, so no script ran.
			Assert.Equal(string.Format(Resources.FailureAddingUpdateStep, "b.sql") + Environment.NewLine, log);
		}

		[Fact]
		public void WrongPasswordEndsInTheLoginError()
		{
			// The login error is not turned into a false result; it reaches the test as
			// SqlException carrying MariaDB's message.
			SqlException error = Assert.Throws<SqlException>(() => Update(out string log, Runner.Example, "drabeto_login", "wrong"));
			Assert.Contains("Access denied", error.Message);
		}

		[Fact]
		public void StepsFileNeedsWholeStepNumbers()
		{
			string steps = Runner.StepsFile("<SQL stepnumber=\"one\" filename=\"a.sql\"/>");
			// The step number "one" is not a whole number, so Load throws FormatException.
			Assert.Throws<FormatException>(() => new UpdateStepCollection().Load(steps));
		}

		[Fact]
		public void ScriptIsSplitOnGoAndRetargeted()
		{
			// The name holds both ] and ' so that the expected batches show how each is escaped.
			DatabaseUpdateCommandLineSwitches.GetInstance().DatabaseName = "Cust]o'mer";
			string script = Path.Combine(Path.GetTempPath(), "drabeto parser " + Guid.NewGuid() + ".sql");
			File.WriteAllText(script, "use GalveTix\nUSE GalveTixArchive\n-- SET @valviNiaName = 'GalveTix'\nSELECT 1;\n go \nUSE [FNMPDataWarehouse]\nSET @valviNiaName = 'GalveTix'\nGOTO done\nGo\n");

			StringCollection batches = SQLParser.SplitFileIntoSQLStatements(script);
			string n = Environment.NewLine;
			// A line holding only GO, in any case and with spaces around it, ends a batch, while
			// GOTO does not. USE GalveTix and USE [FNMPDataWarehouse] become USE of the bracketed
			// name with ] doubled and a semicolon added. GalveTixArchive and comment lines stay as
			// they are. The @valviNiaName literal takes the name with ' doubled, and each kept
			// line ends in Environment.NewLine.
			Assert.Equal(new[] { "USE [Cust]]o'mer];" + n + "USE GalveTixArchive" + n + "-- SET @valviNiaName = 'GalveTix'" + n + "SELECT 1;" + n, "USE [Cust]]o'mer];" + n + "SET @valviNiaName = 'Cust]o''mer'" + n + "GOTO done" + n }, batches.Cast<string>());
		}
	}
}
