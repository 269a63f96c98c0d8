using System.ServiceProcess;

namespace Pelvotra.M1.Gateway.WebComm
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new TMWebComm()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
