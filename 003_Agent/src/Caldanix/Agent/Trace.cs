using System.Diagnostics;

namespace Caldanix.Agent
{
    static class Trace
    {
        public static void WriteLine(string str)
        {
            #if DEBUG
            Debug.WriteLine(str);
            #endif
        }
    }
}
