/*
 * Device data in two shapes. The managed structs hold arrays. The _TRANS structs have sequential
 * ANSI layout, with IntPtr fields where the arrays were, for handing to TKDll. BUTTON_KEY,
 * GRAPHIC_DATA and TEXT_DATA appear both in the managed arrays and in the memory those pointers
 * reach. LAYER_DATA, GRAPHIC and TEXT carry lastWriteTicks, which their _TRANS forms lack.
 */
using System;
using System.Runtime.InteropServices;

namespace TouchKeyData
{
    /// <summary>LCD part of a device as given in TouchKey.xml, handed to OpenLCD
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LCD_DATA
    {
        /// <summary>
        /// With CharSet.Ansi on the struct, each string field is marshaled as a pointer to a
        /// null-terminated ANSI string, not as inline characters.
        /// </summary>
        public string SerialNumber;
        public UInt16 Contrast;
        public UInt16 Backlight;
        public UInt16 NumberOfLayers;
        public UInt16 NumberOfGraphics;
        public UInt16 NumberOfTextfields;
        /// <summary>
        /// Sent inside the struct passed to OpenLCD; the server tests read it back as zero once a
        /// device has been removed.
        /// </summary>
        public IntPtr LCDHandle;
    }

    /// <summary>Keyboard part of a device
    /// </summary>
    public struct KEYBOARD_DATA
    {
        public string SerialNumber;
        public IntPtr KeyboardHandle;
    }

    /// <summary>One key a button sends
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BUTTON_KEY
    {
        public byte VK_Code;
        /// <summary>
        /// Without MarshalAs a bool field marshals as a 4-byte BOOL, so the native struct sees
        /// padding after VK_Code and a 4-byte field here.
        /// </summary>
        public bool make;
        /// <summary>
        /// ByValArray inlines exactly 8 bytes in the struct; the tests show unused slots sent as
        /// 00, e.g. scan codes 28 and 156 as 1C 9C 00 00 00 00 00 00.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Scan_Code;
    }

    /// <summary>Button of a layer
    /// </summary>
    public struct BUTTON_DATA
    {
        /// <summary>
        /// Matches BUTTON_DATA_TRANS field for field except TouchValue, which is an array here and
        /// a pointer there.
        /// </summary>
        public string name;
        public UInt16 xPixel;
        public UInt16 yPixel;
        public UInt16 wPixel;
        public UInt16 hPixel;
        public UInt16 Font;
        public byte TextMode;
        public byte RectangleMode;
        public bool inverse;
        public bool press;
        public bool beep;
        public UInt16 beepfreq;
        public UInt16 beepduration;
        public byte TouchIndex;
        public bool keyboardOutput;
        public string StartLayer;
        /// <summary>
        /// Number of entries in TouchValue and, on the _TRANS side, of BUTTON_KEY structs behind
        /// the pointer.
        /// </summary>
        public UInt16 numberOfKeys;
        public BUTTON_KEY[] TouchValue;
    }

    /// <summary>Button of a layer for the device, TouchValue points to BUTTON_KEY[numberOfKeys]
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BUTTON_DATA_TRANS
    {
        public string name;
        public UInt16 xPixel;
        public UInt16 yPixel;
        public UInt16 wPixel;
        public UInt16 hPixel;
        public UInt16 Font;
        public byte TextMode;
        public byte RectangleMode;
        public bool inverse;
        public bool press;
        public bool beep;
        public UInt16 beepfreq;
        public UInt16 beepduration;
        public byte TouchIndex;
        public bool keyboardOutput;
        public string StartLayer;
        public UInt16 numberOfKeys;
        /// <summary>
        /// Points to unmanaged memory holding numberOfKeys BUTTON_KEY structs in their marshaled
        /// form, not to a managed array.
        /// </summary>
        public IntPtr TouchValue;
    }

    /// <summary>Layer of a device
    /// </summary>
    public struct LAYER_DATA
    {
        public UInt16 index;
        public string name;
        public UInt16 poskey;
        public UInt16 numOfButtons;
        public BUTTON_DATA[] buttonData;
        /// <summary>
        /// Managed only: LAYER_DATA_TRANS has no such field, so it is not part of what is passed to
        /// the device library.
        /// </summary>
        public long lastWriteTicks;
    }

    /// <summary>Layer for the device, buttonData points to BUTTON_DATA_TRANS[numOfButtons]
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LAYER_DATA_TRANS
    {
        public UInt16 index;
        public string name;
        public UInt16 poskey;
        public UInt16 numOfButtons;
        /// <summary>
        /// Points to numOfButtons BUTTON_DATA_TRANS structs, each with its own TouchValue pointer,
        /// so a layer is a two-level block of unmanaged memory.
        /// </summary>
        public IntPtr buttonData;
    }

    /// <summary>Field of a graphic
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GRAPHIC_DATA
    {
        /// <summary>
        /// The tests show index and keytostart sent as 255 when the graphic file leaves them out.
        /// </summary>
        public UInt16 index;
        public UInt16 xPixel;
        public UInt16 yPixel;
        public bool isAnimated;
    }

    /// <summary>Graphic of a device
    /// </summary>
    public struct GRAPHIC
    {
        public string name;
        public string showinlayer;
        public UInt16 keytostart;
        public bool erasedisplay;
        public UInt16 NumberOfGraphicData;
        public GRAPHIC_DATA[] graphic_data;
        public long lastWriteTicks;
    }

    /// <summary>Graphic for the device, graphic_data points to GRAPHIC_DATA[NumberOfGraphicData]
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct GRAPHIC_TRANS
    {
        public string name;
        public string showinlayer;
        public UInt16 keytostart;
        public bool erasedisplay;
        public UInt16 NumberOfGraphicData;
        public IntPtr graphic_data;
    }

    /// <summary>Field of a text
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TEXT_DATA
    {
        /// <summary>
        /// Because of this string, each TEXT_DATA behind text_data has to be marshaled as a struct
        /// rather than copied as raw bytes.
        /// </summary>
        public string text;
        public UInt16 xPixel;
        public UInt16 yPixel;
        public UInt16 wPixel;
        public UInt16 hPixel;
        public UInt16 font;
        public bool inverse;
        public bool setunderline;
        public byte textmode;
    }

    /// <summary>Text of a device
    /// </summary>
    public struct TEXT
    {
        public string name;
        public string showinlayer;
        public UInt16 keytostart;
        public bool erasedisplay;
        public UInt16 NumberOfTextData;
        public TEXT_DATA[] text_data;
        public long lastWriteTicks;
    }

    /// <summary>Text for the device, text_data points to TEXT_DATA[NumberOfTextData]
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TEXT_TRANS
    {
        public string name;
        public string showinlayer;
        public UInt16 keytostart;
        public bool erasedisplay;
        public UInt16 NumberOfTextData;
        public IntPtr text_data;
    }
}
