// STAND-IN: this file is a stand-in for an ONVIF device's WS-Discovery answers, not a real
// device.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StubCamera
{
    /// <summary>
    /// Answers WS-Discovery probes for network video transmitters on a UDP port of 127.0.0.1 with
    /// a ProbeMatch that relates to the probe and names the device service.
    /// </summary>
    public class DiscoveryResponder : IDisposable
    {
        private static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace A = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace D = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private static readonly XNamespace Dn = "http://www.onvif.org/ver10/network/wsdl";

        private readonly UdpClient _udp;
        private readonly string _deviceServiceUrl;
        private readonly Guid _endpoint = Guid.NewGuid();

        public DiscoveryResponder(int port, string deviceServiceUrl)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _deviceServiceUrl = deviceServiceUrl;
        }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _udp.Close();
        }

        private void Serve()
        {
            while (true)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = _udp.Receive(ref remote);
                }
                catch (Exception)
                {
                    return;
                }
                byte[] reply = Answer(request);
                Console.WriteLine("PROBE from {0}{1}", remote, reply == null ? " (not answered)" : string.Empty);
                if (reply != null)
                    _udp.Send(reply, reply.Length, remote);
            }
        }

        private byte[] Answer(byte[] request)
        {
            XElement envelope;
            try
            {
                envelope = XDocument.Parse(Encoding.UTF8.GetString(request)).Root;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            XElement probe = envelope.Element(S + "Body")?.Element(D + "Probe");
            string messageId = (string)envelope.Element(S + "Header")?.Element(A + "MessageID");
            string types = (string)probe?.Element(D + "Types") ?? string.Empty;
            if (probe == null || messageId == null || types != string.Empty && !types.Contains("NetworkVideoTransmitter"))
                return null;
            var reply = new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "a", A),
                new XAttribute(XNamespace.Xmlns + "d", D), new XAttribute(XNamespace.Xmlns + "dn", Dn),
                new XElement(S + "Header",
                    new XElement(A + "MessageID", "urn:uuid:" + Guid.NewGuid()),
                    new XElement(A + "RelatesTo", messageId),
                    new XElement(A + "To", "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous"),
                    new XElement(A + "Action", "http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches")),
                new XElement(S + "Body", new XElement(D + "ProbeMatches", new XElement(D + "ProbeMatch",
                    new XElement(A + "EndpointReference", new XElement(A + "Address", "urn:uuid:" + _endpoint)),
                    new XElement(D + "Types", "dn:NetworkVideoTransmitter"),
                    new XElement(D + "Scopes", "onvif://www.onvif.org/type/ptz onvif://www.onvif.org/name/StubCamera"),
                    new XElement(D + "XAddrs", _deviceServiceUrl),
                    new XElement(D + "MetadataVersion", 1)))));
            return Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
        }
    }
}
