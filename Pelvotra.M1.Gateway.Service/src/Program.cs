/*
 * Entry point that runs a TMGateway through the Windows service host.
 */
using System.ServiceProcess;
using mCore;

namespace Pelvotra.M1.Gateway.Service
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new TMGateway());
        }
    }
}
