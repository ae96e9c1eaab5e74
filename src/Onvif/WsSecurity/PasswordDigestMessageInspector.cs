using System;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;

namespace ALDEREL.PTZ.Core.Onvif.WsSecurity
{
    /// <summary>
    /// Adds a WS-Security UsernameToken to every request: PasswordDigest =
    /// Base64(SHA-1(nonce + created + password)), with Created taken from the local clock plus
    /// the device's offset.
    /// </summary>
    public class PasswordDigestMessageInspector : IClientMessageInspector
    {
        private const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string TokenProfile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";
        private const string MessageSecurity = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0";

        private readonly string _username;
        private readonly string _password;
        private readonly double _deviceTimeOffset;

        public PasswordDigestMessageInspector(string username, string password, double deviceTimeOffset)
        {
            _username = username;
            _password = password;
            _deviceTimeOffset = deviceTimeOffset;
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // A fresh 16-byte nonce is drawn for every request, so no two digests repeat even
            // within the same millisecond.
            byte[] nonce = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonce);
            }
            // The offset is in seconds: a device clock 30 s ahead needs 30. The format yields 24
            // characters with milliseconds, and T and Z are written literally.
            string created = DateTime.UtcNow.AddSeconds(_deviceTimeOffset).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // The header must carry the same created string that was hashed. The nonce travels as
            // Base64, while the digest is taken over the raw nonce bytes.
            request.Headers.Add(new SecurityHeader(_username, Digest(nonce, created, _password), Convert.ToBase64String(nonce), created));
            // No correlation state is needed, since replies are not inspected.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>
        /// Base64(SHA-1(nonce + created + password)).
        /// </summary>
        private static string Digest(byte[] nonce, string created, string password)
        {
            // Hash input order is the raw nonce, then the UTF-8 created string, then the password.
            // That makes 16 + 24 bytes plus the password bytes.
            byte[] text = Encoding.UTF8.GetBytes(created + password);
            byte[] input = new byte[nonce.Length + text.Length];
            Buffer.BlockCopy(nonce, 0, input, 0, nonce.Length);
            Buffer.BlockCopy(text, 0, input, nonce.Length, text.Length);
            using (SHA1 sha1 = SHA1.Create())
            {
                // SHA-1 gives 20 bytes, which become 28 Base64 characters.
                return Convert.ToBase64String(sha1.ComputeHash(input));
            }
        }

        private class SecurityHeader : MessageHeader
        {
            private readonly string _username;
            private readonly string _digest;
            private readonly string _nonce;
            private readonly string _created;

            public SecurityHeader(string username, string digest, string nonce, string created)
            {
                _username = username;
                _digest = digest;
                _nonce = nonce;
                _created = created;
            }

            public override string Name { get { return "Security"; } }

            public override string Namespace { get { return WsseNamespace; } }

            /// <summary>
            /// Child order is Username, Password, Nonce, Created. The Type and EncodingType
            /// attributes are written without a prefix.
            /// </summary>
            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                writer.WriteStartElement("wsse", "UsernameToken", WsseNamespace);
                writer.WriteElementString("wsse", "Username", WsseNamespace, _username);
                writer.WriteStartElement("wsse", "Password", WsseNamespace);
                writer.WriteAttributeString("Type", TokenProfile + "#PasswordDigest");
                writer.WriteString(_digest);
                writer.WriteEndElement();
                writer.WriteStartElement("wsse", "Nonce", WsseNamespace);
                writer.WriteAttributeString("EncodingType", MessageSecurity + "#Base64Binary");
                writer.WriteString(_nonce);
                writer.WriteEndElement();
                writer.WriteElementString("wsu", "Created", WsuNamespace, _created);
                writer.WriteEndElement();
            }
        }
    }
}
