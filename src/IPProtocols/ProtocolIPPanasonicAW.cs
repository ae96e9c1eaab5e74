/*
 * Controls a Panasonic AW camera over HTTP by wrapping commands built by an inner
 * ProtocolPanasonicAW in a CGI query string. Each control method first has the inner protocol
 * Prepare a command into its Data buffer, then packs that buffer with PackCgi, so the two calls
 * must stay in that order. Online testing and Initialize only fetch a status page. Settings edited
 * in a dialog or loaded from text are kept here and also passed to the inner protocol.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using System.Text;
using System;

using Alderel.Share;

using ALDEREL.PTZ.Core.Forms;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    [DisplayName("Panasonic AW")]
    [Browsable(false)]
    public class ProtocolIPPanasonicAW : ProtocolIPBase
    {
        /// <summary>
        /// Path of the CGI that PackCgi targets; the prepared command goes in its cmd parameter.
        /// </summary>
        private const string CgiPrefix = "cgi-bin/aw_ptz";
        private ProtocolPanasonicAW _protocol;
        private PropertyPanasonicAW _properties;

        public override string Prefix
        {
            get { return "cgi-bin/"; }
        }

        #region Ctor
        public ProtocolIPPanasonicAW()
        {
            _protocol = new ProtocolPanasonicAW();

            capabilities[PtzCapability.Focus] = true;
            capabilities[PtzCapability.AutoFocus] = false;
            capabilities[PtzCapability.AutoIris] = true;

            Capabilities[PtzCapability.Preset] = true;

            capabilities[PtzCapability.Properties] = true;
        }
        #endregion

        #region Protocol
        /// <summary>
        /// All request and responses are handled via cgi with http protocol.
        /// </summary>
        private string PackCgi()
        {
            // Reads only the first Length bytes of the prepared buffer as ASCII, drops trailing
            // carriage returns and URL-encodes the rest. Example: prepared text '#A1\r' becomes
            // 'cgi-bin/aw_ptz?cmd=%23A1&res=1'.
            string str = Encoding.ASCII.GetString(_protocol.Data, 0, _protocol.Length);
            str = str.TrimEnd('\r');
            str = HttpUtility.UrlEncode(str);
            return CgiPrefix + "?cmd=" + str + "&res=1";
        }
        #endregion

        #region Online
        /// <summary>
        /// Online when the camdata page can be fetched; any exception means offline.
        /// </summary>
        internal override bool TestOnline()
        {
            bool status = false;

            try
            {
                CamData();
                status = true;
            }
            catch (Exception)
            {
            }

            return status;
        }
        #endregion

        #region Initialize
        protected override string Initialize()
        {
            CamData();
            return null;
        }

        private void CamData()
        {
            // The response is not read; only whether the request succeeds matters.
            string url = "live/camdata.html";
            HttpHelper.SendGet(RequestPrefix + url, _auth, _user, _pwd);
        }
        #endregion

        #region FreeMove
        protected override string FreeMove(byte[] coordinates)
        {
            _protocol.Prepare(PtzFunction.FreeMove, coordinates);
            return PackCgi();
        }
        #endregion

        #region StopAction
        protected override string StopAction()
        {
            _protocol.Prepare(PtzFunction.StopAction, null);
            return PackCgi();
        }
        #endregion

        #region Focus
        protected override string Focus(FocusSubFunction subFunc)
        {
            // The sub-function's enum value is passed as the single payload byte. Iris does the
            // same, and Preset passes the sub-function and the index as two bytes.
            _protocol.Prepare(PtzFunction.Focus, new byte[] { (byte)subFunc });
            return PackCgi();
        }
        #endregion

        #region Iris
        protected override string Iris(IrisSubFunction subFunc)
        {
            _protocol.Prepare(PtzFunction.Iris, new byte[] { (byte)subFunc });
            return PackCgi();
        }
        #endregion

        #region Preset
        protected override string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            _protocol.Prepare(PtzFunction.Preset, new byte[] { (byte)subFunc, index });
            return PackCgi();
        }
        #endregion

        #region ValidateResponse
        protected override void ValidateResponse(string resp)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Shows the settings dialog filled with the current properties. On Cancel the old
        /// properties are kept, but they are still serialized and passed to the inner protocol.
        /// </summary>
        public override string ShowProperties()
        {
            frmPanasonicAW form = new frmPanasonicAW() { Properties = _properties };
            if (form.ShowDialog() == DialogResult.OK)
            {
                _properties = form.Properties;
            }
            string text = SerializationHelper<PropertyPanasonicAW>.SaveToString(_properties);
            // The inner protocol builds the commands, so it gets the same settings.
            _protocol.SetProperties(text);
            return text;
        }

        /// <summary>
        /// The base class and the inner protocol get the raw text first. A local copy is then
        /// parsed, falling back to defaults when the text does not load.
        /// </summary>
        public override void SetProperties(string properties)
        {
            base.SetProperties(properties);
            _protocol.SetProperties(properties);
            _properties = SerializationHelper<PropertyPanasonicAW>.LoadFromString(properties);
            if (_properties == null)
            {
                _properties = new PropertyPanasonicAW();
            }
        }
        #endregion
    }
}
