using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Alderel.PTZ.Core.Onvif.Discovery.Interfaces
{
    /// <summary>
    /// Sends WS-Discovery probes and receives the devices' answers.
    /// </summary>
    internal interface IOnvifUdpClient
    {
        Task<int> SendProbeAsync(Guid messageId, IPEndPoint endPoint);

        Task<UdpReceiveResult> ReceiveAsync();

        void Close();
    }
}
