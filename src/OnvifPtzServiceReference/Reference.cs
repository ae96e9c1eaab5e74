using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core.OnvifPtzServiceReference
{
    /// <summary>
    /// The ONVIF PTZ service (tptz), with the operations this library calls.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Ptz, Name = "PTZ")]
    [XmlSerializerFormat]
    public interface PTZ
    {
        /// <summary>
        /// Operation parameters become element names on the wire, so they must keep the schema's
        /// spelling.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract(Action = Namespaces.Ptz + "/ContinuousMove", ReplyAction = "*")]
        void ContinuousMove(string ProfileToken, PTZSpeed Velocity);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Ptz + "/Stop", ReplyAction = "*")]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Ptz + "/GetPresets", ReplyAction = "*")]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Ptz + "/SetPreset", ReplyAction = "*")]
        [return: MessageParameter(Name = "PresetToken")]
        string SetPreset(string ProfileToken, string PresetName, string PresetToken);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Ptz + "/GotoPreset", ReplyAction = "*")]
        void GotoPreset(string ProfileToken, string PresetToken);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Ptz + "/RemovePreset", ReplyAction = "*")]
        void RemovePreset(string ProfileToken, string PresetToken);
    }

    public class PTZClient : ClientBase<PTZ>
    {
        public PTZClient(Binding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        public void ContinuousMove(string ProfileToken, PTZSpeed Velocity)
        {
            Channel.ContinuousMove(ProfileToken, Velocity);
        }

        public void Stop(string ProfileToken, bool PanTilt, bool Zoom)
        {
            Channel.Stop(ProfileToken, PanTilt, Zoom);
        }

        public PTZPreset[] GetPresets(string ProfileToken)
        {
            // Preset is null when the device lists none.
            return Channel.GetPresets(new GetPresetsRequest { ProfileToken = ProfileToken }).Preset;
        }

        public string SetPreset(string ProfileToken, string PresetName, string PresetToken)
        {
            return Channel.SetPreset(ProfileToken, PresetName, PresetToken);
        }

        public void GotoPreset(string ProfileToken, string PresetToken)
        {
            Channel.GotoPreset(ProfileToken, PresetToken);
        }

        public void RemovePreset(string ProfileToken, string PresetToken)
        {
            Channel.RemovePreset(ProfileToken, PresetToken);
        }
    }

    [MessageContract(WrapperName = "GetPresets", WrapperNamespace = Namespaces.Ptz, IsWrapped = true)]
    public class GetPresetsRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Ptz, Order = 0)]
        public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetPresetsResponse", WrapperNamespace = Namespaces.Ptz, IsWrapped = true)]
    public class GetPresetsResponse
    {
        /// <summary>
        /// XmlElement reads repeated Preset elements with no wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.Ptz, Order = 0)]
        [XmlElement("Preset")]
        public PTZPreset[] Preset;
    }

    internal static class Namespaces
    {
        /// <summary>
        /// PTZ operations use the ver20 namespace, while the data types stay in the ver10 schema.
        /// </summary>
        public const string Ptz = "http://www.onvif.org/ver20/ptz/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class PTZPreset
    {
        public string Name { get; set; }

        /// <summary>
        /// The preset is addressed by this attribute token, not by Name.
        /// </summary>
        [XmlAttribute]
        public string token { get; set; }
    }

    /// <summary>
    /// Velocities from -1 to 1; an axis left null keeps its motion.
    /// </summary>
    [XmlType(Namespace = Namespaces.Schema)]
    public class PTZSpeed
    {
        /// <summary>
        /// A null axis is left out of the XML.
        /// </summary>
        public Vector2D PanTilt { get; set; }

        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Vector2D
    {
        /// <summary>
        /// x and y travel as attributes in lower case, as the schema names them.
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }

        [XmlAttribute]
        public float y { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Vector1D
    {
        [XmlAttribute]
        public float x { get; set; }
    }
}
