namespace Caldanix.Agent
{
    /// <summary>
    /// The agent's own version, reported as serviceVersion in the info log.
    /// </summary>
    static class Caldanix
    {
        public const string VERSION = "1.0";
    }
}
