/*
 * The entry point runs the database update and maps the result to an exit code: 0 for success, and
 * 1 for failure or an uncaught exception. For an exception, the message and stack trace go to
 * standard output.
 */
using System;

namespace GalveTix.DrabeTo
{
    class Program
    {
        static int Main(string[] args)
        {
            bool success;

            try
			{
				DatabaseUpdater updater = new DatabaseUpdater();
                success = updater.Execute(args, Console.Out, Console.Error);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return (success) ? 0 : 1;
        }
    }
}
