/*
 * Wraps a UDP socket bound to a given local endpoint, with broadcast enabled, for sending probe
 * messages and reading replies.
 */
using Alderel.PTZ.Core.Onvif.Discovery.Common;
using Alderel.PTZ.Core.Onvif.Discovery.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Alderel.PTZ.Core.Onvif.Discovery.Client
{
    internal class OnvifUdpClient : IOnvifUdpClient
    {
        private readonly UdpClient client;

        public OnvifUdpClient(IPEndPoint localpoint)
        {
            client = new UdpClient(localpoint) { EnableBroadcast = true };
        }

        public async Task<int> SendProbeAsync(Guid messageId, IPEndPoint endPoint)
        {
            var datagram = WSProbeMessageBuilder.NewProbeMessage(messageId);

            // Returns the number of bytes sent; each call builds the datagram fresh from the
            // message id.
            return await client.SendAsync(datagram, datagram.Length, endPoint);

        }

        public async Task<UdpReceiveResult> ReceiveAsync()
        {
            // Waits for the next datagram from any sender.
            return await client.ReceiveAsync();
        }

        /// <summary>
        /// Closes underlying UDPClient
        /// </summary>
        public void Close()
        {
            client.Close();
        }
    }
}
