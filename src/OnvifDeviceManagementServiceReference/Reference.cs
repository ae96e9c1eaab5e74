using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;

namespace ALDEREL.PTZ.Core.OnvifDeviceManagementServiceReference
{
    /// <summary>
    /// The ONVIF device management service (tds), with the operations this library calls.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Device, Name = "Device")]
    [XmlSerializerFormat]
    public interface Device
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply whatever its action header says.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract(Action = Namespaces.Device + "/GetCapabilities", ReplyAction = "*")]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Device + "/GetServices", ReplyAction = "*")]
        GetServicesResponse GetServices(GetServicesRequest request);

        /// <summary>
        /// The return attribute binds the response element named SystemDateAndTime to the result.
        /// </summary>
        [XmlSerializerFormat]

        [OperationContract(Action = Namespaces.Device + "/GetSystemDateAndTime", ReplyAction = "*")]
        [return: MessageParameter(Name = "SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();
    }

    /// <summary>
    /// The C# parameter and member names below are the element names on the wire, so renaming them
    /// changes the XML.
    /// </summary>
    public class DeviceClient : ClientBase<Device>
    {
        public DeviceClient(Binding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        public Capabilities GetCapabilities(CapabilityCategory[] Category)
        {
            // Each array item becomes its own Category element, and a null array sends none.
            return Channel.GetCapabilities(new GetCapabilitiesRequest { Category = Category }).Capabilities;
        }

        public Service[] GetServices(bool IncludeCapability)
        {
            return Channel.GetServices(new GetServicesRequest { IncludeCapability = IncludeCapability }).Service;
        }

        public SystemDateTime GetSystemDateAndTime()
        {
            return Channel.GetSystemDateAndTime();
        }
    }

    [MessageContract(WrapperName = "GetCapabilities", WrapperNamespace = Namespaces.Device, IsWrapped = true)]
    public class GetCapabilitiesRequest
    {
        /// <summary>
        /// XmlElement flattens the array into repeated Category elements with no wrapper element.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.Device, Order = 0)]
        [XmlElement("Category")]
        public CapabilityCategory[] Category;
    }

    [MessageContract(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = Namespaces.Device, IsWrapped = true)]
    public class GetCapabilitiesResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Device, Order = 0)]
        public Capabilities Capabilities;
    }

    [MessageContract(WrapperName = "GetServices", WrapperNamespace = Namespaces.Device, IsWrapped = true)]
    public class GetServicesRequest
    {
        [MessageBodyMember(Namespace = Namespaces.Device, Order = 0)]
        public bool IncludeCapability;
    }

    [MessageContract(WrapperName = "GetServicesResponse", WrapperNamespace = Namespaces.Device, IsWrapped = true)]
    public class GetServicesResponse
    {
        [MessageBodyMember(Namespace = Namespaces.Device, Order = 0)]
        [XmlElement("Service")]
        public Service[] Service;
    }

    /// <summary>
    /// Request and response wrappers use the device namespace, while the data types use the schema
    /// namespace.
    /// </summary>
    internal static class Namespaces
    {
        public const string Device = "http://www.onvif.org/ver10/device/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    /// <summary>
    /// XmlSerializer writes the member names, not their numbers, so the names must match the
    /// schema's values exactly. Their order does not matter.
    /// </summary>
    [XmlType(Namespace = Namespaces.Schema)]
    public enum CapabilityCategory
    {
        All,
        Analytics,
        Device,
        Events,
        Imaging,
        Media,
        PTZ
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Capabilities
    {
        public DeviceCapabilities Device { get; set; }

        public PTZCapabilities PTZ { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class DeviceCapabilities
    {
        public string XAddr { get; set; }

        public SystemCapabilities System { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class SystemCapabilities
    {
        [XmlElement("SupportedVersions")]
        public OnvifVersion[] SupportedVersions { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class OnvifVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class PTZCapabilities
    {
        public string XAddr { get; set; }
    }

    /// <summary>
    /// One service of the device; Capabilities holds the service's own capability element.
    /// </summary>
    [XmlType(Namespace = Namespaces.Device)]
    public class Service
    {
        public string Namespace { get; set; }

        public string XAddr { get; set; }

        /// <summary>
        /// Kept as raw XML because each service's capability element has its own shape.
        /// </summary>
        public XmlElement Capabilities { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class SystemDateTime
    {
        public string DateTimeType { get; set; }

        public bool DaylightSavings { get; set; }

        public OnvifDateTime UTCDateTime { get; set; }
    }

    /// <summary>
    /// The schema's DateTime type, named apart from System.DateTime.
    /// </summary>
    [XmlType("DateTime", Namespace = Namespaces.Schema)]
    public class OnvifDateTime
    {
        public Time Time { get; set; }

        public Date Date { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Time
    {
        public int Hour { get; set; }

        public int Minute { get; set; }

        public int Second { get; set; }
    }

    [XmlType(Namespace = Namespaces.Schema)]
    public class Date
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }
    }
}
