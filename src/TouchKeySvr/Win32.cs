/*
 * Win32 constants, the DEV_BROADCAST_DEVICEINTERFACE header and the imports needed to sign a
 * window up for device-change messages. WM_DEVICECHANGE arrives with DBT_DEVICEARRIVAL or
 * DBT_DEVICEREMOVECOMPLETE in wParam.
 */
using System;
using System.Runtime.InteropServices;

namespace TouchKeySvr
{
    /// <summary>Windows device notification
    /// </summary>
    public class Win32
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        public static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// Stands for the start of the variable-length device name that follows the header.
            /// </summary>
            public short dbcc_name;
        }

        /// <summary>
        /// Returns a notification handle, or zero on failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();
    }
}
