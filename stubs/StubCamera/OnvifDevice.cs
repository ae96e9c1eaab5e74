// STAND-IN: this file is a stand-in for an ONVIF device, not a real one. It answers the SOAP
// calls of the library's ONVIF protocol from its own state, for the tests and the example.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace StubCamera
{
    /// <summary>
    /// Device, media, PTZ and imaging services of one ONVIF camera with a single media profile.
    /// Device calls need no credentials; the others need a WS-Security password digest whose
    /// Created lies within five minutes of the device's clock, which runs ClockOffset ahead of
    /// the machine's.
    /// </summary>
    public class OnvifDevice
    {
        private static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
        private static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
        private static readonly XNamespace Trt = "http://www.onvif.org/ver10/media/wsdl";
        private static readonly XNamespace Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
        private static readonly XNamespace Timg = "http://www.onvif.org/ver20/imaging/wsdl";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        public const string ProfileToken = "Profile_1";
        public const string SourceToken = "VideoSource_1";

        private readonly CameraState _state;
        private readonly string _user;
        private readonly string _password;
        private readonly string _address;
        private int _lastToken;

        public OnvifDevice(CameraState state, int port, string user, string password)
        {
            _state = state;
            _user = user;
            _password = password;
            _address = string.Format("http://127.0.0.1:{0}/onvif/", port);
        }

        /// <summary>
        /// The major ONVIF version the device reports.
        /// </summary>
        public int Major { get; set; } = 2;

        public TimeSpan ClockOffset { get; set; }

        public float PanVelocity { get; set; }
        public float TiltVelocity { get; set; }
        public float ZoomVelocity { get; set; }
        public float FocusSpeed { get; set; }

        public List<CameraState.PresetPosition> Presets { get; } = new List<CameraState.PresetPosition>();

        /// <summary>
        /// The operations called, in order.
        /// </summary>
        public List<string> Operations { get; } = new List<string>();

        public string DeviceServiceUrl { get { return _address + "device_service"; } }

        public string StreamUri { get { return _address.Replace("http:", "rtsp:") + ProfileToken; } }

        private DateTime Clock { get { return DateTime.UtcNow + ClockOffset; } }

        /// <summary>
        /// The reply envelope to a request for service (device_service, media_service,
        /// ptz_service, imaging_service), or null for an unknown service.
        /// </summary>
        public string Answer(string service, string request, out bool fault)
        {
            fault = false;
            XElement envelope = XDocument.Parse(request).Root;
            XElement call = envelope.Element(S + "Body").Elements().First();
            string operation = call.Name.LocalName;
            Operations.Add(operation);
            Console.WriteLine("  {0} {1}", service, operation);
            XElement reply;
            if (service != "device_service" && !Authorized(envelope))
            {
                fault = true;
                return Fault("ter:NotAuthorized", "Sender not authorized").ToString();
            }
            switch (service)
            {
                case "device_service": reply = DeviceCall(operation, call); break;
                case "media_service": reply = MediaCall(operation, call); break;
                case "ptz_service": reply = PtzCall(operation, call); break;
                case "imaging_service": reply = ImagingCall(operation, call); break;
                default: return null;
            }
            if (reply == null)
            {
                fault = true;
                return Fault("ter:ActionNotSupported", "Unknown operation " + operation).ToString();
            }
            return new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S), new XElement(S + "Body", reply)).ToString();
        }

        private static string Value(XElement call, string name)
        {
            XElement element = call.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null || element.Value == string.Empty ? null : element.Value;
        }

        private bool Authorized(XElement envelope)
        {
            if (_user == null)
                return true;
            XElement token = envelope.Descendants(Wsse + "UsernameToken").FirstOrDefault();
            if (token == null || (string)token.Element(Wsse + "Username") != _user)
                return false;
            string created = (string)token.Element(Wsu + "Created");
            byte[] nonce = Convert.FromBase64String((string)token.Element(Wsse + "Nonce"));
            DateTime time = DateTime.Parse(created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return Math.Abs((time - Clock).TotalMinutes) <= 5
                && (string)token.Element(Wsse + "Password") == Digest(nonce, created, _password);
        }

        private static string Digest(byte[] nonce, string created, string password)
        {
            byte[] input = nonce.Concat(System.Text.Encoding.UTF8.GetBytes(created + password)).ToArray();
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(input));
            }
        }

        private static XElement Fault(string subcode, string reason)
        {
            return new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S),
                new XAttribute(XNamespace.Xmlns + "ter", "http://www.onvif.org/ver10/error"),
                new XElement(S + "Body", new XElement(S + "Fault",
                    new XElement(S + "Code", new XElement(S + "Value", "s:Sender"), new XElement(S + "Subcode", new XElement(S + "Value", subcode))),
                    new XElement(S + "Reason", new XElement(S + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), reason)))));
        }

        private XElement Version(XNamespace ns)
        {
            return new XElement(ns + (ns == Tds ? "Version" : "SupportedVersions"), new XElement(Tt + "Major", Major), new XElement(Tt + "Minor", 0));
        }

        private XElement DeviceCall(string operation, XElement call)
        {
            switch (operation)
            {
                case "GetCapabilities":
                    return new XElement(Tds + "GetCapabilitiesResponse", new XElement(Tds + "Capabilities",
                        new XElement(Tt + "Device", new XElement(Tt + "XAddr", DeviceServiceUrl), new XElement(Tt + "System", Version(Tt))),
                        new XElement(Tt + "PTZ", new XElement(Tt + "XAddr", _address + "ptz_service"))));
                case "GetServices":
                    bool capabilities = Value(call, "IncludeCapability") == "true";
                    var services = new[]
                    {
                        new { Namespace = Tds, Service = "device_service" },
                        new { Namespace = Trt, Service = "media_service" },
                        new { Namespace = Tptz, Service = "ptz_service" },
                        new { Namespace = Timg, Service = "imaging_service" }
                    };
                    return new XElement(Tds + "GetServicesResponse", services.Select(s => new XElement(Tds + "Service",
                        new XElement(Tds + "Namespace", s.Namespace.NamespaceName),
                        new XElement(Tds + "XAddr", _address + s.Service),
                        capabilities ? new XElement(Tds + "Capabilities", new XElement(s.Namespace + "Capabilities")) : null,
                        Version(Tds))));
                case "GetSystemDateAndTime":
                    DateTime now = Clock;
                    return new XElement(Tds + "GetSystemDateAndTimeResponse", new XElement(Tds + "SystemDateAndTime",
                        new XElement(Tt + "DateTimeType", "Manual"),
                        new XElement(Tt + "DaylightSavings", "false"),
                        new XElement(Tt + "UTCDateTime",
                            new XElement(Tt + "Time", new XElement(Tt + "Hour", now.Hour), new XElement(Tt + "Minute", now.Minute), new XElement(Tt + "Second", now.Second)),
                            new XElement(Tt + "Date", new XElement(Tt + "Year", now.Year), new XElement(Tt + "Month", now.Month), new XElement(Tt + "Day", now.Day)))));
                default:
                    return null;
            }
        }

        private XElement MediaCall(string operation, XElement call)
        {
            switch (operation)
            {
                case "GetProfiles":
                    return new XElement(Trt + "GetProfilesResponse", new XElement(Trt + "Profiles",
                        new XAttribute("token", ProfileToken), new XAttribute("fixed", "true"),
                        new XElement(Tt + "Name", "Main"),
                        new XElement(Tt + "VideoSourceConfiguration", new XAttribute("token", "VideoSourceConfig_1"),
                            new XElement(Tt + "Name", "VideoSource"), new XElement(Tt + "UseCount", 1), new XElement(Tt + "SourceToken", SourceToken))));
                case "GetStreamUri":
                    if (Value(call, "ProfileToken") != ProfileToken)
                        return null;
                    return new XElement(Trt + "GetStreamUriResponse", new XElement(Trt + "MediaUri",
                        new XElement(Tt + "Uri", StreamUri), new XElement(Tt + "InvalidAfterConnect", "false"),
                        new XElement(Tt + "InvalidAfterReboot", "false"), new XElement(Tt + "Timeout", "PT0S")));
                default:
                    return null;
            }
        }

        private XElement PtzCall(string operation, XElement call)
        {
            CameraState.PresetPosition preset = Presets.FirstOrDefault(p => p.Token == Value(call, "PresetToken"));
            switch (operation)
            {
                // Only the velocities are stored. Unlike a real PTZ camera, the shared pan, tilt
                // and zoom in CameraState stay unchanged while a continuous move runs.
                case "ContinuousMove":
                    XElement panTilt = call.Descendants(Tt + "PanTilt").FirstOrDefault();
                    XElement zoom = call.Descendants(Tt + "Zoom").FirstOrDefault();
                    if (panTilt != null)
                    {
                        PanVelocity = (float)panTilt.Attribute("x");
                        TiltVelocity = (float)panTilt.Attribute("y");
                    }
                    if (zoom != null)
                        ZoomVelocity = (float)zoom.Attribute("x");
                    break;
                case "Stop":
                    if (Value(call, "PanTilt") != "false")
                        PanVelocity = TiltVelocity = 0;
                    if (Value(call, "Zoom") != "false")
                        ZoomVelocity = 0;
                    break;
                case "GetPresets":
                    return new XElement(Tptz + "GetPresetsResponse", Presets.Select(p => new XElement(Tptz + "Preset",
                        new XAttribute("token", p.Token), new XElement(Tt + "Name", p.Name))));
                case "SetPreset":
                    if (preset == null)
                    {
                        if (Value(call, "PresetToken") != null)
                            return null;
                        preset = new CameraState.PresetPosition { Token = (++_lastToken).ToString() };
                        Presets.Add(preset);
                    }
                    preset.Name = Value(call, "PresetName") ?? "Preset " + preset.Token;
                    preset.Pan = _state.Pan;
                    preset.Tilt = _state.Tilt;
                    preset.Zoom = _state.Zoom;
                    return new XElement(Tptz + "SetPresetResponse", new XElement(Tptz + "PresetToken", preset.Token));
                // The stored position jumps straight to the preset's values. A real camera would
                // travel there over time.
                case "GotoPreset":
                    if (preset == null)
                        return null;
                    _state.Pan = preset.Pan;
                    _state.Tilt = preset.Tilt;
                    _state.Zoom = preset.Zoom;
                    break;
                case "RemovePreset":
                    if (!Presets.Remove(preset))
                        return null;
                    break;
                default:
                    return null;
            }
            return new XElement(Tptz + operation + "Response");
        }

        private XElement ImagingCall(string operation, XElement call)
        {
            switch (operation)
            {
                case "SetImagingSettings":
                    string mode = Value(call, "AutoFocusMode");
                    if (mode != null)
                        _state.FocusMode = mode.ToLowerInvariant();
                    break;
                // The first Speed element anywhere in the request is read, whatever kind of focus
                // move it belongs to. No focus position is kept, whereas a real imaging service
                // also handles absolute and relative focus moves.
                case "Move":
                    FocusSpeed = float.Parse(Value(call, "Speed"), CultureInfo.InvariantCulture);
                    break;
                case "Stop":
                    // Stop only clears the recorded focus speed. The focus mode and the stored
                    // pan, tilt and zoom are left as they are.
                    FocusSpeed = 0;
                    break;
                default:
                    return null;
            }
            return new XElement(Timg + operation + "Response");
        }
    }
}
