// Stand-in for the remote hosts the code names: what one group of them (passport, wallet API, analytics services) answers, routed by StandInServer.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers
{
    /// <summary>
    /// One group of stood-in hosts. The stand-in server finds every implementation in this assembly
    /// and routes each request whose host name is in Hosts to it.
    /// </summary>
    public interface IStandInService
    {
        IEnumerable<string> Hosts { get; }

        Task HandleAsync(HttpContext context);
    }
}
