/*
 * Drives the protocol drivers' modal settings dialogs without a user. A WinForms timer finds the
 * open modal form, sets named controls and clicks OK or Cancel. The tests compare the serialized
 * settings strings that ShowProperties returns after OK and after Cancel.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Alderel.Share;
using ALDEREL.PTZ.Core.IPProtocols;
using Xunit;

namespace ALDEREL.PTZ.Core.Tests
{
    /// <summary>
    /// Answers the settings dialogs the way a user does, under Xvfb.
    /// </summary>
    public class SettingsDialogTests
    {
        /// <summary>
        /// The timer polls every 50 ms from the message loop that the modal dialog pumps, until a
        /// visible modal form appears. Each edit targets exactly one control found anywhere in the
        /// form's control tree. A checkbox is checked for any non-zero value; otherwise the control
        /// is cast to NumericUpDown. The finally block disposes the timer even if showing the
        /// dialog throws.
        /// </summary>
        private static string Answer(Func<string> showProperties, bool confirm, params (string Name, decimal Value)[] edits)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                // Stopping first keeps later ticks from editing or clicking again while the dialog
                // closes.
                timer.Stop();
                foreach (var edit in edits)
                {
                    Control control = form.Controls.Find(edit.Name, true).Single();
                    if (control is CheckBox box)
                        box.Checked = edit.Value != 0;
                    else
                        ((NumericUpDown)control).Value = edit.Value;
                }
                ((Button)(confirm ? form.AcceptButton : form.CancelButton)).PerformClick();
            };
            timer.Start();
            try
            {
                return showProperties();
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Fact]
        public void SonyDialogReturnsEditedSettingsOnOkAndKeepsThemOnCancel()
        {
            ProtocolBase sony = ProtocolBase.Create("Sony(VISCA)");
            sony.SetProperties("");

            // A value of 0 clears the IsConstantZoom checkbox.
            string edited = Answer(sony.ShowProperties, true, ("IsConstantZoom", 0), ("ZoomSpeedMax", 5), ("CommandDelay", 120));
            // Cancelling must return the settings accepted on OK, not the defaults, and ignore the
            // pending ZoomSpeedMax edit.
            string cancelled = Answer(sony.ShowProperties, false, ("ZoomSpeedMax", 2));
            ProtocolBase restored = ProtocolBase.Create("Sony(VISCA)");
            restored.SetProperties(edited);

            PropertySony properties = SerializationHelper<PropertySony>.LoadFromString(edited);
            Assert.False(properties.IsConstantZoom);
            // ZoomSpeedMin was not edited, so it keeps its default of 0.
            Assert.Equal(0, properties.ZoomSpeedMin);
            Assert.Equal(5, properties.ZoomSpeedMax);
            Assert.Equal(120, properties.CommandDelay);
            Assert.Equal(edited, cancelled);
            // A new driver loaded from the edited text must show the same settings.
            Assert.Equal(edited, Answer(restored.ShowProperties, false));
        }

        [Fact]
        public void PanasonicAWDialogsShowDefaultsAndReturnEditedSettings()
        {
            ProtocolBase serial = ProtocolBase.Create("Panasonic AW");
            ProtocolIPBase ip = ProtocolIPBase.Create("Panasonic AW");
            // Only the IP driver gets explicit null settings; the serial driver keeps its
            // defaults.
            ip.SetProperties(null);

            string serialText = Answer(serial.ShowProperties, true, ("IrisStep", 10));
            string ipText = Answer(ip.ShowProperties, true, ("PTMode", 1));
            string ipCancelled = Answer(ip.ShowProperties, false, ("PTMode", 0));

            var serialProperties = SerializationHelper<PropertyPanasonicAW>.LoadFromString(serialText);
            var ipProperties = SerializationHelper<PropertyPanasonicAW>.LoadFromString(ipText);
            Assert.Equal(0, serialProperties.PTMode);
            Assert.Equal(10, serialProperties.IrisStep);
            Assert.Equal(1, ipProperties.PTMode);
            // Untouched fields keep their defaults: IrisStep 5 on IP, and PTMode 0 on serial.
            Assert.Equal(5, ipProperties.IrisStep);
            Assert.Equal(ipText, ipCancelled);
        }
    }
}
