/*
 * Lists the machine's serial port names. EnumSerialPorts first asks SetupAPI for each present
 * device with the COM port interface class, reads each device's friendly name through GetProperty,
 * and takes the port name out of the parentheses with GetPortName. If that path throws or finds no
 * names, it falls back to SerialPort.GetPortNames. Either way the array is sorted in place before
 * it is returned. The constants, structures and imports are Win32 declarations for these calls.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO.Ports;

namespace ALDEREL.PTZ.Core
{
    // Obtain serial port device:
    internal class ComPortInfo
    {
        /// <summary>
        /// Each value copies the Windows SDK constant of the same name.
        /// </summary>
        internal const int WM_DEVICECHANGE = 0x0219;
        internal const int INVALID_HANDLE_VALUE = -1;
        internal const int GENERIC_READ = unchecked((int) 0x80000000);
        internal const int FILE_SHARE_READ = 0x00000001;
        internal const int FILE_SHARE_WRITE = 0x00000002;
        internal const int OPEN_EXISTING = 3;
        internal const int ERROR_NO_MORE_ITEMS = 259;
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const int ERROR_INVALID_DATA = 13;
        internal const string GUID_DEVINTERFACE_VOLUME = "53f5630d-b6bf-11d0-94f2-00a0c91efb8b";
        internal const string GUID_DEVINTERFACE_DISK = "53f56307-b6bf-11d0-94f2-00a0c91efb8b";
        /// <summary>
        /// Interface class GUID for COM port devices; EnumSerialPortsInFriendsName enumerates the
        /// devices registered under it.
        /// </summary>
        internal const string GUID_DEVINTERFACE_COMPORT = "86e0d1e0-8089-11d0-9ce4-08003e301f73";
        internal const int IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
        /// <summary>
        /// DIGCF_PRESENT limits the set to devices that are attached now, and DIGCF_DEVICEINTERFACE
        /// makes the GUID count as an interface class rather than a setup class.
        /// </summary>
        internal const int DIGCF_PRESENT = 0x00000002;
        internal const int DIGCF_DEVICEINTERFACE = 0x00000010;
        internal const int SPDRP_DEVICEDESC = 0x00000000;
        internal const int SPDRP_CAPABILITIES = 0x0000000f;
        internal const int SPDRP_CLASS = 0x00000007;
        internal const int SPDRP_CLASSGUID = 0x00000008;
        /// <summary>
        /// Property code for the user-visible device name; GetPortName expects this name to end
        /// with the port name in parentheses.
        /// </summary>
        internal const int SPDRP_FRIENDLYNAME = 0x0000000c;
        internal enum PNP_VETO_TYPE
        {
            Ok,
            TypeUnknown,
            LegacyDevice,
            PendingClose,
            WindowsApp,
            WindowsService,
            OutstandingOpen,
            Device, Driver, IllegalDeviceRequest, InsufficientPower, NonDisableable, LegacyDriver
        }
        /// <summary>
        /// These are declared as classes, so the marshaler passes them by pointer and native code
        /// can write into them; cbSize starts as the managed layout size, which SetupAPI checks
        /// before it fills the other fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SP_DEVINFO_DATA
        {
            internal int cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
            internal Guid classGuid = System.Guid.Empty;
            internal int devInst = 0;
            internal int reserved = 0;
        }
        [StructLayout(LayoutKind.Sequential)]
        internal class SP_DEVICE_INTERFACE_DATA
        {
            internal int cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));
            internal System.Guid interfaceClassGuid = System.Guid.Empty;
            internal int flags = 0;
            internal int reserved = 0;
        }
        internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            internal int cbSize;
            internal short devicePath;
        }
        internal struct DISK_EXTENT
        {
            internal int DiskNumber;
            internal long StartingOffset;
            internal long ExtentLength;
        }
        // Methods
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool GetVolumeNameForVolumeMountPoint(string volumeName, StringBuilder uniqueVolumeName, int uniqueNameBufferCapacity);
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("setupapi.dll")]
        internal static extern int CM_Get_Parent(ref int pdnDevInst, int dnDevInst, int ulFlags);

        [DllImport("setupapi.dll")]
        internal static extern int CM_Get_Device_ID(int dnDevInst, StringBuilder buffer, int bufferLen, int ulFlags);

        [DllImport("setupapi.dll")]
        internal static extern int CM_Request_Device_Eject(int dnDevInst, out PNP_VETO_TYPE pVetoType, StringBuilder pszVetoName, int ulNameLength, int ulFlags);
        /// <summary>
        /// Binds the same native export a second time, with an IntPtr veto argument, so that a null
        /// pointer can be passed instead of an out variable.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "CM_Request_Device_Eject")]
        internal static extern int CM_Request_Device_Eject_NoUi(int dnDevInst, IntPtr pVetoType, StringBuilder pszVetoName, int ulNameLength, int ulFlags);

        [DllImport("setupapi.dll")]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, int flags);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, SP_DEVICE_INTERFACE_DATA deviceInterfaceData);
        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiOpenDeviceInfo(IntPtr deviceInfoSet, string deviceInstanceId, IntPtr hwndParent, int openFlags, SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, int property, out int propertyRegDataType, IntPtr propertyBuffer, int propertyBufferSize, out int requiredSize);

        [DllImport("setupapi.dll")]
        internal static extern uint SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Reads one registry property into a fixed 1024-byte unmanaged buffer and returns it as a
        /// UTF-16 string that ends at the first null. Any failed native call, including one where
        /// the value is larger than the buffer, returns defaultValue, and the buffer is freed on
        /// both paths. devData must already have been filled by an earlier SetupAPI call.
        /// </summary>
        internal static string GetProperty(IntPtr _deviceInfoSet, SP_DEVINFO_DATA devData, int property, string defaultValue)
        {
            if (devData == null) throw new ArgumentNullException("devData");
            int propertyRegDataType = 0;
            int requiredSize;
            int propertyBufferSize = 1024;
            IntPtr propertyBuffer = Marshal.AllocHGlobal(propertyBufferSize);

            if (!SetupDiGetDeviceRegistryProperty(_deviceInfoSet, devData, property,
                out propertyRegDataType, propertyBuffer, propertyBufferSize, out requiredSize))
            {
                Marshal.FreeHGlobal(propertyBuffer);
                return defaultValue;
            }
            string result = Marshal.PtrToStringUni(propertyBuffer);
            Marshal.FreeHGlobal(propertyBuffer);
            return result;
        }

        /// <summary>
        /// Walks the interface indices from 0 upward until SetupDiEnumDeviceInterfaces returns
        /// false, which ends the list. Devices whose friendly name is missing or empty are skipped.
        /// </summary>
        static public string[] EnumSerialPortsInFriendsName()
        {
            ArrayList resultIds = new ArrayList();
            System.Guid guid = new System.Guid(GUID_DEVINTERFACE_COMPORT);
            IntPtr tSet = SetupDiGetClassDevs(ref guid, 0, System.IntPtr.Zero, DIGCF_DEVICEINTERFACE | DIGCF_PRESENT);
            // -1 is the invalid handle value returned when the device set can't be created; in
            // that case nothing is enumerated and the result is an empty array.
            if (tSet.ToInt64() != -1)
            {
                bool Success = true;
                int i = 0;
                while (Success)
                {
                    SP_DEVICE_INTERFACE_DATA tInterface = new SP_DEVICE_INTERFACE_DATA();
                    Success = SetupDiEnumDeviceInterfaces(tSet, null, ref guid, i, tInterface);
                    if (Success)
                    {
                        SP_DEVINFO_DATA tData = new SP_DEVINFO_DATA();
                        int size2 = 0;
                        // The detail call gets no output buffer, so its only use is to fill tData
                        // with the device's instance data. With a zero-size buffer the call is
                        // expected to fail, so a true return is raised as Win32Exception.
                        if (SetupDiGetDeviceInterfaceDetail(tSet, tInterface, System.IntPtr.Zero, 0, ref size2, tData))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                        string nFriendlyName = GetProperty(tSet, tData, SPDRP_FRIENDLYNAME, "");
                        if (nFriendlyName != "")
                        {
                            resultIds.Add(nFriendlyName);
                        }
                    }
                    i++;
                }
            }
            SetupDiDestroyDeviceInfoList(tSet);
            return (string[])resultIds.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns bare port names such as COM3. An empty result is turned into an exception so
        /// that the single catch handles it like any other failure and falls back to the
        /// framework's list.
        /// </summary>
        static public string[] EnumSerialPorts()
        {
            string[] names = new string[0];
            try
            {
                names = EnumSerialPortsInFriendsName();
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = GetPortName(names[i]);
                }
                if (names.Length == 0)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                names = System.IO.Ports.SerialPort.GetPortNames();
            }
            SortStrings(names);
            return names;
        }

        /// <summary>
        /// Takes the text between the last '(' and the last ')'. For "USB Serial Port (COM3)", left
        /// is 16 and right is 21, so Substring(17, 4) gives "COM3". A name with no parentheses
        /// gives Substring(0, -1), which throws, and EnumSerialPorts catches that.
        /// </summary>
        public static string GetPortName(string friendName)
        {
            int left = friendName.LastIndexOf("(");
            int right = friendName.LastIndexOf(")");
            string resultPort = friendName.Substring(left + 1, right - left - 1);
            return resultPort;
        }
        /// <summary>
        /// Bubble sort in place using culture-aware string.Compare, so names sort as text and not
        /// by port number: "COM10" comes before "COM2" because '1' comes before '2'.
        /// </summary>
        private static void SortStrings(string[] items)
        {
            string nTemp;
            for (int i = 0; i < items.Length - 1; i++)
            {
                for (int j = 0; j < items.Length - i - 1; j++)
                {
                    if (string.Compare(items[j], items[j + 1]) > 0)
                    {
                        nTemp = items[j];
                        items[j] = items[j + 1];
                        items[j + 1] = nTemp;
                    }
                }
            }
        }

    }
}
