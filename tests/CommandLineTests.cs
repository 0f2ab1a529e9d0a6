/*
 * Checks the command-line handling. Help and its aliases print usage, an unknown switch or a
 * missing input file fails and prints the usage text, and the connection string follows the
 * authentication type. The attribute-driven parser fills any settings object and rejects bad int
 * and enum values.
 */
using System;
using System.IO;
using GalveTix.DrabeTo.Properties;
using Xunit;

namespace GalveTix.DrabeTo.Tests
{
	public enum Mode { First, Second }

	/// <summary>
	/// Has one property of each type that CreateCommandSwitchHandlers knows: string, int, enum and
	/// bool.
	/// </summary>
	public class Settings
	{
		/// <summary>
		/// The fourth argument, n, is an alias, so the parser test's -n fills Name.
		/// </summary>
		[CommandLineSwitch("name", "The name", true, "n")]
		public string Name { get; set; }

		[CommandLineSwitch("count", "The count", true)]
		public int Count { get; set; }

		[CommandLineSwitch("mode", "The mode", true)]
		public Mode Mode { get; set; }

		/// <summary>
		/// Flag's third argument is false, and the parser test expects that to keep -flag out of
		/// Usage.
		/// </summary>
		[CommandLineSwitch("flag", "A flag", false)]
		public bool Flag { get; set; }
	}

	public class CommandLineTests
	{
		[Fact]
		public void HelpPrintsUsage()
		{
			Assert.True(Runner.Execute(out string log, "-help"));
			Assert.Contains(Resources.CommandLineFormat, log);
			Assert.Contains(Resources.CommandLineOptionsLabel, log);
			Assert.Contains("-file       <name> \t" + Resources.InputFileNameSwitchDescription, log);
			Assert.Contains("-?          \t\t * Alias for \"-help\" switch", log);
		}

		[Fact]
		public void AliasesAndEmptyCommandLineShowUsage()
		{
			// Both alias spellings and an empty argument list show usage and still return true.
			foreach (string[] args in new[] { new[] { "/?" }, new[] { "--H" }, new string[0] })
			{
				Assert.True(Runner.Execute(out string log, args));
				Assert.Contains(Resources.CommandLineFormat, log);
			}
		}

		[Fact]
		public void UnknownSwitchFails()
		{
			Assert.False(Runner.Execute(out string log, "-bogus"));
			Assert.StartsWith(Resources.MsgCommandLineError, log);
			Assert.Contains(Resources.CommandLineFormat, log);
		}

		[Fact]
		public void MissingInputFileFails()
		{
			string missing = Path.Combine(Path.GetTempPath(), "no such steps.xml");
			Assert.False(Runner.Execute(out string log, "-file", missing));
			Assert.StartsWith(string.Format(Resources.MsgFileDoesNotExist, missing), log);
			Assert.Contains(Resources.CommandLineFormat, log);
		}

		[Fact]
		public void ConnectionStringFollowsAuthentication()
		{
			DatabaseUpdateCommandLineSwitches switches = DatabaseUpdateCommandLineSwitches.GetInstance();
			switches.SQLServerName = "db1";
			switches.SQLUserName = "sa";
			switches.SQLUserPassword = "secret";
			switches.SQLAuthenticationType = "WindowsNT";
			// Windows authentication leaves out the user and password, SQL authentication adds
			// both, and a null password drops the Password key alone.
			Assert.Equal("Server=db1;Pooling=false;Database=master;Trusted_Connection=yes;", switches.SQLConnectionString);
			switches.SQLAuthenticationType = "SQL";
			Assert.Equal("Server=db1;Pooling=false;Database=master;User ID=sa;Password=secret;", switches.SQLConnectionString);
			switches.SQLUserPassword = null;
			Assert.Equal("Server=db1;Pooling=false;Database=master;User ID=sa;", switches.SQLConnectionString);
		}

		[Fact]
		public void ParserFillsAnySettingsObject()
		{
			CommandLineSwitchAttribute.ResourceManager = null;
			Settings settings = new Settings();
			CommandLineParser parser = new CommandLineParser(settings);
			// --MODE with the value second checks that switch names and enum values are not
			// case-sensitive; -other names no switch, so it is left for UnmatchedSwitches.
			parser.Parse(" -count 5 -n \"My Db\" --MODE second -other", false);

			Assert.Equal(5, settings.Count);
			Assert.Equal("My Db", settings.Name);
			Assert.Equal(Mode.Second, settings.Mode);
			Assert.False(settings.Flag);
			Assert.Equal(new[] { "-other" }, parser.UnmatchedSwitches);
			Assert.Contains("-count      Integer \tThe count", parser.Usage);
			Assert.DoesNotContain("-flag", parser.Usage);
			// Options lists every switch with its value, while ExplicitOptions lists only those
			// named on the command line.
			Assert.Contains("flag       False", parser.Options);
			Assert.DoesNotContain("flag", parser.ExplicitOptions);
			Assert.Contains("name       My Db", parser.ExplicitOptions);
		}

		[Fact]
		public void BadIntOrEnumValueThrows()
		{
			CommandLineSwitchAttribute.ResourceManager = null;
			// A trailing letter after the integer and an enum member that does not exist both
			// throw SwitchParsingException.
			Assert.Throws<SwitchParsingException>(() => new CommandLineParser(new Settings()).Parse(" -count 5x", false));
			Assert.Throws<SwitchParsingException>(() => new CommandLineParser(new Settings()).Parse(" -mode Third", false));
		}
	}
}
