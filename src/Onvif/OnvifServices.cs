using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;

using ALDEREL.PTZ.Core.Onvif.WsSecurity;
using ALDEREL.PTZ.Core.OnvifDeviceManagementServiceReference;
using ALDEREL.PTZ.Core.OnvifImagingServiceReference;
using ALDEREL.PTZ.Core.OnvifMediaServiceReference;
using ALDEREL.PTZ.Core.OnvifPtzServiceReference;

namespace ALDEREL.PTZ.Core.Onvif
{
    /// <summary>
    /// Builds the ONVIF service clients: SOAP 1.2 over HTTP, with a WS-Security password digest
    /// when a user is given.
    /// </summary>
    public static class OnvifServices
    {
        /// <summary>
        /// The same 10 seconds applies to sending and receiving on every client.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public static DeviceClient GetOnvifDeviceClient(string ip, int port, string user, string pwd)
        {
            // The device service is reached at the fixed /onvif/device_service path. Its digest
            // uses a time offset of 0, while the other clients take their URIs and offset from the
            // caller.
            var client = new DeviceClient(CreateBinding(), new EndpointAddress(string.Format("http://{0}:{1}/onvif/device_service", ip, port)));
            AddPasswordDigest(client.Endpoint, 0, user, pwd);
            return client;
        }

        public static PTZClient GetOnvifPTZClient(string uri, double deviceTimeOffset, string user, string pwd)
        {
            var client = new PTZClient(CreateBinding(), new EndpointAddress(uri));
            AddPasswordDigest(client.Endpoint, deviceTimeOffset, user, pwd);
            return client;
        }

        public static MediaClient GetOnvifMediaClient(string uri, double deviceTimeOffset, string user, string pwd)
        {
            var client = new MediaClient(CreateBinding(), new EndpointAddress(uri));
            AddPasswordDigest(client.Endpoint, deviceTimeOffset, user, pwd);
            return client;
        }

        public static ImagingClient GetOnvifImagingClient(string uri, double deviceTimeOffset, string user, string pwd)
        {
            var client = new ImagingClient(CreateBinding(), new EndpointAddress(uri));
            AddPasswordDigest(client.Endpoint, deviceTimeOffset, user, pwd);
            return client;
        }

        private static Binding CreateBinding()
        {
            // SOAP 1.2 text in UTF-8 over plain HTTP. No transport security is configured.
            return new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8), new HttpTransportBindingElement())
            {
                SendTimeout = Timeout,
                ReceiveTimeout = Timeout
            };
        }

        private static void AddPasswordDigest(ServiceEndpoint endpoint, double deviceTimeOffset, string user, string pwd)
        {
            // A null or empty user adds no header, so requests go out without authentication and
            // the password is ignored.
            if (!string.IsNullOrEmpty(user))
                endpoint.Behaviors.Add(new PasswordDigestBehavior(user, pwd, deviceTimeOffset));
        }
    }
}
