// The phone host's entry (stands in for the phone): starts the app and takes the phone's input as lines from standard input or a file.
using System;
using System.IO;

namespace PhoneHost
{
    /// <summary>
    /// The phone's part (README, "Starting the app"): starts the app through Phone, prints the page shown, then takes the
    /// phone's input as lines from standard input or from the file given as argument, printing the page after each.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var script = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
            var phone = new Phone(Console.Out);
            try
            {
                phone.Launch();
            }
            catch (Exception e)
            {
                Console.WriteLine("The app didn't start: " + (e.InnerException ?? e));
                return 1;
            }
            phone.PrintPage();
            using (var input = args.Length > 0 ? File.OpenText(script) : Console.In)
            {
                string line;
                while (phone.IsRunning && (line = input.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                        continue;
                    Console.WriteLine("> " + line.Trim());
                    phone.Run(line);
                }
            }
            return 0;
        }
    }
}
