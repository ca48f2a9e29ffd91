using System;
using System.Linq;
using System.Reflection;

// Runs one library's example: each example is a static class NAMEExample with "static int Run(string[] args)".
public static class Program
{
    public static int Main(string[] args)
    {
        var examples = typeof(Program).Assembly.GetTypes()
            .Where(t => t.Name.EndsWith("Example") && t.GetMethod("Run", BindingFlags.Public | BindingFlags.Static) != null)
            .ToDictionary(t => t.Name.Substring(0, t.Name.Length - "Example".Length).ToLowerInvariant());
        if (args.Length == 0 || !examples.ContainsKey(args[0].ToLowerInvariant()))
        {
            Console.WriteLine("usage: Examples " + string.Join("|", examples.Keys.OrderBy(k => k)) + " [args]");
            return 2;
        }
        return (int)examples[args[0].ToLowerInvariant()].GetMethod("Run").Invoke(null, new object[] { args.Skip(1).ToArray() });
    }
}
