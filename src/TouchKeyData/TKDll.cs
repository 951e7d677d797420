/*
 * P/Invoke entry points of TKDll.dll. They find attached devices by USB vendor and product IDs or
 * by serial number, open a device's LCD and keyboard as handles, and send layers, graphics and
 * text fields. Each Set method takes a device handle first. The SetAll forms send a whole array
 * and the others one item; SetLCDLayer also says whether to show the layer.
 */
using System;
using System.Runtime.InteropServices;

namespace TouchKeyData
{
    /// <summary>Calls of the TouchKey device DLL
    /// </summary>
    public class TKDll
    {
        private const string DllName = "TKDll.dll";

        [DllImport(DllName)]
        public static extern bool FindTouchkeyDevices(UInt16 TouchkeyVID, UInt16 TouchkeyPID, UInt16 ObvizaVID, UInt16 ObvizaPID);

        /// <summary>
        /// CharSet.Ansi passes the serial number as a null-terminated single-byte string.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern bool FindTouchkeyDeviceBySerialnumber(string SerialNumber);

        [DllImport(DllName)]
        public static extern IntPtr OpenLCD(LCD_DATA lcd);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        public static extern IntPtr OpenKeyboardBySerialnumber(string SerialNumber);

        [DllImport(DllName)]
        public static extern bool SetAllLCDLayer(IntPtr hDevice, LAYER_DATA_TRANS[] layers);

        [DllImport(DllName)]
        public static extern bool SetLCDLayer(IntPtr hDevice, LAYER_DATA_TRANS layer, bool show);

        [DllImport(DllName)]
        public static extern bool SetAllGraphics(IntPtr hDevice, GRAPHIC_TRANS[] graphics);

        [DllImport(DllName)]
        public static extern bool SetGraphic(IntPtr hDevice, GRAPHIC_TRANS graphic);

        [DllImport(DllName)]
        public static extern bool SetAllTextFields(IntPtr hDevice, TEXT_TRANS[] textfields);

        [DllImport(DllName)]
        public static extern bool SetTextField(IntPtr hDevice, TEXT_TRANS textfield);
    }
}
