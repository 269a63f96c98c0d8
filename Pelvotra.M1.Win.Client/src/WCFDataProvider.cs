/*
 * Adds per-request HTTP headers for the logged-in user and picks the binding that the Windows
 * client's service proxies use. FillHeaderessageInspector runs before each outgoing message and
 * writes an authentication header and a user-agent header, keeping any value already present.
 * TMBasicHttpBinding.Create chooses transport security from the scheme of
 * StaticFields.HostAddress, and each TM client subclass takes a binding and address and adds a
 * FillHeaderEndpointBehavior to its endpoint in its constructor. LoggedUser is read on every send,
 * so logging in or out changes the next request's header without rebuilding any client.
 */
using System;
using System.ServiceModel.Channels;
using System.Security.Authentication;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Windows.Data;
using System.Windows.Controls;

using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Win.Client.TMSecurityService;
using Pelvotra.M1.Win.Client.MiveRio;

using Pelvotra.M1.Security;
using System.ServiceModel;

namespace Pelvotra.M1.Win.Client
{
    public class FillHeaderessageInspector : IClientMessageInspector
    {
        private const string AUTHENTICATION_HTTP_HEADER = "authentication";
        private const string USER_AGENT_HTTP_HEADER = "user-agent";

        /// <summary>
        /// Fixed at construction and written only into requests that do not already carry a
        /// user-agent header.
        /// </summary>
        private string m_userAgent;

        public FillHeaderessageInspector(string userAgent)
        {
            m_userAgent = userAgent;
        }

        #region IClientMessageInspector Members
        /// <summary>
        /// Replies pass through unchanged; BeforeSendRequest returns null, so there is no
        /// correlation state to act on here.
        /// </summary>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>
        /// There are two paths. If the message already has an HTTP request property, each header is
        /// filled only where it is empty. Otherwise a new property is built with both headers and
        /// attached to the message.
        /// </summary>
        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            HttpRequestMessageProperty httpRequestMessage;
            object httpRequestMessageObject;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out  httpRequestMessageObject))
            {
                httpRequestMessage = httpRequestMessageObject as HttpRequestMessageProperty;
                // The header is set only when none is present and a user is logged in; with a null
                // LoggedUser the request goes out without an authentication header.
                if (string.IsNullOrEmpty(httpRequestMessage.Headers[AUTHENTICATION_HTTP_HEADER]) && StaticFields.LoggedUser != null)
                {
                    // User_ID, Username and Session are joined with underscores. For example,
                    // User_ID 42, Username "u1" and Session "s9" give "42_u1_s9".
                    string header = string.Concat(StaticFields.LoggedUser.User_ID, "_", StaticFields.LoggedUser.Username, "_", StaticFields.LoggedUser.Session);
                    httpRequestMessage.Headers[AUTHENTICATION_HTTP_HEADER] = header;
                }
                if (string.IsNullOrEmpty(httpRequestMessage.Headers[USER_AGENT_HTTP_HEADER]))
                {
                    httpRequestMessage.Headers[USER_AGENT_HTTP_HEADER] = m_userAgent;
                }
            }
            else
            {
                // No HTTP property exists yet, so a fresh one is created to carry both headers for
                // this request only.
                httpRequestMessage = new HttpRequestMessageProperty();
                if (StaticFields.LoggedUser != null)
                {
                    string header = string.Concat(
                        StaticFields.LoggedUser.User_ID,
                        "_",
                        StaticFields.LoggedUser.Username,
                        "_",
                        StaticFields.LoggedUser.Session);
                    httpRequestMessage.Headers.Add(AUTHENTICATION_HTTP_HEADER, header);
                }

                // The user-agent header is added without a check here because the new property
                // starts with no headers of its own.
                httpRequestMessage.Headers.Add(USER_AGENT_HTTP_HEADER, m_userAgent);

                // Registering under HttpRequestMessageProperty.Name is what lets the HTTP
                // transport find these headers when it builds the outgoing request.
                request.Properties.Add(HttpRequestMessageProperty.Name, httpRequestMessage);
            }
            return null;
        }
        #endregion       
    }

    class TMBasicHttpBinding : BasicHttpBinding
    {
        public static bool IsHttps()
        {
            if (!string.IsNullOrEmpty(StaticFields.HostAddress) && StaticFields.HostAddress.StartsWith("https://"))
                return true;

            return false;
        }

        /// <summary>
        /// Returns a plain BasicHttpBinding rather than a TMBasicHttpBinding. Transport mode is
        /// needed for https addresses because a binding with no security rejects the https scheme
        /// when the channel is created.
        /// </summary>
        public static BasicHttpBinding Create()
        {
            if (IsHttps())
            {
                return new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            }
            else
            {
                return new BasicHttpBinding();
            }
        }
    }

    /// <summary>
    /// Wraps the generated device client so the header behavior is attached as part of
    /// construction. Each TM client class below repeats this pattern over its own generated base
    /// class.
    /// </summary>
    class TMDeviceServiceClient : DeviceServiceClient
    {
        public TMDeviceServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            // The behavior is added here, before any operation opens the channel, so it is already
            // in place for the first request.
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMUserServiceClient : UserServiceClient
    {
        public TMUserServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMAssetService : AssetServiceClient
    {
        public TMAssetService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMAssetGroupService : AssetGroupServiceClient
    {
        public TMAssetGroupService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMVehicleService : VehicleServiceClient
    {
        public TMVehicleService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMPersonnelService : PersonnelServiceClient
    {
        public TMPersonnelService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMOtherService : OtherServiceClient
    {
        public TMOtherService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMRL_Asset_Device : RL_Asset_DeviceClient
    {
        public TMRL_Asset_Device(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMFuelRecordService : FuelRecordServiceClient
    {
        public TMFuelRecordService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMLicenseService : LicenseServiceClient
    {
        public TMLicenseService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMDeviceGroupService : DeviceGroupServiceClient
    {
        public TMDeviceGroupService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMLocationReportService : LocationReportServiceClient
    {
        public TMLocationReportService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMRL_Modem_Device_Service : RL_Modem_Device_ServiceClient
    {
        public TMRL_Modem_Device_Service(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMSystemService : SystemServiceClient
    {
        public TMSystemService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    /// <summary>
    /// The zone client works the same way: any call made through it carries the same authentication
    /// and user-agent headers as the other clients.
    /// </summary>
    class TMZoneService : ZoneServiceClient
    {
        public TMZoneService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMCustomLandmark : CustomLandmarkClient
    {
        public TMCustomLandmark(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMServerComponentService : ServerComponentServiceClient
    {
        public TMServerComponentService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMAPNService : APNServiceClient
    {
        public TMAPNService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    class TMMsgService : MsgServiceClient
    {
        public TMMsgService(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }

    /// <summary>
    /// Any binding is accepted. Passing the one from TMBasicHttpBinding.Create keeps the security
    /// mode matched to the HostAddress scheme.
    /// </summary>
    class TMDeviceAnalogFuelSetup : DeviceAnalogFuelSetupClient
    {
        public TMDeviceAnalogFuelSetup(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            Endpoint.Behaviors.Add(new FillHeaderEndpointBehavior());
        }
    }
}
