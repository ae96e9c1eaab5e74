/*
 * Base class for camera pan-tilt-zoom protocol implementations. Create scans the assembly that
 * holds Controller for ProtocolBase subclasses whose first custom attribute names the requested
 * protocol, and instantiates the match. Prepare then routes each PtzFunction and its extraData
 * bytes to the abstract or virtual handler that a subclass overrides. The data field, exposed
 * through Data, is never assigned here, so it stays null until a subclass sets it. Capabilities
 * start with Focus, Iris and Preset enabled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NLog;
using ALDEREL.PTZ.Core.Output;

namespace ALDEREL.PTZ.Core
{
    public abstract class ProtocolBase
    {
        protected byte[] data;

        protected int length;

        protected bool repeatable = false;
        protected int rate = 100;
        protected byte address;
        protected List<PropertyItem> properties = new List<PropertyItem>();
        protected List<byte[]> extraCommands;

        /// <summary>
        /// Holds the string passed to SetProperties exactly as given; nothing in this class parses
        /// it.
        /// </summary>
        protected string rawProperties;

        protected Logger _logger = LogManager.GetCurrentClassLogger();

        protected abstract void FreeMove(byte[] coordinates);

        protected abstract void StopAction();

        /// <summary>	
        /// Internal constructor, forbids creation outside the assembly.
        /// </summary>
        internal ProtocolBase() 
        {
            // The capabilities field initializer runs before this constructor body even though it
            // appears later in the class, so the dictionary already exists here.
            capabilities[PtzCapability.Focus] = true;
            capabilities[PtzCapability.Iris] = true;
            capabilities[PtzCapability.Preset] = true;
        }

        #region Static function.
        /// <summary>
        /// Returns null when no subclass matches. The loop never breaks, so if several subclasses
        /// carry the same name, the last one found is returned.
        /// </summary>
        public static ProtocolBase Create(string protocol)
        {
            ProtocolBase inst = null;
            Assembly assembly = Assembly.GetAssembly(typeof(Controller));

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && type.IsSubclassOf(typeof(ProtocolBase)))
                {
                    // Only the first custom attribute is checked. If that attribute has no
                    // constructor arguments, indexing it throws. If its first argument is not a
                    // string, the cast yields null and the type never matches.
                    List<CustomAttributeData> attributes = new List<CustomAttributeData>(type.CustomAttributes);
                    if (attributes.Count > 0)
                    {
                        String name = attributes[0].ConstructorArguments[0].Value as String;

                        if (name == protocol)
                        {
                            // Instantiates the type by its full name through a parameterless
                            // constructor.
                            inst = assembly.CreateInstance(type.FullName) as ProtocolBase;
                        }
                    }
                }
            }
            return inst;
        }

        
        #endregion

        #region Interface.
        /// <summary>	
        /// Prepare data before run controller.
        /// </summary>
        /// <param name="toDoType">Ptz function type.</param>
        public void Prepare(PtzFunction toDoType, byte[] extraData)
        {
            // In extraData, byte 0 is the sub-function and byte 1 is the index used by Preset and
            // AUX. FreeMove receives the whole array. Initialization, SelectCamera and StopAction
            // never read extraData, so null is fine for them, while the other cases throw on a
            // null or too-short array. For example, Preset with {s, 5} calls
            // Preset((PresetSubFunction)s, 5).
            switch (toDoType)
            {
                case PtzFunction.Initialization:
                    Initialize();
                    break;
                case PtzFunction.SelectCamera:
                    SelectCamera();
                    break;
                case PtzFunction.FreeMove:
                    FreeMove(extraData);
                    break;
                case PtzFunction.StopAction:
                    StopAction();
                    break;
                case PtzFunction.Iris:
                    Iris((IrisSubFunction)extraData[0]);
                    break;
                case PtzFunction.Focus:
                    Focus((FocusSubFunction)extraData[0]);
                    break;
                case PtzFunction.Preset:
                    Preset((PresetSubFunction)extraData[0], extraData[1]);
                    break;
                case PtzFunction.Menu:
                    Menu((MenuSubFunction)extraData[0]);
                    break;
                case PtzFunction.AUX:
                    AUX((AuxSubFunction)extraData[0], extraData[1]);
                    break;
                default:
                    // Any value not listed above, such as an undefined enum value, ends here.
                    throw new Exception("Invalid function type. ");
            }
        }

        /// <summary>
        /// Initialize and SelectCamera do nothing unless overridden, whereas Iris, Focus, Preset
        /// and Menu throw UnsupportedException.
        /// </summary>
        protected virtual void Initialize() { }

        protected virtual void SelectCamera() { }

        protected virtual void Iris(IrisSubFunction subFunc) { throw new UnsupportedException("Not implemented"); }

        protected virtual void Focus(FocusSubFunction subFunc) { throw new UnsupportedException("Not implemented"); }

        protected virtual void Preset(PresetSubFunction subFunc, byte index) { throw new UnsupportedException("Not implemented"); }

        protected virtual void Menu(MenuSubFunction subFunc) { throw new UnsupportedException("Not implemented"); }

        /// <summary>
        /// The base version only validates the index against AuxCount. With the default AuxCount of
        /// 0, every index throws. With AuxCount 4, indexes 0 to 3 pass and 4 throws.
        /// </summary>
        protected virtual void AUX(AuxSubFunction subFunc, int index) 
        {
            if (index < 0 || index >= AuxCount)
                throw new ParameterFailureException("Aux index out of range.");
        }
        
        /// <summary>	
        /// Set extended properties.
        /// </summary>
        /// <param name="properties">Reserved for extend.</param>
        public virtual void SetProperties(string properties)
        {
            rawProperties = properties;
        }

        public virtual string ShowProperties()
        {
            return string.Empty;
        }
        
        /// <summary>
        /// These position methods throw NotImplementedException, not UnsupportedException, unless a
        /// subclass overrides them.
        /// </summary>
        public virtual bool QueryPosition(AsyncOutputterBase output, out double pan, out double tilt, out double zoom) 
        { 
            throw new NotImplementedException();
        }

        public virtual bool CacheIrisPosition(AsyncOutputterBase output)
        {
            throw new NotImplementedException();
        }
        
        public virtual void GotoPosition(AsyncOutputterBase output, double pan, double tilt, double zoom, int mask)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Properties.
        public byte[] Data
        {
            get { return data; }
        }

        public byte Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Returns the address unchanged by default, giving subclasses a hook to encode it
        /// differently.
        /// </summary>
        protected virtual byte ConvertAddress()
        {
            return Address;
        }

        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        public bool Repeatable
        {
            get { return repeatable; }
            set { repeatable = value; }
        }

        public int Rate
        {
            get { return rate; }
            set { rate = value; }
        }
       
        public List<PropertyItem> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        protected Dictionary<PtzCapability, bool> capabilities = new Dictionary<PtzCapability, bool>();
        public Dictionary<PtzCapability, bool> Capabilities
        {
            get { return capabilities; }
            // Assigning a new dictionary discards the Focus, Iris and Preset entries set by the
            // constructor.
            set { capabilities = value; }
        }

        /// <summary>
        /// A missing key counts as false here, whereas indexing Capabilities directly would throw
        /// KeyNotFoundException.
        /// </summary>
        public bool HasCapability(PtzCapability ability)
        {
            return (capabilities.ContainsKey(ability) && capabilities[ability]);
        }
        #endregion

        #region Aux.
        int auxCount = 0;
        public int AuxCount
        {
            get { return auxCount; }
            set { auxCount = value; }
        }
        #endregion
    }

    /// <summary>
    /// Holds a name and value pair of strings. The two constants are key names that can be used for
    /// Name.
    /// </summary>
    public class PropertyItem
    {
        public const string SonyMaxPan = "MaxPan";

        public const string SonyMaxTilt = "MaxTilt";
        string name;
        string _value;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public PropertyItem() { }

        public PropertyItem(string name, string value) { Name = name; Value = value; }
    }
}
