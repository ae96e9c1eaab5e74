using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core.OnvifImagingServiceReference
{
    /// <summary>
    /// The ONVIF imaging service (timg), with the focus operations this library calls.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Imaging, Name = "ImagingPort")]
    [XmlSerializerFormat]
    public interface ImagingPort
    {
        /// <summary>
        /// Parameters are wrapped in an element named after the operation and keep their names as
        /// elements, so they must match the schema's spelling.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract(Action = Namespaces.Imaging + "/SetImagingSettings", ReplyAction = "*")]
        void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Imaging + "/Move", ReplyAction = "*")]
        void Move(string VideoSourceToken, FocusMove Focus);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Imaging + "/Stop", ReplyAction = "*")]
        void Stop(string VideoSourceToken);
    }

    public class ImagingClient : ClientBase<ImagingPort>
    {
        public ImagingClient(Binding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        /// <summary>
        /// The caller decides ForcePersistence, and OnvifPtz always passes false.
        /// </summary>
        public void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence)
        {
            Channel.SetImagingSettings(VideoSourceToken, ImagingSettings, ForcePersistence);
        }

        public void Move(string VideoSourceToken, FocusMove Focus)
        {
            Channel.Move(VideoSourceToken, Focus);
        }

        public void Stop(string VideoSourceToken)
        {
            Channel.Stop(VideoSourceToken);
        }
    }

    internal static class Namespaces
    {
        /// <summary>
        /// Imaging operations use the ver20 namespace, while their data types stay in the ver10
        /// schema.
        /// </summary>
        public const string Imaging = "http://www.onvif.org/ver20/imaging/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class ImagingSettings20
    {
        /// <summary>
        /// Only focus settings are modelled, and a null Focus is left out of the XML.
        /// </summary>
        public FocusConfiguration20 Focus { get; set; }
    }

    /// <summary>
    /// AutoFocusMode is "AUTO" or "MANUAL".
    /// </summary>
    [XmlType(Namespace = Namespaces.Schema)]
    public class FocusConfiguration20
    {
        public string AutoFocusMode { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class FocusMove
    {
        public ContinuousFocus Continuous { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class ContinuousFocus
    {
        public float Speed { get; set; }
    }
}
