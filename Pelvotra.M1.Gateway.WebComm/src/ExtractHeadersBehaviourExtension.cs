/*
 * Registers as a WCF behavior extension in configuration and, acting as a service behavior,
 * attaches a new MessageInspector to the dispatch runtime of each endpoint on the host's channel
 * dispatchers.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Pelvotra.M1.Gateway.WebComm
{
	/// <summary>
	/// This class is used to wire up a custom service behavior that adds a
	/// MessageInspector to every endpoint dispatcher of the service host.
	/// </summary>
	public class ExtractHeadersBehaviourExtension : BehaviorExtensionElement, IServiceBehavior
	{

		#region BehaviorExtensionElement implementation
		public override Type BehaviorType
		{
			get { return typeof(ExtractHeadersBehaviourExtension); }
		}

		/// <summary>
		/// The configuration element is itself the behavior, so the same instance is returned.
		/// </summary>
		protected override object CreateBehavior()
		{
			return this;
		}
		#endregion

		#region IServiceBehavior Implementation

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			for (int i = 0; i < serviceHostBase.ChannelDispatchers.Count; i++)
			{
				// Entries that are not ChannelDispatcher instances are skipped.
				ChannelDispatcher dispatcher = serviceHostBase.ChannelDispatchers[i] as ChannelDispatcher;
				if (dispatcher != null)
				{
					foreach (EndpointDispatcher ed in dispatcher.Endpoints)
					{
						// Each endpoint gets its own inspector instance, but the inspector keeps
						// its logging state in static fields, so that state is shared across
						// endpoints.
						var messageInspector = new MessageInspector();
						ed.DispatchRuntime.MessageInspectors.Add(messageInspector);
					}
				}
			}
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}

        #endregion
    }
}
