// STAND-IN: this file is part of a stand-in camera, not a real device.
using System.Collections.Generic;

namespace StubCamera
{
    /// <summary>
    /// What the stand-in camera knows about itself. Motions are signed speeds: pan plus is
    /// right, tilt plus is up, zoom plus is tele, focus plus is far; 0 is stopped.
    /// </summary>
    public class CameraState
    {
        public class PresetPosition
        {
            public string Token { get; set; }
            public string Name { get; set; }
            public int Pan { get; set; }
            public int Tilt { get; set; }
            public int Zoom { get; set; }
        }

        public int PanSpeed { get; set; }
        public int TiltSpeed { get; set; }
        public int ZoomSpeed { get; set; }
        public int FocusMove { get; set; }
        public string FocusMode { get; set; } = "auto";
        public int FocusPosition { get; set; } = 0x1000;
        public string IrisMode { get; set; } = "auto";
        public int Iris { get; set; } = 16;

        public int Pan { get; set; }
        public int Tilt { get; set; }
        public int Zoom { get; set; }

        /// <summary>
        /// The speed of the last preset recall, 0 when the camera's default was used.
        /// </summary>
        public int RecallSpeed { get; set; }

        public Dictionary<int, PresetPosition> Presets { get; } = new Dictionary<int, PresetPosition>();

        // The camera's limits, as it reports them.
        public int PanMin { get; set; } = -17000;
        public int PanMax { get; set; } = 17000;
        public int TiltMin { get; set; } = -2000;
        public int TiltMax { get; set; } = 9000;
        public int ZoomMin { get; set; } = 0;
        public int ZoomMax { get; set; } = 10000;
        public int IrisMin { get; set; } = 2;
        public int IrisMax { get; set; } = 21;
        public int PanTiltMaxSpeed { get; set; } = 1000;
        public int ZoomMaxSpeed { get; set; } = 7;
        public int PanTiltMaxVelocity { get; set; } = 24;

        public void StorePreset(int index, string name)
        {
            Presets[index] = new PresetPosition { Name = name, Pan = Pan, Tilt = Tilt, Zoom = Zoom };
        }

        public void RecallPreset(int index, int speed)
        {
            PresetPosition preset;
            if (!Presets.TryGetValue(index, out preset))
                return;
            Pan = preset.Pan;
            Tilt = preset.Tilt;
            Zoom = preset.Zoom;
            RecallSpeed = speed;
        }
    }
}
