/*
 * Declares the WCF contract that lists server component status entries, updates one, and reads the
 * server's time zone information as a string.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IServerComponentService
    {
        [OperationContract]
        IList<ServerComponent> GetServerComponentStatus();

        [OperationContract]
        void UpdateServerComponentStatus(ServerComponent svc);

        [OperationContract]
        string GetServerTimeZoneInfo();
    }
}
