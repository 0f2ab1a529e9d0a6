using System;

namespace GalveTix.DrabeTo
{
	/// <summary>
	/// The program's log, written to standard output. Implements a singleton pattern, so every
	/// class writes to the same log and indentation.
	/// </summary>
	public class LogWriter
	{
		private static LogWriter logWriter;
		private int m_IndentLevel = 0;

		private LogWriter()
		{
		}

		public static LogWriter GetInstance()
		{
			lock (typeof(LogWriter))
			{
				if (logWriter == null)
				{
					logWriter = new LogWriter();
				}
				return logWriter;
			}
		}

		/// <summary>
		/// A line with no arguments is written as it is, so SQL text and server messages keep
		/// their braces.
		/// </summary>
		public void WriteLine(string format, params object[] args)
		{
			string line = (args == null || args.Length == 0) ? format : string.Format(format, args);
			Console.Out.WriteLine(new string('\t', m_IndentLevel) + line);
		}

		public void Indent()
		{
			m_IndentLevel++;
		}

		public void Outdent()
		{
			m_IndentLevel--;
		}

		/// <summary>
		/// Flushes the log; a later run in the same process logs again from no indentation.
		/// </summary>
		public void Close()
		{
			m_IndentLevel = 0;
			Console.Out.Flush();
		}
	}
}
