/*
 * Drives an ONVIF PTZ camera by calling the device's web services directly, rather than returning
 * request text, so every control method returns null. Initialize runs first: it reads the device
 * clock to get a time offset, asks the device management service for its capabilities and service
 * addresses, builds PTZ and media clients, and loads the in-device preset list. FreeMove,
 * StopAction, Focus, Preset and MediaUrl each build a new OnvifPtz controller from the stored
 * service addresses and time offset, so Initialize must succeed before any of them is used. The
 * first supported ONVIF version decides whether presets, focus and the media address are
 * available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel.Discovery;
using System.Xml;

using ALDEREL.PTZ.Core.Onvif;
using ALDEREL.PTZ.Core.OnvifDeviceManagementServiceReference;
using Alderel.PTZ.Core.Data;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    [DisplayName("ONVIF")]
    [Browsable(true)]
    internal class ProtocolIPOnvif : ProtocolIPBase
    {
        /// <summary>
        /// Maps each service namespace the device reports to its address (XAddr). GetServices
        /// replaces it. Lookups of the PTZ and media namespaces throw KeyNotFoundException if the
        /// device did not list them.
        /// </summary>
        private Dictionary<string, string> serviceUris = new Dictionary<string, string>();

        /// <summary>
        /// Seconds by which the device's UTC clock is ahead of local UTC, negative if behind.
        /// GetDeviceTime sets it, and it is passed to every client and controller built here.
        /// </summary>
        private double deviceTimeOffset;

        private OnvifPtzServiceReference.PTZClient ptzService;
        private OnvifMediaServiceReference.MediaClient mediaService;
        /// <summary>
        /// Copied from the device's SupportedVersions; only element 0 is ever checked. It stays
        /// null until GetServices runs.
        /// </summary>
        private OnvifVersion[] _onvifVersions;

        #region Capabilities
        /// <summary>
        /// Rebuilt on each read from current state. Focus and AutoFocus are true only when the
        /// device listed the ver20 imaging service, so they read false before Initialize. Preset
        /// and AutoPan become false when the first supported version has a major number below 2,
        /// such as 1.x, but stay true while _onvifVersions is still null. ClearPreset is always
        /// false and InDevicePreset always true.
        /// </summary>
        public override Dictionary<PtzCapability, bool> Capabilities
        {
            get
            {
                capabilities[PtzCapability.Focus] = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl");
                capabilities[PtzCapability.AutoFocus] = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl");
                capabilities[PtzCapability.Preset] = true;
                capabilities[PtzCapability.AutoPan] = true;
                if(_onvifVersions != null && _onvifVersions[0].Major < 2)
                {
                    capabilities[PtzCapability.Preset] = false;
                    capabilities[PtzCapability.AutoPan] = false;
                }
                capabilities[PtzCapability.ClearPreset] = false;
                capabilities[PtzCapability.InDevicePreset] = true;
                return capabilities;
            }
            set { capabilities = value; }
        }
        #endregion

        #region Online
        /// <summary>
        /// Online means a full Initialize succeeded. Any exception, including the non-PTZ check,
        /// gives false.
        /// </summary>
        internal override bool TestOnline()
        {
            bool status = false;

            try
            {
                Initialize();
                status = true;
            }
            catch (Exception)
            {
            }

            return status;
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Refills serviceUris through the device management client, and throws for a device with
        /// no PTZ capability. It first asks for services with their capabilities included; if that
        /// call throws, services stays null and the request is repeated without capabilities. A
        /// namespace reported twice makes Dictionary.Add throw.
        /// </summary>
        private void GetServices(DeviceClient client)
        {
            serviceUris = new Dictionary<string, string>();

            Capabilities cap = client.GetCapabilities(new CapabilityCategory[] { CapabilityCategory.All });

            if (cap.PTZ == null)
                throw new Exception("Current camera is not a PTZ camera.");

            _onvifVersions = cap.Device.System.SupportedVersions;

            Service[] services = null;
            try
            {
                services = client.GetServices(true);
            }
            catch{}
            if (services == null)
            {
                services = client.GetServices(false);
            }
            foreach (Service item in services)
            {
                Console.WriteLine(item.XAddr + "  " + item.Namespace);
                serviceUris.Add(item.Namespace, item.XAddr);

                if (item.Capabilities != null)
                {
                    foreach (XmlNode attr in item.Capabilities)
                    {
                        if (attr.Attributes != null && attr.Attributes.Count > 0)
                        {
                            foreach (XmlNode itm in attr.Attributes)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs GetServices first: both lookups throw if the ver20 PTZ or ver10 media namespace is
        /// missing.
        /// </summary>
        private void InitServices(DeviceClient client)
        {
            ptzService = OnvifServices.GetOnvifPTZClient(serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], deviceTimeOffset, _user, _pwd);
            mediaService = OnvifServices.GetOnvifMediaClient(serviceUris["http://www.onvif.org/ver10/media/wsdl"], deviceTimeOffset, _user, _pwd);
        }

        /// <summary>
        /// Builds the device's UTC time at whole-second precision and stores its difference from
        /// DateTime.UtcNow. Example: if the device clock runs exactly 5 s ahead and the local clock
        /// is 0.3 s into its second, the device time truncates to a whole second, so the offset is
        /// about 4.7.
        /// </summary>
        private DateTime GetDeviceTime(DeviceClient client)
        {
            SystemDateTime dt = client.GetSystemDateAndTime();
            DateTime deviceTime = new DateTime(dt.UTCDateTime.Date.Year, dt.UTCDateTime.Date.Month, dt.UTCDateTime.Date.Day, dt.UTCDateTime.Time.Hour, dt.UTCDateTime.Time.Minute, dt.UTCDateTime.Time.Second);
            deviceTimeOffset = (deviceTime - DateTime.UtcNow).TotalSeconds;

            return deviceTime;
        }

        /// <summary>
        /// Order matters: the clients built next need the time offset, and InitServices and the
        /// controller read the addresses that GetServices stored. The device client itself is
        /// created with empty credentials.
        /// </summary>
        protected override string Initialize()
        {
            DeviceClient client = OnvifServices.GetOnvifDeviceClient(_ip, _port, string.Empty, string.Empty);
            client.Endpoint.Behaviors.Add(new EndpointDiscoveryBehavior());
            client = OnvifServices.GetOnvifDeviceClient(_ip, _port, string.Empty, string.Empty);

            GetDeviceTime(client);

            GetServices(client);
            InitServices(client);

            string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : null;
            OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, deviceTimeOffset, _user, _pwd);
            // If the first version is below 2, the in-device preset list is empty. Otherwise each
            // preset from the device becomes a Preset numbered from 1 in list order; three presets
            // get positions 1, 2 and 3, which Preset below matches by adding 1 to its index.
            if (_onvifVersions[0].Major < 2)
            {
                this.InDevicePresets = new Preset[0];
                controller.EnumPresets();
            }
            else
            {
                OnvifPtzServiceReference.PTZPreset[] presets = controller.EnumPresets();
                this.InDevicePresets = new Preset[presets.Length];
                for (int i = 0; i < presets.Length; i++)
                {
                    Preset item = new Preset();
                    item.Position = i + 1;
                    item.Name = presets[i].Name;
                    InDevicePresets[i] = item;
                }
            }

            // Returns null on success; failures surface as exceptions.
            return null;
        }
        #endregion

        #region FreeMove
        /// <summary>
        /// Speeds from FreeMoveItem are divided by 63, so 63 gives 1.0 and 21 gives about 0.33.
        /// </summary>
        protected override string FreeMove(byte[] coordinates)
        {
            string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : null;
            OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, deviceTimeOffset, _user, _pwd);

            FreeMoveItem item = new FreeMoveItem(coordinates);

            float panSpeed = item.PanSpeed / 63F;
            float tiltSpeed = item.TiltSpeed / 63F;

            // East and South use positive speeds, West and North negative ones. Diagonals send
            // both axes in one PanTilt call. Any other direction, including Invalid, sends no
            // pan/tilt command.
            switch (item.PanTiltWay)
            {
                case Direction.East:
                    controller.Pan(panSpeed);
                    break;
                case Direction.South:
                    controller.Tilt(tiltSpeed);
                    break;
                case Direction.West:
                    controller.Pan(-panSpeed);
                    break;
                case Direction.North:
                    controller.Tilt(-tiltSpeed);
                    break;
                case Direction.SouthEast:
                    controller.PanTilt(panSpeed, tiltSpeed);
                    break;
                case Direction.SouthWest:
                    controller.PanTilt(-panSpeed, tiltSpeed);
                    break;
                case Direction.NorthEast:
                    controller.PanTilt(panSpeed, -tiltSpeed);
                    break;
                case Direction.NorthWest:
                    controller.PanTilt(-panSpeed, -tiltSpeed);
                    break;
                default:
                    break;
            }

            // A zoom speed of 255 becomes a fixed 0.5; any other value is divided by 63, like the
            // pan speed.
            float zoomSpeed = item.ZoomSpeed == 255 ? 0.5f : item.ZoomSpeed / 63F;
            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    controller.Zoom(zoomSpeed);
                    break;
                case Direction.ZoomOut:
                    controller.Zoom(-zoomSpeed);
                    break;
                default:
                    break;
            }

            // An explicit stop is sent only when both pan/tilt and zoom are Invalid.
            if (item.PanTiltWay == Direction.Invalid && item.ZoomWay == Direction.Invalid)
                StopAction();
            return null;
        }
        #endregion

        #region StopAction
        /// <summary>
        /// Needs Initialize to have filled serviceUris, since the controller is built from those
        /// addresses.
        /// </summary>
        protected override string StopAction()
        {
            string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : null;
            OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, deviceTimeOffset, _user, _pwd);
            controller.Stop();
            return null;
        }
        #endregion

        #region Iris
        /// <summary>
        /// Iris control does nothing and returns null.
        /// </summary>
        protected override string Iris(IrisSubFunction subFunc)
        {
            return null;
        }
        #endregion

        #region Focus
        /// <summary>
        /// Does nothing for devices whose first supported version is below 2. Auto and Manual
        /// switch autofocus on or off. Far and Near send focus speeds of -0.5 and +0.5, and Stop
        /// sends 0.
        /// </summary>
        protected override string Focus(FocusSubFunction subFunc)
        {
            if(_onvifVersions[0].Major < 2)
                return null;

            string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : null;
            OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, deviceTimeOffset, _user, _pwd);
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    controller.AutoFocus(true);
                    break;
                case FocusSubFunction.Manual:
                    controller.AutoFocus(false);
                    break;
                case FocusSubFunction.Far:
                    controller.Focus(-0.5f);
                    break;
                case FocusSubFunction.Near:
                    controller.Focus(0.5f);
                    break;
                case FocusSubFunction.Stop:
                    controller.Focus(0);
                    break;
            }
            return null;
        }
        #endregion

        #region Preset
        /// <summary>
        /// Does nothing below version 2. The zero-based index becomes the one-based preset number
        /// used in Initialize, so index 0 addresses the preset listed at position 1. The name is
        /// used only by Set.
        /// </summary>
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            if(_onvifVersions[0].Major < 2)
                return null;
            string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : null;
            OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, deviceTimeOffset, _user, _pwd);
            switch (subFunc)
            {
                case PresetSubFunction.Set:
                    controller.SetPreset(index + 1, name);
                    break;
                case PresetSubFunction.Go:
                    controller.ShowPreset(index + 1);
                    break;
                case PresetSubFunction.Clear:
                    controller.ClearPreset(index + 1);
                    break;
            }
            return null;
        }
        #endregion

        #region Validation
        protected override void ValidateResponse(string resp)
        {

        }
        #endregion

        /// <summary>
        /// Null for devices below version 2; otherwise read from a newly built controller. Here a
        /// missing imaging service is passed as an empty string rather than null.
        /// </summary>
        public override string MediaUrl
        {
            get {
                if (_onvifVersions[0].Major < 2)
                    return null;
                string imageServiceUri = serviceUris.ContainsKey("http://www.onvif.org/ver20/imaging/wsdl") ? serviceUris["http://www.onvif.org/ver20/imaging/wsdl"] : string.Empty;
                OnvifPtz controller = new OnvifPtz(serviceUris["http://www.onvif.org/ver10/media/wsdl"], serviceUris["http://www.onvif.org/ver20/ptz/wsdl"], imageServiceUri, this.deviceTimeOffset, _user, _pwd);
                return controller.MediaUri;
            }
        }
    }
}
