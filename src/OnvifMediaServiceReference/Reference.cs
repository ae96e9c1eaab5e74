using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core.OnvifMediaServiceReference
{
    /// <summary>
    /// The ONVIF media service (trt), with the operations this library calls.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Media, Name = "Media")]
    [XmlSerializerFormat]
    public interface Media
    {
        [XmlSerializerFormat]
        [OperationContract(Action = Namespaces.Media + "/GetProfiles", ReplyAction = "*")]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        /// <summary>
        /// The return attribute maps the response's MediaUri element to the result.
        /// </summary>
        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Media + "/GetStreamUri", ReplyAction = "*")]
        [return: MessageParameter(Name = "MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);
    }

    public class MediaClient : ClientBase<Media>
    {
        public MediaClient(Binding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        public Profile[] GetProfiles()
        {
            // Profiles is null when the response holds no Profiles element. A caller indexing it
            // must allow for that.
            return Channel.GetProfiles(new GetProfilesRequest()).Profiles;
        }

        public MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken)
        {
            return Channel.GetStreamUri(StreamSetup, ProfileToken);
        }
    }

    /// <summary>
    /// No body members, so the request is an empty GetProfiles element.
    /// </summary>
    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = Namespaces.Media, IsWrapped = true)]
    public class GetProfilesRequest
    {
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = Namespaces.Media, IsWrapped = true)]
    public class GetProfilesResponse
    {
        /// <summary>
        /// XmlElement reads repeated Profiles elements with no wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.Media, Order = 0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    internal static class Namespaces
    {
        public const string Media = "http://www.onvif.org/ver10/media/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Profile
    {
        public string Name { get; set; }

        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }

        /// <summary>
        /// The token is an XML attribute, in lower case as the schema spells it. The PTZ calls
        /// identify the profile by it.
        /// </summary>
        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class VideoSourceConfiguration
    {
        public string SourceToken { get; set; }
    }

    /// <summary>
    /// Stream is e.g. "RTP-Unicast", Transport.Protocol e.g. "RTSP".
    /// </summary>
    [XmlType(Namespace = Namespaces.Schema)]
    public class StreamSetup
    {
        public string Stream { get; set; }

        public Transport Transport { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Transport
    {
        public string Protocol { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class MediaUri
    {
        public string Uri { get; set; }
    }
}
