using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Endpoint behavior the TM*Service clients (WCFDataProvider.cs) add to their endpoint: it puts a
    /// FillHeaderessageInspector on the client runtime, so that every request carries the logged user's
    /// authentication header and the client's user agent.
    /// </summary>
    public class FillHeaderEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            clientRuntime.MessageInspectors.Add(new FillHeaderessageInspector(string.Concat(name.Name, "/", name.Version)));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
