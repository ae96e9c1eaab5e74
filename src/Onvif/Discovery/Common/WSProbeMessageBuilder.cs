using System;
using System.Text;

namespace Alderel.PTZ.Core.Onvif.Discovery.Common
{
    /// <summary>
    /// Builds the WS-Discovery Probe for ONVIF network video transmitters.
    /// </summary>
    internal static class WSProbeMessageBuilder
    {
        /// <summary>
        /// {0} must stay the only brace pair, because string.Format treats any other brace as a
        /// format item. Types limits replies to NetworkVideoTransmitter devices.
        /// </summary>
        private const string ProbeTemplate =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">" +
            "<s:Header>" +
            "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action>" +
            "<a:MessageID>urn:uuid:{0}</a:MessageID>" +
            "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo>" +
            "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>" +
            "</s:Header>" +
            "<s:Body>" +
            "<Probe xmlns=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\">" +
            "<d:Types xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dp0=\"http://www.onvif.org/ver10/network/wsdl\">dp0:NetworkVideoTransmitter</d:Types>" +
            "</Probe>" +
            "</s:Body>" +
            "</s:Envelope>";

        /// <summary>
        /// The probe as UTF-8 bytes, with MessageID urn:uuid:messageId.
        /// </summary>
        public static byte[] NewProbeMessage(Guid messageId)
        {
            // Guid's default format gives 32 hex digits in hyphenated groups, 36 characters in
            // all, as the urn:uuid form expects.
            return Encoding.UTF8.GetBytes(string.Format(ProbeTemplate, messageId));
        }
    }
}
