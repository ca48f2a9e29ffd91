using System;

namespace PhoneHost
{
    /// <summary>The phone's part: see README ("Starting the app").</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("PhoneHost: the start is not joined yet.");
            return 1;
        }
    }
}
