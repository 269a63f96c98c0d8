using System.ServiceProcess;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    static class Program
    {
        /// <summary>
        /// Runs the GPRS server as a service (mono-service on Linux).
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new TMGprs());
        }
    }
}
