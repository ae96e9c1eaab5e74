using ALDEREL.PTZ.Core.OnvifImagingServiceReference;
using ALDEREL.PTZ.Core.OnvifMediaServiceReference;
using ALDEREL.PTZ.Core.OnvifPtzServiceReference;

namespace ALDEREL.PTZ.Core.Onvif
{
    /// <summary>
    /// Drives an ONVIF device through its first media profile. Preset positions are 1-based
    /// indexes into the device's preset list.
    /// </summary>
    internal class OnvifPtz
    {
        private readonly MediaClient _media;
        private readonly PTZClient _ptz;
        private readonly ImagingClient _imaging;
        private readonly Profile _profile;

        /// <summary>
        /// The constructor already makes a network call (GetProfiles), so it throws when the device
        /// is unreachable or rejects the credentials.
        /// </summary>
        public OnvifPtz(string mediaUri, string ptzUri, string imagingUri, double deviceTimeOffset, string user, string pwd)
        {
            _media = OnvifServices.GetOnvifMediaClient(mediaUri, deviceTimeOffset, user, pwd);
            _ptz = OnvifServices.GetOnvifPTZClient(ptzUri, deviceTimeOffset, user, pwd);
            // Without an imaging URI the device still works for PTZ, but the focus calls throw
            // UnsupportedException.
            if (!string.IsNullOrEmpty(imagingUri))
                _imaging = OnvifServices.GetOnvifImagingClient(imagingUri, deviceTimeOffset, user, pwd);
            // Only the first profile is ever used. An empty profile list throws here.
            _profile = _media.GetProfiles()[0];
        }

        public string MediaUri
        {
            get
            {
                // Every read of this property asks the camera again for an RTSP unicast URI.
                var setup = new StreamSetup { Stream = "RTP-Unicast", Transport = new Transport { Protocol = "RTSP" } };
                return _media.GetStreamUri(setup, _profile.token).Uri;
            }
        }

        public PTZPreset[] EnumPresets()
        {
            // A reply with no presets is treated as an empty list.
            return _ptz.GetPresets(_profile.token) ?? new PTZPreset[0];
        }

        public void Pan(float speed)
        {
            PanTilt(speed, 0);
        }

        public void Tilt(float speed)
        {
            PanTilt(0, speed);
        }

        public void PanTilt(float panSpeed, float tiltSpeed)
        {
            // Pan and Tilt send 0 for the other axis, so they stop its motion. Zoom is left null
            // and keeps its motion.
            _ptz.ContinuousMove(_profile.token, new PTZSpeed { PanTilt = new Vector2D { x = panSpeed, y = tiltSpeed } });
        }

        public void Zoom(float speed)
        {
            _ptz.ContinuousMove(_profile.token, new PTZSpeed { Zoom = new Vector1D { x = speed } });
        }

        public void Stop()
        {
            _ptz.Stop(_profile.token, true, true);
        }

        public void AutoFocus(bool auto)
        {
            var settings = new ImagingSettings20 { Focus = new FocusConfiguration20 { AutoFocusMode = auto ? "AUTO" : "MANUAL" } };
            Imaging.SetImagingSettings(_profile.VideoSourceConfiguration.SourceToken, settings, false);
        }

        /// <summary>
        /// Moves the focus continuously at speed; 0 stops it.
        /// </summary>
        public void Focus(float speed)
        {
            string source = _profile.VideoSourceConfiguration.SourceToken;
            // The comparison is exact: only a speed of exactly 0 stops the focus, and any other
            // value moves it.
            if (speed == 0)
                Imaging.Stop(source);
            else
                Imaging.Move(source, new FocusMove { Continuous = new ContinuousFocus { Speed = speed } });
        }

        /// <summary>
        /// Stores the current position at an existing position, or as a new preset past the end
        /// of the list.
        /// </summary>
        public void SetPreset(int position, string name)
        {
            // Positions are looked up fresh on every call, so removing a preset shifts the
            // positions after it. A position out of range sends a null token, which asks the
            // device for a new preset.
            PTZPreset preset = Find(position);
            // An empty name is sent as null, leaving the name to the device.
            _ptz.SetPreset(_profile.token, string.IsNullOrEmpty(name) ? null : name, preset == null ? null : preset.token);
        }

        public void ShowPreset(int position)
        {
            PTZPreset preset = Find(position);
            // An out-of-range position does nothing and raises no error.
            if (preset != null)
                _ptz.GotoPreset(_profile.token, preset.token);
        }

        public void ClearPreset(int position)
        {
            PTZPreset preset = Find(position);
            if (preset != null)
                _ptz.RemovePreset(_profile.token, preset.token);
        }

        private PTZPreset Find(int position)
        {
            PTZPreset[] presets = EnumPresets();
            // With 3 presets, position 3 gives presets[2], while positions 0 and 4 give null.
            return position >= 1 && position <= presets.Length ? presets[position - 1] : null;
        }

        private ImagingClient Imaging
        {
            get
            {
                if (_imaging == null)
                    throw new UnsupportedException("The device has no imaging service.");
                return _imaging;
            }
        }
    }
}
