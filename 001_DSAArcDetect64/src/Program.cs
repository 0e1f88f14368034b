/*
 * Console entry point that checks the process can run detection and then dispatches on the
 * arguments. It exits early unless running as Administrator in a 64-bit process. It reads an
 * optional data URI from args[1] and an OEM name from args[2]. It runs VerboseOutput or JsonOutput
 * when args[0] is "verbose" or "json", ignoring case, and otherwise prints usage.
 */
using DSAArcDetect64.Output;
using System;
using System.Security.Principal;
using System.Text;

namespace DSAArcDetect64
{
    class Program
    {
        private static StringBuilder _outputBuilder = new StringBuilder();

        static void Main(string[] args)
        {
            // Confirm this is running with elevated rights. Required for accessing some devices
            // and registry entries.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    Console.WriteLine("Please run as Administrator.");
                    return;
                }
            }

            if (!Environment.Is64BitProcess)
            {
                Console.WriteLine("Not running as a 64-bit process.");
                return;
            }

            // Optional data URI
            Uri dataUri = null;
            // An unparsable URI is reported but not fatal. Detection continues with a null
            // DataUri, which skips the download cache.
            if (null != args && args.Length > 1)
            {
                try
                {
                    dataUri = new Uri(args[1]);
                }
                catch
                {
                    Console.WriteLine($"{args[1]} is not a valid URI.");
                }
            }

            string oemName = null;
            if (null != args && args.Length > 2)
            {
                oemName = args[2];
            }

            // Arguments are positional, so an OEM name can only be given after a data URI
            // argument.
            if (null != args && args.Length > 0 &&
                0 == string.Compare(args[0], "verbose", true))
            {
                new VerboseOutput(dataUri, oemName).RunDetection();
                return;
            }

            if (null != args && args.Length > 0 &&
                0 == string.Compare(args[0], "json", true))
            {
                new JsonOutput(dataUri, oemName).RunDetection();
                return;
            }

            Console.WriteLine("Usage [verbose|json] [data uri]");
        }
    }
}
