/*
 * Drives a Canon VB network camera through its -wvhttp-01- CGI. info.cgi is read for the pan,
 * tilt, zoom and iris limits, the speed ranges and the current position, and move, stop, iris,
 * focus and preset-recall requests become control.cgi query strings that ProtocolIPBase.Send
 * issues. Presets and the manual iris value are kept in a per-camera JSON file under the user's
 * application data, named by IP address; a preset stores the raw pan, tilt and zoom read back from
 * the camera and is recalled as an absolute move. Initialize must run first: it loads _config,
 * which Iris and Preset dereference, and fills _speeds, which are zero until then, so every scaled
 * speed would also be zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Alderel.PTZ.Core.Data.Camera;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Alderel.PTZ.Core.Data;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    /// <summary>
    /// Create compares the first constructor argument of a type's first custom attribute with the
    /// requested protocol name; declared first here, this DisplayName supplies that name.
    /// </summary>
    [DisplayName("Canon")]
    [Browsable(true)]
    public class ProtocolIPCanonVB : ProtocolIPBase
    {
        /// <summary>
        /// One stored preset: its slot Index plus the camera's pan, tilt and zoom values as read
        /// from info.cgi, serialized to JSON.
        /// </summary>
        public class CanonVBPresetItem
        {
            public string Name { get; set; }
            public int Index { get; set; }
            public int Pan { get; set; }
            public int Tilt { get; set; }
            public int Zoom { get; set; }
        }

        /// <summary>
        /// Persisted state for one camera; the constructor's defaults (iris 16, no presets) are
        /// what a missing or unreadable file falls back to.
        /// </summary>
        public class CanonVBConfig
        {
            public int Iris { get; set; }
            public List<CanonVBPresetItem> Presets { get; set; }

            public CanonVBConfig()
            {
                Iris = 16;
                Presets = new List<CanonVBPresetItem>();
            }

            /// <summary>
            /// Upserts by index: an existing preset with the same index is overwritten in place,
            /// otherwise a new one is appended, so indexes stay unique. pos must hold pan, tilt and
            /// zoom in that order, as CurrentPosition returns them.
            /// </summary>
            public void AddPreset(int index, int[] pos)
            {
                CanonVBPresetItem preset = Presets.Find(p => p.Index == index);
                bool newOne = false;
                if (preset == null)
                {
                    preset = new CanonVBPresetItem();
                    newOne = true;
                }
                preset.Index = index;
                preset.Pan = pos[0];
                preset.Tilt = pos[1];
                preset.Zoom = pos[2];
                if (newOne) Presets.Add(preset);
            }
        }

        /// <summary>
        /// Min and max pairs. A tag's position in this array is the slot in _ranges that
        /// ParsePtzRanges fills, and PanIndex through IrisIndex address those slots.
        /// </summary>
        private static string[] RangeTags = new string[]{
                    "c.1.pan.limit.min",    "c.1.pan.limit.max",
                    "c.1.tilt.limit.min",   "c.1.tilt.limit.max",
                    "c.1.zoom.limit.min",   "c.1.zoom.limit.max",
                    "c.1.me.iris.min",      "c.1.me.iris.max"
                };
        /// <summary>
        /// Same pairing for _speeds; the pan, tilt and zoom index constants address this array too,
        /// so its order must match RangeTags.
        /// </summary>
        private static string[] SpeedTags = new string[]{
                    "c.1.pan.speed.min",    "c.1.pan.speed.max",
                    "c.1.tilt.speed.min",   "c.1.tilt.speed.max",
                    "c.1.zoom.speed.min",   "c.1.zoom.speed.max"
                };

        /// <summary>
        /// The order matches the array CurrentPosition returns and AddPreset reads: pan, tilt,
        /// zoom.
        /// </summary>
        private static string[] PositionTags = new string[]{
                    "c.1.pan",              "c.1.tilt",
                    "c.1.zoom"
                };

        private const int PanIndex = 0;     //range[0-1]
        private const int TiltIndex = 2;    //range[2-3]
        private const int ZoomIndex = 4;    //range[4-5]
        private const int IrisIndex = 6;    //range[6-7]

        private const string CgiPrefix = "-wvhttp-01-/";
        private const string ControlCgi = "control.cgi";

        public override string Prefix { get => CgiPrefix; }

        private CanonVBConfig _config;

        /// <summary>
        /// Creates the folder on every access, so reads and writes can rely on it existing; the
        /// file name is the IP address plus .json, which gives each camera its own presets.
        /// </summary>
        private string ConfigPath
        {
            get
            {
                string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string path = Path.Combine(folder, "Serial Port Tool", "PTZ Controller", "IPCam", "CanonVB");
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                return Path.Combine(path, _ip + ".json");
            }
        }

        /// <summary>
        /// Zero until ParsePtzRanges runs; a tag the camera does not report stays zero.
        /// </summary>
        private int[] _ranges = new int[RangeTags.Length];
        private int[] _speeds = new int[SpeedTags.Length];

        public ProtocolIPCanonVB()
        {
            // AutoIris is false to match Iris, which returns no command for Auto.
            Capabilities[PtzCapability.Focus] = true;
            Capabilities[PtzCapability.AutoFocus] = true;
            Capabilities[PtzCapability.Iris] = true;
            Capabilities[PtzCapability.AutoIris] = false;
            Capabilities[PtzCapability.Preset] = true;
        }

        /// <summary>
        /// Reachability test: any failure while fetching or parsing info.cgi, including a
        /// non-integer value, yields false. On success it also refreshes _ranges and _speeds.
        /// </summary>
        internal override bool TestOnline()
        {
            bool connected = false;
            try
            {
                ParsePtzRanges();
                connected = true;
            }
            catch (Exception)
            {
            }
            return connected;
        }

        /// <summary>
        /// Get Canon PTZ capability value range and speed range
        /// </summary>
        protected override string Initialize()
        {
            LoadVBConfig();
            ParsePtzRanges();

            // Null tells Send there is nothing to send; all the work is the file and HTTP reads
            // above, and an exception from ParsePtzRanges leaves the config loaded but the ranges
            // unset.
            return null;
        }

        /// <summary>
        /// Any read or parse failure, such as a missing or empty file or invalid JSON, replaces the
        /// config with defaults and overwrites the file, dropping stored presets and iris.
        /// </summary>
        private void LoadVBConfig()
        {
            string json;
            try
            {
                using (StreamReader reader = new StreamReader(ConfigPath))
                {
                    json = reader.ReadToEnd();
                    _config = JsonConvert.DeserializeObject<CanonVBConfig>(json);
                    // An empty file deserializes to null and is replaced with defaults as well.
                    if (_config == null) throw new InvalidDataException("The settings file is empty.");
                }
            }
            catch (Exception)
            {
                _config = new CanonVBConfig();
                // Writing the defaults back creates the file on first use; if this write fails,
                // its exception escapes LoadVBConfig.
                SaveVBConfig(ConfigPath);
            }
        }

        /// <summary>
        /// Rewrites the whole file with _config as indented JSON.
        /// </summary>
        private void SaveVBConfig(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                string json = JsonConvert.SerializeObject(_config, Formatting.Indented);
                writer.Write(json);
            }
        }

        private void ParsePtzRanges()
        {
            var result = HttpHelper.SendGet(RequestPrefix + CgiPrefix + "info.cgi", _auth, _user, _pwd);
            // Splitting on '\r' and '\n' separately leaves empty entries between them; those
            // contain no ":=" and are skipped.
            var parameters = result.Split("\r\n".ToCharArray());
            foreach (var para in parameters)
            {
                // Lines have the form tag:=value, and equalPos > 0 also rejects a line that starts
                // with ":=". For example, a line c.1.pan.speed.max:=N stores N in _speeds[1].
                int equalPos = para.IndexOf(":=");
                if (equalPos > 0)
                {
                    var tag = para.Substring(0, equalPos);
                    var val = para.Substring(equalPos + 2);
                    var index = Array.IndexOf(RangeTags, tag);
                    if (index >= 0)
                    {
                        // int.Parse throws on a non-integer value, which aborts the parse with the
                        // earlier entries already stored.
                        _ranges[index] = int.Parse(val);
                    }
                    else
                    {
                        index = Array.IndexOf(SpeedTags, tag);
                        if (index >= 0)
                        {
                            _speeds[index] = int.Parse(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches info.cgi again and returns pan, tilt and zoom; a tag missing from the reply
        /// leaves 0 in its slot.
        /// </summary>
        private int[] CurrentPosition()
        {
            var result = HttpHelper.SendGet(RequestPrefix + CgiPrefix + "info.cgi", _auth, _user, _pwd);
            var parameters = result.Split("\r\n".ToCharArray());
            var positions = new int[3];
            foreach (var para in parameters)
            {
                int equalPos = para.IndexOf(":=");
                if (equalPos > 0)
                {
                    var tag = para.Substring(0, equalPos);
                    var val = para.Substring(equalPos + 2);
                    var index = Array.IndexOf(PositionTags, tag);
                    if (index >= 0) positions[index] = int.Parse(val);
                }
            }
            return positions;
        }

        /// <summary>
        /// Maps the compass direction to pan and tilt words, scales each speed from
        /// 0..MaxSourceValue onto the camera's speed range, and joins the parts into one
        /// control.cgi query.
        /// </summary>
        protected override string FreeMove(byte[] coordinates)
        {
            FreeMoveItem item = new FreeMoveItem(coordinates);
            string panDirection = null, tiltDirection = null, zoomDirection = null;

            int panTiltSpeedX = 0, panTiltSpeedY = 0, zoomSpeed = 0;

            switch (item.PanTiltWay)
            {
                case Direction.East:
                    panDirection = "right";
                    break;
                case Direction.West:
                    panDirection = "left";
                    break;
                case Direction.North:
                    tiltDirection = "up";
                    break;
                case Direction.South:
                    tiltDirection = "down";
                    break;
                case Direction.NorthEast:
                    panDirection = "right";
                    tiltDirection = "up";
                    break;
                case Direction.NorthWest:
                    panDirection = "left";
                    tiltDirection = "up";
                    break;
                case Direction.SouthEast:
                    panDirection = "right";
                    tiltDirection = "down";
                    break;
                case Direction.SouthWest:
                    panDirection = "left";
                    tiltDirection = "down";
                    break;
                default:
                    break;
            }

            // A zero speed forces "stop" whatever the direction. An axis therefore always gets a
            // parameter unless its speed is positive and the direction names no movement on it;
            // for example, North with a positive PanSpeed omits the pan parameter entirely.
            if (item.PanSpeed > 0)
                panTiltSpeedX = ScaleRange(item.PanSpeed, 0, MaxSourceValue, _speeds[PanIndex], _speeds[PanIndex + 1]);
            else
                panDirection = "stop";

            if (item.TiltSpeed > 0)
                panTiltSpeedY = ScaleRange(item.TiltSpeed, 0, MaxSourceValue, _speeds[TiltIndex], _speeds[TiltIndex + 1]);
            else
                tiltDirection = "stop";

            switch (item.ZoomWay)
            {
                case Direction.ZoomIn:
                    zoomDirection = "tele";
                    break;
                case Direction.ZoomOut:
                    zoomDirection = "wide";
                    break;
                default:
                    break;
            }

            // Zoom follows the same rule: a positive speed with no zoom direction omits the zoom
            // parameter.
            if (item.ZoomSpeed > 0)
                zoomSpeed = ScaleRange(item.ZoomSpeed, 0, MaxSourceValue, _speeds[ZoomIndex], _speeds[ZoomIndex + 1]);
            else
                zoomDirection = "stop";

            var paramList = new List<string>();
            if (!string.IsNullOrEmpty(panDirection)) paramList.Add(string.Format("pan={0}&pan.speed={1}", panDirection, panTiltSpeedX));
            if (!string.IsNullOrEmpty(tiltDirection)) paramList.Add(string.Format("tilt={0}&tilt.speed={1}", tiltDirection, panTiltSpeedY));
            if (!string.IsNullOrEmpty(zoomDirection)) paramList.Add(string.Format("zoom={0}&zoom.speed={1}", zoomDirection, zoomSpeed));

            // Example: East with PanSpeed 32 and zero tilt and zoom speeds yields
            // control.cgi?pan=right&pan.speed=S&tilt=stop&tilt.speed=0&zoom=stop&zoom.speed=0,
            // where S is 32 scaled onto the pan speed range.
            return CgiPrefix + ControlCgi + "?" + string.Join("&", paramList);
        }

        /// <summary>
        /// Stops all three axes in a single request.
        /// </summary>
        protected override string StopAction()
        {
            return CgiPrefix + ControlCgi + "?pan=stop&tilt=stop&zoom=stop";
        }

        /// <summary>
        /// Requires Initialize to have loaded _config. Open and Close step the stored value by one
        /// within the iris range in _ranges. At a limit, and for Auto, Manual and Stop, the result
        /// is empty, so Send issues nothing.
        /// </summary>
        protected override string Iris(IrisSubFunction subFunc)
        {
            // Steps from the locally stored iris, not from a value read back from the camera. The
            // new value lives in _config and reaches the file only when a preset change saves it.
            int value = _config.Iris;
            string cmd = string.Empty;
            switch (subFunc)
            {
                case IrisSubFunction.Auto:
                    break;
                case IrisSubFunction.Manual:
                    break;
                case IrisSubFunction.Open:
                    if (value < _ranges[IrisIndex + 1])
                    {
                        value++;
                        _config.Iris = value;
                        cmd = string.Format("{0}{1}?me.iris={2}", CgiPrefix, ControlCgi, value);
                    }
                    break;
                case IrisSubFunction.Close:
                    if (value > _ranges[IrisIndex])
                    {
                        value--;
                        _config.Iris = value;
                        cmd = string.Format("{0}{1}?me.iris={2}", CgiPrefix, ControlCgi, value);
                    }
                    break;
                case IrisSubFunction.Stop:
                    break;
            }

            return cmd;
        }

        /// <summary>
        /// Each listed sub-function becomes a focus= word; an unlisted value yields an empty focus=
        /// parameter.
        /// </summary>
        protected override string Focus(FocusSubFunction subFunc)
        {
            string value = string.Empty;
            switch (subFunc)
            {
                case FocusSubFunction.Auto:
                    value = "auto";
                    break;
                case FocusSubFunction.Manual:
                    value = "manual";
                    break;
                case FocusSubFunction.Far:
                    value = "far";
                    break;
                case FocusSubFunction.Near:
                    value = "near";
                    break;
                case FocusSubFunction.Stop:
                    value = "stop";
                    break;
            }
            return CgiPrefix + ControlCgi + "?focus=" + value;
        }

        /// <summary>
        /// Presets exist only in the JSON file: Set reads the current position and stores it, Go
        /// replays it as an absolute pan/tilt/zoom move, and Clear removes it. Only Go returns a
        /// command; Set and Clear return empty, so Send issues nothing.
        /// </summary>
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            string cmd = string.Empty;
            CanonVBPresetItem preset;
            switch (subFunc)
            {
                case PresetSubFunction.Go:
                    // An index that was never set finds no preset and returns an empty command.
                    preset = _config.Presets.Find(p => p.Index == index);
                    if (preset != null)
                        cmd = string.Format("{0}{1}?pan={2}&tilt={3}&zoom={4}",
                            CgiPrefix, ControlCgi, preset.Pan, preset.Tilt, preset.Zoom);
                    break;
                case PresetSubFunction.Set:
                    var positions = CurrentPosition();
                    _config.AddPreset(index, positions);
                    // Saved immediately, so the preset survives a restart; this also writes any
                    // iris change made since loading.
                    SaveVBConfig(ConfigPath);
                    break;
                case PresetSubFunction.Clear:
                    preset = _config.Presets.Find(p => p.Index == index);
                    if (preset != null)
                    {
                        _config.Presets.Remove(preset);
                        SaveVBConfig(ConfigPath);
                    }
                    break;
            }

            return cmd;
        }

        /// <summary>
        /// Accepts every response body without checking it.
        /// </summary>
        protected override void ValidateResponse(string resp)
        {
        }
    }
}
