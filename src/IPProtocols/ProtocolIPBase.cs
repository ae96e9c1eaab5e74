/*
 * Provides the shared base for IP camera PTZ protocols. Create picks a subclass by name through
 * reflection, Initialize(ip, ...) stores connection details, and Send turns a PtzFunction request
 * into command text from the subclass and sends each command as an HTTP GET under RequestPrefix.
 * Subclasses supply that text by overriding the abstract and virtual hooks, and may join several
 * commands with '|'. Initialize with connection details must run before Send or SendCgi, because
 * both build URLs from _ip and _port and pass the stored credentials.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

using Alderel.PTZ.Core.Data;
using Alderel.PTZ.Core.Data.Camera;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    public abstract class ProtocolIPBase
    {
        /// <summary>
        /// Top of the incoming speed scale; subclasses map speeds from 0 up to this value onto
        /// device ranges with ScaleRange.
        /// </summary>
        protected const int MaxSourceValue = 64;

        /// <summary>
        /// Milliseconds that Send sleeps after each command it issues successfully.
        /// </summary>
        protected int CommandInterval = 100;
        protected string _ip;
        protected string _user;
        protected string _pwd;
        protected int _port;
        protected AuthenticationType _auth;
        protected string _rawProperties;

        /// <summary>
        /// Filled by subclass constructors through the Capabilities property; a capability with no
        /// entry is absent from the dictionary.
        /// </summary>
        protected Dictionary<PtzCapability, bool> capabilities = new Dictionary<PtzCapability, bool>();

        public Preset[] InDevicePresets { get; set; }
        /// <summary>
        /// Selects how Send issues commands; only "GET" actually sends a request.
        /// </summary>
        protected string _method = "GET";

        /// <summary>
        /// Scans every type in the assembly holding Controller and instantiates the ProtocolIPBase
        /// subclass whose first custom attribute has a first constructor argument equal to
        /// protocol. The loop does not stop at a match, so with several matches the last one found
        /// wins; with none the result is null.
        /// </summary>
        public static ProtocolIPBase Create(string protocol)
        {
            ProtocolIPBase result = null;

            Assembly assembly = Assembly.GetAssembly(typeof(Controller));

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && type.IsSubclassOf(typeof(ProtocolIPBase)))
                {
                    List<CustomAttributeData> attributes = new List<CustomAttributeData>(type.CustomAttributes);
                    if (attributes.Count > 0)
                    {
                        string name = attributes[0].ConstructorArguments[0].Value as string;
                        if (name == protocol)
                        {
                            // CreateInstance uses the public parameterless constructor, so
                            // subclasses set their capabilities there.
                            result = assembly.CreateInstance(type.FullName) as ProtocolIPBase;
                        }
                    }
                }
            }
            return result;
        }

        internal abstract bool TestOnline();

        protected abstract string Initialize();

        protected abstract string FreeMove(byte[] coordinates);

        protected abstract string StopAction();

        public virtual string MediaUrl { get => string.Empty; }

        protected abstract void ValidateResponse(string resp);

        public void Initialize(string ip, int port, AuthenticationType auth, string user, string pwd)
        {
            _ip = ip;
            _port = port;
            _auth = auth;
            _user = user;
            _pwd = pwd;
        }

        public void Send(PtzFunction toDoType, byte[] extraData)
        {
            string text = string.Empty;

            switch (toDoType)
            {
                case PtzFunction.Initialization:
                    text = Initialize();
                    break;
                case PtzFunction.SelectCamera:
                    break;
                case PtzFunction.FreeMove:
                    text = FreeMove(extraData);
                    break;
                case PtzFunction.StopAction:
                    text = StopAction();
                    break;
                case PtzFunction.Iris:
                    // For Iris and Focus, extraData[0] carries the sub-function.
                    text = Iris((IrisSubFunction)extraData[0]);
                    break;
                case PtzFunction.Focus:
                    text = Focus((FocusSubFunction)extraData[0]);
                    break;
                // Preset layout: byte 0 is the sub-function, byte 1 the preset index, and any
                // bytes after that are decoded as a UTF-8 name. A two-byte array gives an empty
                // name.
                case PtzFunction.Preset:
                    string name = string.Empty;
                    if (extraData.Length > 1)
                    {
                        byte[] nameBytes = new byte[extraData.Length - 2];
                        for (int i = 0; i < nameBytes.Length; i++)
                        {
                            nameBytes[i] = extraData[i + 2];
                        }
                        name = Encoding.UTF8.GetString(nameBytes);
                    }
                    text = Preset((PresetSubFunction)extraData[0], extraData[1], name);
                    break;
                case PtzFunction.TestOnline:
                    // A failed check becomes an exception, so the caller sees it the same way as a
                    // failed send.
                    if (!TestOnline()) throw new Exception("Connection failed. ");
                    break;
                case PtzFunction.LivePreview:
                    LivePreview();
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(text))
            {
                // A protocol may return several commands joined by '|'. Each is sent on its own,
                // with a CommandInterval pause after it, and a failing command does not stop the
                // ones after it; the first failure is thrown once they have all been sent.
                Exception error = null;
                string[] commands = text.Split("|".ToCharArray());
                foreach (string cmd in commands)
                {
                    try
                    {
                        switch (_method)
                        {
                            case "GET":
                                string url = RequestPrefix + cmd;
                                var result = HttpHelper.SendGet(url, _auth, _user, _pwd);
                                ValidateResponse(result);
                                break;
                            case "POST":
                                break;
                        }
                        // The pause runs only when the command succeeded; a throw from the request
                        // or ValidateResponse skips it.
                        Thread.Sleep(CommandInterval);
                    }
                    catch (Exception e)
                    {
                        if (error == null) error = e;
                    }
                }
                if (error != null) throw error;
            }
        }

        /// <summary>
        /// Sends one raw command path with the stored credentials and returns the response body
        /// unchecked, bypassing ValidateResponse and the pause.
        /// </summary>
        public string SendCgi(string command)
        {
            return HttpHelper.SendGet(RequestPrefix + command, _auth, _user, _pwd);
        }

        private void LivePreview()
        {

        }

        /// <summary>
        /// Default for protocols without iris control; Send does not catch the
        /// UnsupportedException, so it reaches the caller.
        /// </summary>
        protected virtual string Iris(IrisSubFunction subFunc)
        {
            throw new UnsupportedException("Not implemented");
        }

        protected virtual string Focus(FocusSubFunction subFunc)
        {
            throw new UnsupportedException("Not implemented");
        }

        protected virtual string Preset(PresetSubFunction subFunc, byte index, string name = null)
        {
            throw new UnsupportedException("Not implemented");
        }

        protected string RequestPrefix
        {
            get
            {
                return string.Format("http://{0}:{1}/", _ip, _port);
            }
        }

        public virtual string Prefix { get => string.Empty; }

        /// <summary>
        /// Maps val linearly from [srcMin, srcMax] onto [dstMin, dstMax] using integer arithmetic,
        /// which truncates. Example: val 32 from 0..64 onto 1..100 gives 1 + 32*99/64 = 1 + 49 =
        /// 50.
        /// </summary>
        protected int ScaleRange(byte val, int srcMin, int srcMax, int dstMin, int dstMax)
        {
            return dstMin + (val - srcMin) * (dstMax - dstMin) / (srcMax - srcMin);
        }

        /// <summary>
        /// The base class only stores the raw string.
        /// </summary>
        public virtual void SetProperties(string properties)
        {
            _rawProperties = properties;
        }

        public virtual string ShowProperties()
        {
            return string.Empty;
        }

        /// <summary>
        /// The setter replaces the whole dictionary, not individual entries.
        /// </summary>
        public virtual Dictionary<PtzCapability, bool> Capabilities
        {
            get { return capabilities; }
            set { capabilities = value; }
        }
    }
}
