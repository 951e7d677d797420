/*
 * Reads a device configuration from XML files in an "xml" folder under the current directory and
 * pushes it to attached display devices. It also watches those files and resends whatever changes.
 * LoadFromXmlGlobal must run first: it deserializes the top-level file into tk, and
 * SaveToStructGlobal sizes the per-device arrays from its Items. FindTKBySerialnumber then opens
 * each device, validates and loads its layer, graphic and text files, and sends them through
 * TKDll. Each loader fills two copies: a managed structure (layerData, par_graphic, par_text) and
 * a transfer structure (tr, trGraphic, trtext) whose nested records are packed into unmanaged
 * memory with Marshal. A thread-pool loop started by CreateXMLThread polls file write times and
 * reloads changed files into the same fields the calling thread uses.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Permissions;
using System.Threading;
using TouchKeyData;

namespace TouchKeyData
{
	/// <summary>control for Touchkeydevices
	/// </summary>
	public class ReadWriteTK
	{
        /// <summary>Keyboard properties by xml
		/// </summary>
        public KEYBOARD_DATA[] kbPar;
		/// <summary>
		/// Root object filled by LoadFromXmlGlobal. Each entry of its Items array corresponds to
		/// one device index and supplies the serial number, the counts and the file names that the
		/// per-device loaders and the polling loop append ".xml" to.
		/// </summary>
		private TouchKey tk;					/// TK xml data
		/// <summary>
		/// One entry per element of tk.Items, at the same index as kbPar, tr, trGraphic and trtext.
		/// An LCDHandle of IntPtr.Zero is how the rest of the class tells that the device at that
		/// index is not open.
		/// </summary>
		private LCD_DATA[] par;					/// par: LCD_DATA[]
        /// <summary>
        /// Scratch target: LoadFromXmlLayer deserializes into it and SaveToStructLayer reads it
        /// right away, so its contents only mean something between those two calls.
        /// </summary>
        private Layer layer;						/// Layer layer;

		// structures
		private	LAYER_DATA[][] layerData;		/// LAYER_DATA[DeviceIndex][layoutIndex];
		/// <summary>
		/// Transfer copy of layerData. Its inner arrays are null until FindTKBySerialnumber or
		/// RestartTK allocates them per device. Each element's buttonData holds a pointer to
		/// unmanaged memory filled by SaveToStructLayer.
		/// </summary>
		private	LAYER_DATA_TRANS[][] tr;		/// tr[DeviceIndex][layoutIndex] 

		// buttonData
		private BUTTON_DATA_TRANS[] trButton;

		// graphic
        private graphic graph;						/// graphic graph;

		// structures
		private	GRAPHIC[][] par_graphic;			/// par_graphic[DeviceIndex][GraphicIndex]
		/// <summary>
		/// Transfer copy of par_graphic. Each element's graphic_data points to an unmanaged array
		/// of GRAPHIC_DATA records written by SaveToStructGraphic. Inner arrays stay null until a
		/// device is opened.
		/// </summary>
		private	GRAPHIC_TRANS[][] trGraphic;		/// trGraphic[DeviceIndex][GraphicIndex]

		// text
        private text txt;							/// text txt;

		// structures
		private	TEXT[][] par_text;					/// par_text[DeviceIndex][TextIndex]
		/// <summary>
		/// Transfer copy of par_text. Each element's text_data points to an unmanaged array of
		/// TEXT_DATA records written by SaveToStructText. Inner arrays stay null until a device is
		/// opened.
		/// </summary>
		private	TEXT_TRANS[][] trtext;				/// trtext[DeviceIndex][TextIndex]

        /// for global file
        /// lastWrite for define change
        public long lastWriteTicks;

        /// <summary>save to xml</summary>
        /// <param name="filename"></param>
        public void SaveToXml(string filename)
        {
            // not available
        }

        /// <summary>
        /// Load xml files
        /// </summary>
        /// <param name="filename">full path</param>
        public bool LoadFromXmlGlobal(string filename)
        {
            // The write time is stored in lastWriteTicks before the file is opened. The polling
            // loop compares against that value, so a file loaded here is not picked up again as
            // changed.
            XmlSerializer mySerializer;
            XmlTextReader myXmlReader = null;
            FileStream myFileStream = null;
            bool no_error = false;
            try
            {
                // create a serializer
                lastWriteTicks = System.IO.File.GetLastWriteTime(filename).Ticks;
                // FileMode.Open throws when the file is missing; the empty catch then leaves
                // no_error false, so the method returns false.
                myFileStream = new FileStream(filename, FileMode.Open);
                // Locks the whole file for the duration of the read; if another process holds an
                // overlapping lock, the exception ends up in the catch.
                myFileStream.Lock(0, myFileStream.Length);
                myXmlReader = new XmlTextReader(myFileStream);
                // The serializer targets the root TouchKey type, so the file's root element must
                // match it.
                mySerializer = new XmlSerializer(typeof(TouchKey));
                // CanDeserialize only checks whether the reader is positioned on an element this
                // serializer accepts. A mismatch returns false without reading the rest of the
                // file.
                if (mySerializer.CanDeserialize(myXmlReader))
                {
                    // deserialize
                    tk = (TouchKey)mySerializer.Deserialize(myXmlReader);
                    // SaveToStructGlobal rebuilds par, kbPar and all per-device arrays from tk. It
                    // returns false for an empty Items array or on any exception while copying.
                    if (!SaveToStructGlobal())
                    {
                        no_error = false;
                    }
                    else
                    {
                        no_error = true;
                    }
                }
                else
                {
                    no_error = false;
                }
                // Unlock and Close run only on the success path; the finally block below closes
                // the reader and stream on every path.
                myFileStream.Unlock(0, myFileStream.Length);
                myFileStream.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Null checks are needed because an exception can occur before the reader or
                // stream is created.
                if (myXmlReader != null)
                {
                    myXmlReader.Close();
                }
                if (myFileStream != null)
                {
                    myFileStream.Close();
                }
            }
            // True only after the file's root matched and SaveToStructGlobal succeeded.
            return no_error;
        }

        /// <summary>
        /// Load xml files
        /// </summary>
        /// <param name="filename">full path</param>
        /// <param name="DeviceIndex">which device</param>
        /// <param name="LayoutIndex">which index of layout</param>
        public bool LoadFromXmlLayer(string filename, int DeviceIndex, int LayoutIndex)
        {
            // Same sequence as LoadFromXmlGlobal, but the result lands in layerData and tr at the
            // given device and layout index.
            XmlSerializer mySerializer = null;
            XmlTextReader myXmlReader = null;
            FileStream myFileStream = null;
            bool no_error = false;
            try
            {
                // Needs layerData[DeviceIndex] to be allocated already; otherwise the
                // NullReferenceException is caught and false is returned. The write time is
                // recorded even if deserializing fails afterwards.
                layerData[DeviceIndex][LayoutIndex].lastWriteTicks = System.IO.File.GetLastWriteTime(filename).Ticks;
                // Opened and locked just like the global file, so a writer holding a lock makes
                // this call fail and return false.
                myFileStream = new FileStream(filename, FileMode.Open);
                myFileStream.Lock(0, myFileStream.Length);
                myXmlReader = new XmlTextReader(myFileStream);
                // Serializer for the Layer root type; the result goes to the shared layer field.
                mySerializer = new XmlSerializer(typeof(Layer));
                if (mySerializer.CanDeserialize(myXmlReader))
                {
                    // deserialize
                    layer = (Layer)mySerializer.Deserialize(myXmlReader);
                    // Copies the freshly read layer into layerData and tr at DeviceIndex and
                    // LayoutIndex, and builds the unmanaged button block.
                    if (!SaveToStructLayer(DeviceIndex, LayoutIndex))
                    {
                        no_error = false;
                    }
                    else
                    {
                        no_error = true;
                    }
                }
                else
                {
                    no_error = false;
                }
                // Unlocked only on success; the finally block closes the stream on every path.
                myFileStream.Unlock(0, myFileStream.Length);
                myFileStream.Close();
            }
            catch (Exception)
            {
                // Any exception, such as a missing file, a lock conflict or an unallocated index,
                // is reported only as false.
                no_error = false;

            }
            finally
            {
                if (myXmlReader != null)
                {
                    myXmlReader.Close();
                }
                if (myFileStream != null)
                {
                    myFileStream.Close();
                }
            }
            // True only if the root matched and SaveToStructLayer succeeded.
            return no_error;
        }

        /// <summary>Load xml graphic
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="DeviceIndex"></param>
        /// <param name="GraphicIndex"></param>
        public bool LoadFromXmlGraphic(string filename, int DeviceIndex, int GraphicIndex)
        {
            // Loads a graphic file into par_graphic and trGraphic at the given indexes. Like the
            // other loaders, it records the file's write time first.
            XmlSerializer mySerializer = null;
            XmlTextReader myXmlReader = null;
            bool no_error = false;
            try
            {
                // create a serializer
                par_graphic[DeviceIndex][GraphicIndex].lastWriteTicks = System.IO.File.GetLastWriteTime(filename).Ticks;
                // Serializer for the graphic root type; the result goes to the shared graph field.
                mySerializer = new XmlSerializer(typeof(graphic));
                // The reader opens the file by path itself, so, unlike the layer and text loaders,
                // no FileStream is created and no lock is taken.
                myXmlReader = new XmlTextReader(filename);
                // A root element that does not match returns false without converting anything.
                if (mySerializer.CanDeserialize(myXmlReader))
                {
                    // deserialize
                    graph = (graphic)mySerializer.Deserialize(myXmlReader);
                    // SaveToStructGraphic fills par_graphic and trGraphic and allocates the
                    // unmanaged GRAPHIC_DATA block.
                    if (!SaveToStructGraphic(DeviceIndex, GraphicIndex))
                    {
                        no_error = false;
                    }
                    else
                    {
                        no_error = true;
                    }
                }
                else
                {
                    no_error = false;
                }
            }
            catch (Exception)
            {
                // Exceptions, including an unallocated par_graphic[DeviceIndex], come back as
                // false.
                no_error = false;

            }
            finally
            {
                // Only the reader needs closing here because it owns the file it opened.
                if (myXmlReader != null)
                {
                    myXmlReader.Close();
                }
            }
            // True only when the root matched and the conversion succeeded.
            return no_error;
        }

        /// <summary>Load xml text
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="DeviceIndex"></param>
        /// <param name="TextIndex"></param>
        public bool LoadFromXmlText(string filename, int DeviceIndex, int TextIndex)
        {
            // Loads a text file into par_text and trtext at the given indexes. It opens and locks
            // the file the same way the layer loader does.
            XmlSerializer mySerializer = null;
            XmlTextReader myXmlReader = null;
            FileStream myFileStream = null;
            bool no_error = false;
            try
            {
                // create a serializer
                par_text[DeviceIndex][TextIndex].lastWriteTicks = System.IO.File.GetLastWriteTime(filename).Ticks;
                // FileMode.Open throws for a missing file, which is caught and returned as false.
                myFileStream = new FileStream(filename, FileMode.Open);
                // The whole length is locked while the serializer reads.
                myFileStream.Lock(0, myFileStream.Length);
                myXmlReader = new XmlTextReader(myFileStream);
                // Serializer for the text root type; the result goes to the shared txt field.
                mySerializer = new XmlSerializer(typeof(text));
                if (mySerializer.CanDeserialize(myXmlReader))
                {
                    // deserialize
                    txt = (text)mySerializer.Deserialize(myXmlReader);
                    // SaveToStructText copies txt into par_text and trtext and packs the textfield
                    // records into unmanaged memory.
                    if (!SaveToStructText(DeviceIndex, TextIndex))
                    {
                        no_error = false;
                    }
                    else
                    {
                        no_error = true;
                    }
                }
                else
                {
                    no_error = false;
                }
                // Unlocked only on success; the finally block closes on every path.
                myFileStream.Unlock(0, myFileStream.Length);
                myFileStream.Close();
            }
            catch (Exception)
            {
                // Any exception makes the call report false.
                no_error = false;

            }
            finally
            {
                if (myXmlReader != null)
                {
                    myXmlReader.Close();
                }
                if (myFileStream != null)
                {
                    myFileStream.Close();
                }
            }
            // True only when the root matched and SaveToStructText succeeded.
            return no_error;
        }


        /// <summary>
        /// Save global to structure
        /// </summary>
        private bool SaveToStructGlobal()
        {
            // Rebuilds every per-device array from tk. Their outer length is tk.Items' length, and
            // their inner arrays start out null until a device is opened.
            try
            {

                // cont device in xml
                if (tk.Items.GetLength(0) < 1)
                    return false;

                // A fresh par replaces the old one, so every LCDHandle starts out as IntPtr.Zero
                // again. That is why RestartTK(true) reopens every device after a global reload.
                par = new LCD_DATA[tk.Items.GetLength(0)];

                // cont device in xml; a reload keeps the open keyboards of the devices that stay
                KEYBOARD_DATA[] oldKbPar = kbPar;
                // kbPar is rebuilt as well, but keyboard entries whose serial numbers still appear
                // are copied over from oldKbPar by the loop below.
                kbPar = new KEYBOARD_DATA[tk.Items.GetLength(0)];

                // for transfer
                tr = new LAYER_DATA_TRANS[tk.Items.GetLength(0)][];

                // graphics
                trGraphic = new GRAPHIC_TRANS[tk.Items.GetLength(0)][];

                // textfields
                trtext = new TEXT_TRANS[tk.Items.GetLength(0)][];

                // structures 
                layerData = new LAYER_DATA[tk.Items.GetLength(0)][];
                
                // textfields
                par_text = new TEXT[tk.Items.GetLength(0)][];

                // structures
                par_graphic = new GRAPHIC[tk.Items.GetLength(0)][];
                
                // Fills par at the same index as tk.Items. Counts that are not flagged as
                // specified keep the default of the freshly created entry.
                for (int device_index = 0; device_index < tk.Items.GetLength(0); device_index++)
                {
                    // serialnumber for device
                    if (tk.Items[device_index].Serialnumber.Length > 0)
                    {
                        // Copied only when non-empty; otherwise SerialNumber keeps the value the
                        // entry was created with. A null Serialnumber throws on Length, and the
                        // catch turns that into false.
                        par[device_index].SerialNumber = tk.Items[device_index].Serialnumber;
                    }
                    // oldKbPar is null on the first load, so the loop is skipped. A later match
                    // overwrites an earlier one. Example: old entries for serials A and B with new
                    // serials B and C gives kbPar[0] equal to old B and kbPar[1] left at its
                    // default.
                    for (int old_index = 0; oldKbPar != null && old_index < oldKbPar.Length; old_index++)
                    {
                        // Matching is done by serial number only, so a device that moved to
                        // another index keeps its keyboard entry and handle.
                        if (oldKbPar[old_index].SerialNumber == par[device_index].SerialNumber)
                        {
                            kbPar[device_index] = oldKbPar[old_index];
                        }
                    }

                    // number of layers
                    if (tk.Items[device_index].NumberOfLayersSpecified == true)
                    {
                        // The declared count is taken first. It is then replaced by the actual
                        // number of Layers elements when the two differ: a declared 5 with 3
                        // entries gives 3.
                        par[device_index].NumberOfLayers = tk.Items[device_index].NumberOfLayers;
                        // This check keeps NumberOfLayers within the Layers array's bounds, which
                        // the loops in FindTKBySerialnumber, RestartTK and the polling loop rely
                        // on.
                        if (par[device_index].NumberOfLayers != tk.Items[device_index].Layers.GetLength(0))
                        {
                            // set it to correct value
                            par[device_index].NumberOfLayers = (UInt16)tk.Items[device_index].Layers.GetLength(0);
                        }
                    }

                    // number of graphics
                    if (tk.Items[device_index].NumberOfGraphicsSpecified == true)
                    {
                        // Same rule for graphics: the count follows graphics' length whenever the
                        // declared value disagrees.
                        par[device_index].NumberOfGraphics = tk.Items[device_index].NumberOfGraphics;
                        // Compared against the graphics array because that array is indexed later
                        // by number_of_graphics.
                        if (par[device_index].NumberOfGraphics != tk.Items[device_index].graphics.GetLength(0))
                        {
                            // set it to correct value
                            par[device_index].NumberOfGraphics = (UInt16)tk.Items[device_index].graphics.GetLength(0);
                        }
                    }

                    // number of textfields
                    if (tk.Items[device_index].NumberOfTextSpecified == true)
                    {
                        // Same rule for textfields, checked against the text array's length.
                        par[device_index].NumberOfTextfields = tk.Items[device_index].NumberOfText;
                        // A mismatch is replaced by the real length, cast to UInt16.
                        if (par[device_index].NumberOfTextfields != tk.Items[device_index].text.GetLength(0))
                        {
                            // set it to correct value
                            par[device_index].NumberOfTextfields = (UInt16)tk.Items[device_index].text.GetLength(0);
                        }
                    }

                    // ScreensaverParam
                    if (tk.Items[device_index].BacklightSpecified == true)
                    {
                        // Backlight and contrast are copied only when the XML flags them as
                        // specified.
                        par[device_index].Backlight = tk.Items[device_index].Backlight;
                    }
                    if (tk.Items[device_index].ContrastSpecified == true)
                    {
                        // An unspecified contrast leaves the value the entry was created with.
                        par[device_index].Contrast = tk.Items[device_index].Contrast;
                    }
                }
            }
            catch (Exception)
            {
                // By the time this catch runs, par, kbPar and the other arrays may already have
                // been replaced, so the fields can stay partly rebuilt.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save Layer to structure
        /// </summary>
        /// <param name="DeviceIndex">Index of device</param>
        /// <param name="LayoutIndex">Index of xml file</param>
        private bool SaveToStructLayer(int DeviceIndex, int LayoutIndex)
        {
            // Every value is written twice through chained assignment: once to the managed
            // layerData entry and once to the transfer tr entry or trButton record.
            try
            {
                // index
                if (layer.indexSpecified == true)
                {
                    // The layer index is required. Without it the method returns false before
                    // anything in the target entries has changed.
                    tr[DeviceIndex][LayoutIndex].index = layerData[DeviceIndex][LayoutIndex].index = layer.index;
                }
                else
                {
                    // Returning false here makes LoadFromXmlLayer report failure for the file.
                    return false;
                }
                // name
                if (layer.name.Length > 0)
                {
                    // An empty name keeps whatever name the entry already had; a null name throws
                    // and returns false.
                    tr[DeviceIndex][LayoutIndex].name = layerData[DeviceIndex][LayoutIndex].name = layer.name;
                }
                // poskey
                // default = 0
                tr[DeviceIndex][LayoutIndex].poskey = layerData[DeviceIndex][LayoutIndex].poskey = layer.keytostart;

                // number of buttons
                layerData[DeviceIndex][LayoutIndex].buttonData = new BUTTON_DATA[layer.buttons.Length];
                // The button count is cast to UInt16, so more than 65535 buttons would wrap.
                tr[DeviceIndex][LayoutIndex].numOfButtons = layerData[DeviceIndex][LayoutIndex].numOfButtons = (UInt16)layer.buttons.Length;
                // trButton is a single shared array, replaced on each call. Only the copies in
                // unmanaged memory are referenced afterwards, through tr.
                trButton = new BUTTON_DATA_TRANS[layer.buttons.Length];

                // allocate memory for trButton
                int trButtonSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(BUTTON_DATA_TRANS));
                // One contiguous block for all button records. Example: if SizeOf returned 40 and
                // there were 3 buttons, 120 bytes are allocated and button 2 starts at offset 80.
                IntPtr pButton = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(trButtonSize * layer.buttons.Length);

                // For each button, every optional attribute is copied when its Specified flag is
                // set; otherwise a fixed default is stored.
                for (int number_of_buttons = 0; number_of_buttons < layer.buttons.Length; number_of_buttons++)
                {

                    // beep
                    if (layer.buttons[number_of_buttons].beepSpecified == true)
                    {
                        // An unspecified beep becomes false. The booleans below follow the same
                        // rule, and unspecified numeric attributes become 0.
                        trButton[number_of_buttons].beep = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].beep = layer.buttons[number_of_buttons].beep;
                    }
                    else
                    {
                        trButton[number_of_buttons].beep = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].beep = false;
                    }

                    // beepfreq
                    trButton[number_of_buttons].beepfreq = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].beepfreq = layer.buttons[number_of_buttons].beepfreq;

                    // beepduration
                    trButton[number_of_buttons].beepduration = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].beepduration = layer.buttons[number_of_buttons].beepduration;

                    // font
                    if (layer.buttons[number_of_buttons].fontSpecified == true)
                    {
                        // Unspecified font becomes 0, as do hPixel, RectangleMode, TextMode,
                        // TouchIndex and the pixel positions below.
                        trButton[number_of_buttons].Font = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].Font = layer.buttons[number_of_buttons].font;
                    }
                    else
                    {
                        trButton[number_of_buttons].Font = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].Font = 0;
                    }

                    // hPixel
                    if (layer.buttons[number_of_buttons].hpixelSpecified == true)
                    {
                        trButton[number_of_buttons].hPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].hPixel = layer.buttons[number_of_buttons].hpixel;
                    }
                    else
                    {
                        trButton[number_of_buttons].hPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].hPixel = 0;
                    }

                    // framemode
                    if (layer.buttons[number_of_buttons].framemodeSpecified == true)
                    {
                        // The XML framemode attribute goes into RectangleMode.
                        trButton[number_of_buttons].RectangleMode = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].RectangleMode = layer.buttons[number_of_buttons].framemode;
                    }
                    else
                    {
                        trButton[number_of_buttons].RectangleMode = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].RectangleMode = 0;
                    }

                    // inverse
                    if (layer.buttons[number_of_buttons].inverseSpecified == true)
                    {
                        trButton[number_of_buttons].inverse = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].inverse = layer.buttons[number_of_buttons].inverse;
                    }
                    else
                    {
                        trButton[number_of_buttons].inverse = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].inverse = false;
                    }

                    // keyboardOutput
                    if (layer.buttons[number_of_buttons].keyboardoutputSpecified == true)
                    {
                        // keyboardOutput and press default to false when not specified.
                        trButton[number_of_buttons].keyboardOutput = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].keyboardOutput = layer.buttons[number_of_buttons].keyboardoutput;
                    }
                    else
                    {
                        trButton[number_of_buttons].keyboardOutput = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].keyboardOutput = false;
                    }

                    // press
                    if (layer.buttons[number_of_buttons].pressSpecified == true)
                    {
                        trButton[number_of_buttons].press = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].press = layer.buttons[number_of_buttons].press;
                    }
                    else
                    {
                        trButton[number_of_buttons].press = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].press = false;
                    }

                    // textmode
                    if (layer.buttons[number_of_buttons].textmodeSpecified == true)
                    {
                        // The XML textmode attribute goes into TextMode.
                        trButton[number_of_buttons].TextMode = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TextMode = layer.buttons[number_of_buttons].textmode;
                    }
                    else
                    {
                        trButton[number_of_buttons].TextMode = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TextMode = 0;
                    }

                    // touchindex
                    if (layer.buttons[number_of_buttons].touchindexSpecified == true)
                    {
                        // An unspecified touchindex stores 0 rather than leaving the old value.
                        trButton[number_of_buttons].TouchIndex = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchIndex = layer.buttons[number_of_buttons].touchindex;
                    }
                    else
                    {
                        trButton[number_of_buttons].TouchIndex = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchIndex = 0;
                    }

                    // wPixel
                    if (layer.buttons[number_of_buttons].wpixelSpecified == true)
                    {
                        // Width, x and y each default to 0 when absent.
                        trButton[number_of_buttons].wPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].wPixel = layer.buttons[number_of_buttons].wpixel;
                    }
                    else
                    {
                        trButton[number_of_buttons].wPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].wPixel = 0;
                    }

                    // xPixel
                    if (layer.buttons[number_of_buttons].xpixelSpecified == true)
                    {
                        trButton[number_of_buttons].xPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].xPixel = layer.buttons[number_of_buttons].xpixel;
                    }
                    else
                    {
                        trButton[number_of_buttons].xPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].xPixel = 0;
                    }
                    // yPixel
                    if (layer.buttons[number_of_buttons].ypixelSpecified == true)
                    {
                        trButton[number_of_buttons].yPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].yPixel = layer.buttons[number_of_buttons].ypixel;
                    }
                    else
                    {
                        trButton[number_of_buttons].yPixel = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].yPixel = 0;
                    }

                    // startlayer
                    if (layer.buttons[number_of_buttons].startlayer.Length > 0)
                    {
                        // A non-empty startlayer is copied; an empty one stores "". A null one
                        // throws, and the whole call returns false.
                        trButton[number_of_buttons].StartLayer = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].StartLayer = layer.buttons[number_of_buttons].startlayer;
                    }
                    else
                    {
                        trButton[number_of_buttons].StartLayer = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].StartLayer = "";
                    }

                    // text
                    if (layer.buttons[number_of_buttons].text.Length > 0)
                    {
                        // The button's XML text becomes the name field of both copies.
                        trButton[number_of_buttons].name = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].name = layer.buttons[number_of_buttons].text;
                    }
                    else
                    {
                        trButton[number_of_buttons].name = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].name = "";
                    }

                    // number_of_keys
                    trButton[number_of_buttons].numberOfKeys = layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].numberOfKeys = (UInt16)layer.buttons[number_of_buttons].buttonvalue.Length;

                    // TouchValue
                    layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue = new BUTTON_KEY[layer.buttons[number_of_buttons].buttonvalue.Length];

                    // allocate structure for TouchValue
                    IntPtr pTouchValue = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BUTTON_KEY)) * layer.buttons[number_of_buttons].buttonvalue.Length);

                    // Builds each key record of the button in layerData, then marshals it into
                    // pTouchValue at its own offset.
                    for (int number_of_keys = 0; number_of_keys < layer.buttons[number_of_buttons].buttonvalue.Length; number_of_keys++)
                    {

                        // Press
                        if (layer.buttons[number_of_buttons].buttonvalue[number_of_keys].makeSpecified == true)
                        {
                            // make and VK_Code are copied only when specified; otherwise they keep
                            // the default of the newly created BUTTON_KEY.
                            layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue[number_of_keys].make = layer.buttons[number_of_buttons].buttonvalue[number_of_keys].make;
                        }

                        // VK
                        if (layer.buttons[number_of_buttons].buttonvalue[number_of_keys].vk_codeSpecified == true)
                        {
                            // The VK code is stored without any checks.
                            layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue[number_of_keys].VK_Code = layer.buttons[number_of_buttons].buttonvalue[number_of_keys].vk_code;
                        }

                        // keymake
                        layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue[number_of_keys].Scan_Code = new byte[8];
                    
                        // Scan codes go into a fixed 8-byte array. Fewer than 8 leave trailing
                        // zeros; a ninth throws IndexOutOfRangeException, and the catch turns it
                        // into false.
                        for(int make_code=0; make_code < layer.buttons[number_of_buttons].buttonvalue[number_of_keys].scan_code.Length; make_code++)
                        {
                            // Each XML scan_code item contributes its Value byte.
                            layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue[number_of_keys].Scan_Code[make_code] = layer.buttons[number_of_buttons].buttonvalue[number_of_keys].scan_code[make_code].Value;
                        }
                    
                        // ptr to new Offset
                        IntPtr pTV = new IntPtr((long)pTouchValue + number_of_keys * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BUTTON_KEY)));
                    
                        // Key k lands at pTouchValue plus k times the BUTTON_KEY size. Passing
                        // false skips freeing old contents, since the block was just allocated.
                        System.Runtime.InteropServices.Marshal.StructureToPtr(layerData[DeviceIndex][LayoutIndex].buttonData[number_of_buttons].TouchValue[number_of_keys], pTV, false);
                    }

                    // The pointer is set before the button is marshalled, so the unmanaged button
                    // record carries the address of its key array.
                    trButton[number_of_buttons].TouchValue = pTouchValue;
                    
                    // ptr to new Offset
                    IntPtr pB = new IntPtr((long)pButton + number_of_buttons * trButtonSize);
                    
                    // Button n is copied to pButton plus n times trButtonSize, after its
                    // TouchValue pointer has been set.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(trButton[number_of_buttons], pB, false);
                    
                }

                // Stored only after every button has been written. If an exception occurs partway
                // through, tr keeps its earlier pointer while layerData is partly updated.
                tr[DeviceIndex][LayoutIndex].buttonData = pButton;
            }
            catch (Exception)
            {
                // Any exception, such as a null attribute string or too many scan codes, gives
                // false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save Graphic to structure
        /// </summary>
        /// <param name="DeviceIndex">Index of device</param>
        /// <param name="GraphicIndex">Index of xml file</param>
        private bool SaveToStructGraphic(int DeviceIndex, int GraphicIndex)
        {
            // Mirrors SaveToStructLayer: values go to both par_graphic and trGraphic, and
            // graphicfield records are packed into one unmanaged block.
            try
            {
                // transfer
                // erase field before display graphic
                if (graph.erasedisplaySpecified == true)
                {
                    // An unspecified erasedisplay becomes false in both copies.
                    trGraphic[DeviceIndex][GraphicIndex].erasedisplay = par_graphic[DeviceIndex][GraphicIndex].erasedisplay = graph.erasedisplay;
                }
                else
                {
                    trGraphic[DeviceIndex][GraphicIndex].erasedisplay = par_graphic[DeviceIndex][GraphicIndex].erasedisplay = false;
                }
                // keytostart
                if (graph.keytostartSpecified == true)
                {
                    // An unspecified keytostart stores 0xff instead of 0.
                    trGraphic[DeviceIndex][GraphicIndex].keytostart = par_graphic[DeviceIndex][GraphicIndex].keytostart = graph.keytostart;
                }
                else
                {
                    trGraphic[DeviceIndex][GraphicIndex].keytostart = par_graphic[DeviceIndex][GraphicIndex].keytostart = 0xff;
                }
                // name
                if (graph.name.Length > 0)
                {
                    // An empty name stores "", and a null one throws, giving false.
                    trGraphic[DeviceIndex][GraphicIndex].name = par_graphic[DeviceIndex][GraphicIndex].name = graph.name;
                }
                else
                {
                    trGraphic[DeviceIndex][GraphicIndex].name = par_graphic[DeviceIndex][GraphicIndex].name = ""; 
                }
                // showinlayer
                if (graph.showinlayer.Length > 0)
                {
                    // showinlayer follows the same empty-to-"" rule.
                    trGraphic[DeviceIndex][GraphicIndex].showinlayer = par_graphic[DeviceIndex][GraphicIndex].showinlayer = graph.showinlayer;
                }
                else
                {
                    trGraphic[DeviceIndex][GraphicIndex].showinlayer = par_graphic[DeviceIndex][GraphicIndex].showinlayer = "";
                }

                // number_of_graphic_data
                trGraphic[DeviceIndex][GraphicIndex].NumberOfGraphicData = par_graphic[DeviceIndex][GraphicIndex].NumberOfGraphicData = (UInt16)graph.graphicfield.Length;
                // The managed array has one entry per graphicfield. Its count was just stored,
                // cast to UInt16, as NumberOfGraphicData.
                par_graphic[DeviceIndex][GraphicIndex].graphic_data = new GRAPHIC_DATA[graph.graphicfield.Length];
                
                // allocate structure for GRAPHIC_DATA
                IntPtr pGraphicData = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(GRAPHIC_DATA)) * graph.graphicfield.Length);
                
                // Each graphicfield is copied with defaults: 0xff for the index, 0 for the
                // positions and false for animated. It is then marshalled into the block.
                for (int number_of_graphic_data = 0; number_of_graphic_data < graph.graphicfield.Length; number_of_graphic_data++)
                {
                    // index
                    if (graph.graphicfield[number_of_graphic_data].indexSpecified == true)
                    {
                        // A specified index is copied as is.
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].index = graph.graphicfield[number_of_graphic_data].index;
                    }
                    else
                    {
                        // An unspecified index stores 0xff.
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].index = 0xff;
                    }
                    // xPixel
                    if (graph.graphicfield[number_of_graphic_data].xpixelSpecified == true)
                    {
                        // xPixel and yPixel default to 0.
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].xPixel = graph.graphicfield[number_of_graphic_data].xpixel;
                    }
                    else
                    {
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].xPixel = 0;
                    }
                    // yPixel
                    if (graph.graphicfield[number_of_graphic_data].ypixelSpecified == true)
                    {
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].yPixel = graph.graphicfield[number_of_graphic_data].ypixel;
                    }
                    else
                    {
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].yPixel = 0;
                    }
                    // isAnimated
                    if (graph.graphicfield[number_of_graphic_data].animatedSpecified == true)
                    {
                        // An unspecified animated flag becomes false.
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].isAnimated = graph.graphicfield[number_of_graphic_data].animated;
                    }
                    else
                    {
                        par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data].isAnimated = false;
                    }

                    // ptr to new Offset
                    IntPtr pGD = new IntPtr((long)pGraphicData + number_of_graphic_data * System.Runtime.InteropServices.Marshal.SizeOf(typeof(GRAPHIC_DATA)));
                
                    // Record n lands at pGraphicData plus n times the GRAPHIC_DATA size.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(par_graphic[DeviceIndex][GraphicIndex].graphic_data[number_of_graphic_data], pGD, false);
                }

                // The transfer entry points at the block only after all records are written.
                trGraphic[DeviceIndex][GraphicIndex].graphic_data = pGraphicData;
            }
            catch (Exception)
            {
                // Exceptions leave trGraphic's previous pointer in place and return false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save Text to structure
        /// </summary>
        /// <param name="DeviceIndex">Index of device</param>
        /// <param name="TextIndex">Index of xml file</param>
        private bool SaveToStructText(int DeviceIndex, int TextIndex)
        {
            // Same pattern as SaveToStructGraphic, but for text: header values go to both copies,
            // and textfield records are packed into unmanaged memory.
            try
            {
                // transfer
                // erase field before display text
                if (txt.erasedisplaySpecified == true)
                {
                    // An unspecified erasedisplay becomes false.
                    trtext[DeviceIndex][TextIndex].erasedisplay = par_text[DeviceIndex][TextIndex].erasedisplay = txt.erasedisplay;
                }
                else
                {
                    trtext[DeviceIndex][TextIndex].erasedisplay = par_text[DeviceIndex][TextIndex].erasedisplay = false;
                }
                // keytostart
                if (txt.keytostartSpecified == true)
                {
                    // An unspecified keytostart stores 0xff.
                    trtext[DeviceIndex][TextIndex].keytostart = par_text[DeviceIndex][TextIndex].keytostart = txt.keytostart;
                }
                else
                {
                    trtext[DeviceIndex][TextIndex].keytostart = par_text[DeviceIndex][TextIndex].keytostart = 0xff;
                }
                // name
                if (txt.name.Length > 0)
                {
                    // An empty name stores "".
                    trtext[DeviceIndex][TextIndex].name = par_text[DeviceIndex][TextIndex].name = txt.name;
                }
                else
                {
                    trtext[DeviceIndex][TextIndex].name = par_text[DeviceIndex][TextIndex].name = ""; 
                }
                // showinlayer
                if (txt.showinlayer.Length > 0)
                {
                    // An empty showinlayer stores "".
                    trtext[DeviceIndex][TextIndex].showinlayer = par_text[DeviceIndex][TextIndex].showinlayer = txt.showinlayer;
                }
                else
                {
                    trtext[DeviceIndex][TextIndex].showinlayer = par_text[DeviceIndex][TextIndex].showinlayer = "";
                }

                // number_of_text_data
                trtext[DeviceIndex][TextIndex].NumberOfTextData = par_text[DeviceIndex][TextIndex].NumberOfTextData = (UInt16)txt.textfield.Length;
                // One TEXT_DATA entry per textfield; NumberOfTextData holds the same count cast to
                // UInt16.
                par_text[DeviceIndex][TextIndex].text_data = new TEXT_DATA[txt.textfield.Length];
                
                // allocate structure for TEXT_DATA
                IntPtr pTextData = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(TEXT_DATA)) * txt.textfield.Length);
                
                // Each textfield is copied with defaults and then marshalled at its own offset.
                for (int number_of_textfield_data = 0; number_of_textfield_data < txt.textfield.Length; number_of_textfield_data++)
                {
                    // font
                    if (txt.textfield[number_of_textfield_data].fontSpecified == true)
                    {
                        // An unspecified font becomes 0xff here, unlike buttons, where it becomes
                        // 0.
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].font = txt.textfield[number_of_textfield_data].font;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].font = 0xff;
                    }
                    // inverse
                    if (txt.textfield[number_of_textfield_data].inverseSpecified == true)
                    {
                        // inverse and setunderline default to false.
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].inverse = txt.textfield[number_of_textfield_data].inverse;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].inverse = false;
                    }
                    // setunderline
                    if (txt.textfield[number_of_textfield_data].setunderlineSpecified == true)
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].setunderline = txt.textfield[number_of_textfield_data].setunderline;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].setunderline = false;
                    }
                    // xPixel
                    if (txt.textfield[number_of_textfield_data].xpixelSpecified == true)
                    {
                        // Position and size values default to 0.
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].xPixel = txt.textfield[number_of_textfield_data].xpixel;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].xPixel = 0;
                    }
                    // yPixel
                    if (txt.textfield[number_of_textfield_data].ypixelSpecified == true)
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].yPixel = txt.textfield[number_of_textfield_data].ypixel;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].yPixel = 0;
                    }
                    // wPixel
                    if (txt.textfield[number_of_textfield_data].wpixelSpecified == true)
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].wPixel = txt.textfield[number_of_textfield_data].wpixel;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].wPixel = 0;
                    }
                    // hPixel
                    if (txt.textfield[number_of_textfield_data].hpixelSpecified == true)
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].hPixel = txt.textfield[number_of_textfield_data].hpixel;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].hPixel = 0;
                    }
                    
                    // text
                    if (txt.textfield[number_of_textfield_data].textstring.Length > 0)
                    {
                        // An empty textstring stores "", and a null one throws, giving false.
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].text = txt.textfield[number_of_textfield_data].textstring;
                    }
                    else
                    {
                        par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].text = "";
                    }
                    
                    // textmode
                    par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data].textmode = txt.textfield[number_of_textfield_data].textmode;
                    
                    // ptr to new Offset
                    IntPtr pTD = new IntPtr((long)pTextData + number_of_textfield_data * System.Runtime.InteropServices.Marshal.SizeOf(typeof(TEXT_DATA)));
                    
                    // Record n lands at pTextData plus n times the TEXT_DATA size.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(par_text[DeviceIndex][TextIndex].text_data[number_of_textfield_data], pTD, false);
                }

                // The pointer is published to trtext only after the loop has finished.
                trtext[DeviceIndex][TextIndex].text_data = pTextData;
            }
            catch (Exception)
            {
                // Any exception gives false and leaves trtext's old pointer in place.
                return false;
            }
            return true;
        }

        /// <summary>To find Touchkey by given serialnumber
        /// </summary>
        /// <returns>true if no error</returns>
        public bool FindTKBySerialnumber()
        {
            // Needs a successful LoadFromXmlGlobal first, because it reads par, tk and the
            // per-device arrays sized there.
            string text;
            // Works through the devices in par order. An early return abandons the remaining
            // devices and skips starting the polling thread.
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {

                // A null serial number stops the whole method with a message box.
                if (par[device_index].SerialNumber == null)
                {
                    System.Windows.Forms.MessageBox.Show("No valid serialnumber of device", "TouchKey Server");
                    return false;
                }

                // An empty serial number is accepted only when a single device is configured.
                if (par[device_index].SerialNumber.Length < 1 && par.GetLength(0) > 1)
                {
                    System.Windows.Forms.MessageBox.Show("Empty serialnumber of device", "TouchKey Server");
                    return false;
                }

                // Checks if Touchkey Device is available with given serialnumber
                if (TKDll.FindTouchkeyDeviceBySerialnumber(par[device_index].SerialNumber) == true)
                {

                    // open Touchkey
                    IntPtr hDevice = TKDll.OpenLCD(par[device_index]);
                    // A handle of 0 gets an error message; -1 is skipped silently. In both cases
                    // LCDHandle stays IntPtr.Zero and the loop moves on.
                    if (hDevice.ToInt32() == 0)
                    {
                        par[device_index].LCDHandle = IntPtr.Zero;
                        System.Windows.Forms.MessageBox.Show("Error open TouchKey device", "TouchKey Server");
                        // next device
                    }
                    else if (hDevice.ToInt32() == -1)
                    {
                        par[device_index].LCDHandle = IntPtr.Zero;
                        // next device
                    }
                    else
                    {
                        // Only a non-zero, non-minus-one handle is kept; all loading below happens
                        // for this device alone.
                        par[device_index].LCDHandle = hDevice;

                        // Files are looked up relative to the current directory, not the
                        // executable's location.
                        string xmlPath = Directory.GetCurrentDirectory() + "\\xml\\";

                        // One validator is reused for every file of this device.
                        ValidateTK validateFile = new ValidateTK();

                        // Inner arrays are sized from the counts that SaveToStructGlobal capped to
                        // the real array lengths, so indexing tk.Items below stays in range.
                        layerData[device_index] = new LAYER_DATA[par[device_index].NumberOfLayers];
                        tr[device_index] = new LAYER_DATA_TRANS[par[device_index].NumberOfLayers];

                        // layer
                        for (int number_of_layers = 0; number_of_layers < par[device_index].NumberOfLayers; number_of_layers++)
                        {
                            // An empty file name skips the slot, which then stays at its default,
                            // with lastWriteTicks at 0.
                            if (tk.Items[device_index].Layers[number_of_layers].Value.Length > 0)
                            {
                                // Each layer file must pass layer.xsd before it is loaded; a
                                // failure aborts the method.
                                if (validateFile.Validate(xmlPath, tk.Items[device_index].Layers[number_of_layers].Value + ".xml", "layer.xsd", ValidationType.Schema) == false)
                                {
                                    text = "No valid file " + tk.Items[device_index].Layers[number_of_layers].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                                // Loads into layerData and tr at this device and layer index; a
                                // failure aborts with a message.
                                if (LoadFromXmlLayer(xmlPath + tk.Items[device_index].Layers[number_of_layers].Value + ".xml", device_index, number_of_layers) == false)
                                {
                                    text = "Error in " + tk.Items[device_index].Layers[number_of_layers].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                            }
                        }

                        // A failed send only shows a message; graphics and text are still loaded
                        // and sent.
                        if (TKDll.SetAllLCDLayer(par[device_index].LCDHandle, tr[device_index]) == false)
                        {
                            text = "Error set Layers: " + par[device_index].SerialNumber;
                            System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                        }

                        // Graphic arrays are allocated only now, which is why LoadFromXmlGraphic
                        // needs a device to have been opened first.
                        par_graphic[device_index] = new GRAPHIC[par[device_index].NumberOfGraphics];
                        trGraphic[device_index] = new GRAPHIC_TRANS[par[device_index].NumberOfGraphics];

                        // graphics
                        for (int number_of_graphics = 0; number_of_graphics < par[device_index].NumberOfGraphics; number_of_graphics++)
                        {
                            // Graphic slots with an empty name are skipped.
                            if (tk.Items[device_index].graphics[number_of_graphics].Value.Length > 0)
                            {
                                // Graphic files are checked against Graphic.xsd.
                                if (validateFile.Validate(xmlPath, tk.Items[device_index].graphics[number_of_graphics].Value + ".xml", "Graphic.xsd", ValidationType.Schema) == false)
                                {
                                    text = "No valid file " + tk.Items[device_index].graphics[number_of_graphics].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                                // A graphic that fails to load aborts the method, just as a bad
                                // layer does.
                                if (LoadFromXmlGraphic(xmlPath + tk.Items[device_index].graphics[number_of_graphics].Value + ".xml", device_index, number_of_graphics) == false)
                                {
                                    text = "Error in " + tk.Items[device_index].graphics[number_of_graphics].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                            }
                        }

                        // The whole graphic transfer array for the device is sent in one call.
                        if (TKDll.SetAllGraphics(par[device_index].LCDHandle, trGraphic[device_index]) == false)
                        {
                            text = "Error set Graphics: " + par[device_index].SerialNumber;
                            System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                        }

                        // Text arrays are allocated here, sized by NumberOfTextfields.
                        par_text[device_index] = new TEXT[par[device_index].NumberOfTextfields];
                        trtext[device_index] = new TEXT_TRANS[par[device_index].NumberOfTextfields];

                        // text
                        for (int number_of_textfields = 0; number_of_textfields < par[device_index].NumberOfTextfields; number_of_textfields++)
                        {
                            // Text slots with an empty name are skipped.
                            if (tk.Items[device_index].text[number_of_textfields].Value.Length > 0)
                            {
                                // Text files are checked against Text.xsd.
                                if (validateFile.Validate(xmlPath, tk.Items[device_index].text[number_of_textfields].Value + ".xml", "Text.xsd", ValidationType.Schema) == false)
                                {
                                    text = "No valid file " + tk.Items[device_index].text[number_of_textfields].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                                // A load failure aborts with a message box.
                                if (LoadFromXmlText(xmlPath + tk.Items[device_index].text[number_of_textfields].Value + ".xml", device_index, number_of_textfields) == false)
                                {
                                    text = "Error in " + tk.Items[device_index].text[number_of_textfields].Value + ".xml";
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                    return false;
                                }
                            }
                        }

                        // A send failure only produces a message.
                        if (TKDll.SetAllTextFields(par[device_index].LCDHandle, trtext[device_index]) == false)
                        {
                            text = "Error set Textfields: " + par[device_index].SerialNumber;
                            System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                        }

                        // After all layers, graphics and text have been sent, layer 0 is sent
                        // again with true. This only happens when at least one layer exists.
                        if (tr[device_index].Length > 0)
                        {
                            // Its failure is reported but not returned.
                            if (TKDll.SetLCDLayer(par[device_index].LCDHandle, tr[device_index][0], true) == false)
                            {
                                text = "Error set Layer: " + par[device_index].SerialNumber;
                                System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            }
                        }
                    }
                }
                else
                {
                    // A device not found by serial number gets a message, and the loop goes on to
                    // the next one.
                    text = "No valid serialnumber " + par[device_index].SerialNumber;
                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                }
            }

            // start thread to check xml files for changes
            CreateXMLThread();

            // The polling work item has already been queued above. The result is true as soon as
            // any device holds a non-zero handle.
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {
                if (par[device_index].LCDHandle != IntPtr.Zero)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>To restart Touchkey by given serialnumber
        /// </summary>
        /// <returns>true if no error</returns>
        public bool RestartTK(bool restart)
        {
            // Reopens devices and resends their data. The polling loop calls it with true after a
            // global reload.
            string text;
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {
                // Reset per device so a handle from the previous device is never reused.
                IntPtr hDevice = IntPtr.Zero;

                // With restart false every device is processed. With restart true only devices
                // whose handle is IntPtr.Zero are processed; devices already open are skipped
                // entirely.
                if (restart == false || !(par[device_index].LCDHandle != IntPtr.Zero))
                {
                    // The same serial number checks as FindTKBySerialnumber, with early returns.
                    if (par[device_index].SerialNumber == null)
                    {
                        System.Windows.Forms.MessageBox.Show("No valid serialnumber of device", "TouchKey Server");
                        return false;
                    }

                    // Empty serials are allowed only for a single device.
                    if (par[device_index].SerialNumber.Length < 1 && par.GetLength(0) > 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Empty serialnumber of device", "TouchKey Server");
                        return false;
                    }

                    // open Touchkey
                    hDevice = TKDll.OpenLCD(par[device_index]);
                    // Unlike FindTKBySerialnumber, there is no prior lookup by serial number;
                    // OpenLCD is called directly.
                    if (hDevice.ToInt32() == 0)
                    {
                        par[device_index].LCDHandle = IntPtr.Zero;
                        System.Windows.Forms.MessageBox.Show("Error open TouchKey device", "TouchKey Server");
                        // next device
                    }
                    else if (hDevice.ToInt32() == -1)
                    {
                        // -1 leaves the handle at zero without a message.
                        par[device_index].LCDHandle = IntPtr.Zero;
                        // next device
                    }
                    else if (restart == true)
                    {
                        // Reached only when restart is true. With restart false, a successful open
                        // leaves par's handle unchanged and loads nothing.
                        par[device_index].LCDHandle = hDevice;


                        // Same xml folder under the current directory.
                        string xmlPath = Directory.GetCurrentDirectory() + "\\xml\\";

                        // Files are reloaded only when the arrays are null, which is the case
                        // after a global reload has replaced the outer arrays. No schema check is
                        // done on this path.
                        if (tr[device_index] == null || layerData[device_index] == null)
                        {
                            // Sized from the capped layer count, as at startup.
                            layerData[device_index] = new LAYER_DATA[par[device_index].NumberOfLayers];
                            tr[device_index] = new LAYER_DATA_TRANS[par[device_index].NumberOfLayers];

                            // layer
                            for (int number_of_layers = 0; number_of_layers < par[device_index].NumberOfLayers; number_of_layers++)
                            {
                                // Empty names are skipped.
                                if (tk.Items[device_index].Layers[number_of_layers].Value.Length > 0)
                                {
                                    // A layer that fails to load stops the whole restart with a
                                    // message.
                                    if (LoadFromXmlLayer(xmlPath + tk.Items[device_index].Layers[number_of_layers].Value + ".xml", device_index, number_of_layers) == false)
                                    {
                                        text = "Error in " + tk.Items[device_index].Layers[number_of_layers].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        return false;
                                    }
                                }
                            }
                        }
                        // Layers are sent only when the array exists and has entries.
                        if (tr[device_index] != null && tr[device_index].Length > 0)
                        {
                            // A failed send is only reported.
                            if (TKDll.SetAllLCDLayer(par[device_index].LCDHandle, tr[device_index]) == false)
                            {
                                text = "Error set Layers: " + par[device_index].SerialNumber;
                                System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            }
                        }

                        // Graphics are reloaded only when either graphic array is missing.
                        if (par_graphic[device_index] == null || trGraphic[device_index] == null)
                        {
                            // Sized from NumberOfGraphics.
                            par_graphic[device_index] = new GRAPHIC[par[device_index].NumberOfGraphics];
                            trGraphic[device_index] = new GRAPHIC_TRANS[par[device_index].NumberOfGraphics];

                            // graphics
                            for (int number_of_graphics = 0; number_of_graphics < par[device_index].NumberOfGraphics; number_of_graphics++)
                            {
                                // Empty names are skipped.
                                if (tk.Items[device_index].graphics[number_of_graphics].Value.Length > 0)
                                {
                                    // A load failure returns false.
                                    if (LoadFromXmlGraphic(xmlPath + tk.Items[device_index].graphics[number_of_graphics].Value + ".xml", device_index, number_of_graphics) == false)
                                    {
                                        text = "Error in " + tk.Items[device_index].graphics[number_of_graphics].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        return false;
                                    }
                                }
                            }
                        }

                        // Sent only if there is at least one graphic.
                        if (trGraphic[device_index] != null && trGraphic[device_index].Length > 0)
                        {
                            // Failure is reported, not returned.
                            if (TKDll.SetAllGraphics(par[device_index].LCDHandle, trGraphic[device_index]) == false)
                            {
                                text = "Error set Graphics: " + par[device_index].SerialNumber;
                                System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            }
                        }

                        // The reload below runs when par_text or trGraphic is null.
                        if (par_text[device_index] == null || trGraphic[device_index] == null)
                        {
                            // Text arrays are allocated only when there is at least one textfield;
                            // with a count of 0 they stay null and the send below is skipped.
                            if (par[device_index].NumberOfTextfields > 0)
                            {
                                par_text[device_index] = new TEXT[par[device_index].NumberOfTextfields];
                                trtext[device_index] = new TEXT_TRANS[par[device_index].NumberOfTextfields];
                            }

                            // text
                            for (int number_of_textfields = 0; number_of_textfields < par[device_index].NumberOfTextfields; number_of_textfields++)
                            {
                                // Empty names are skipped.
                                if (tk.Items[device_index].text[number_of_textfields].Value.Length > 0)
                                {
                                    // A load failure returns false.
                                    if (LoadFromXmlText(xmlPath + tk.Items[device_index].text[number_of_textfields].Value + ".xml", device_index, number_of_textfields) == false)
                                    {
                                        text = "Error in " + tk.Items[device_index].text[number_of_textfields].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        return false;
                                    }
                                }
                            }
                        }

                        // textfields 
                        if (trtext[device_index] != null && trtext[device_index].Length > 0)
                        {
                            // A send failure is only reported.
                            if (TKDll.SetAllTextFields(par[device_index].LCDHandle, trtext[device_index]) == false)
                            {
                                text = "Error set Textfields: " + par[device_index].SerialNumber;
                                System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            }
                        }

                        // tr[device_index] was allocated above when null, so checking its Length
                        // is enough; layer 0 is sent with true.
                        if (tr[device_index].Length > 0)
                        {
                            // Failure only shows a message.
                            if (TKDll.SetLCDLayer(par[device_index].LCDHandle, tr[device_index][0], true) == false)
                            {
                                text = "Error set Layer: " + par[device_index].SerialNumber;
                                System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            }
                        }
                    }
                }
            }

            // True if any device ended with an open handle, including devices skipped because they
            // were already open.
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {
                if (par[device_index].LCDHandle != IntPtr.Zero)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>To find Keyboard by given serialnumber
        /// </summary>
        /// <returns>true if no error</returns>
        public bool FindKeyboardBySerialnumber(bool restart)
        {
            // Uses par's serial numbers, so it needs par and kbPar from SaveToStructGlobal to have
            // the same length.
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {
                // Reset per iteration.
                IntPtr hDevice = IntPtr.Zero;

                // With restart true, keyboards that are still open, for example ones carried over
                // by serial number during a reload, are left alone.
                if (restart == false || !(kbPar[device_index].KeyboardHandle != IntPtr.Zero))
                {

                    // The same null and empty serial checks as the display methods, with early
                    // returns.
                    if (par[device_index].SerialNumber == null)
                    {
                        System.Windows.Forms.MessageBox.Show("No valid serialnumber of device", "TouchKey Server");
                        return false;
                    }

                    // Empty serials are allowed only when a single device is configured.
                    if (par[device_index].SerialNumber.Length < 1 && par.GetLength(0) > 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Empty serialnumber of device", "TouchKey Server");
                        return false;
                    }

                    // The keyboard entry takes the display's serial number before opening.
                    kbPar[device_index].SerialNumber = par[device_index].SerialNumber;

                    // open Keyboard
                    hDevice = TKDll.OpenKeyboardBySerialnumber(kbPar[device_index].SerialNumber);
                    // Both 0 and -1 leave the handle at zero without any message.
                    if (hDevice.ToInt32() == 0)
                    {
                        kbPar[device_index].KeyboardHandle = IntPtr.Zero;
                        // next device
                    }
                    else if (hDevice.ToInt32() == -1)
                    {
                        kbPar[device_index].KeyboardHandle = IntPtr.Zero;
                        // next device
                    }
                    else
                    {
                        // Only a valid handle is stored.
                        kbPar[device_index].KeyboardHandle = hDevice;
                    }
                }
            }

            // True if at least one keyboard handle is open.
            for (int device_index = 0; device_index < par.GetLength(0); device_index++)
            {
                if (kbPar[device_index].KeyboardHandle != IntPtr.Zero)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>To find all Touchkeydevices by given VID and PID
        /// </summary>
        /// <param name="TouchkeyVID">VID part of Touchkey PNP string</param>
        /// <param name="TouchkeyPID">PID part of Touchkey PNP string</param>
        /// <param name="ObvizaVID">VID part of Obviza PNP string</param>
        /// <param name="ObvizaPID">PID part of Obviza PNP string</param>
        /// <returns>true if no error</returns>
        public bool FindAllTouchkeyDevices(UInt16 TouchkeyVID, UInt16 TouchkeyPID, UInt16 ObvizaVID, UInt16 ObvizaPID)
        {
            // Passes the four IDs straight to TKDll and returns its result.
            return TKDll.FindTouchkeyDevices(TouchkeyVID, TouchkeyPID, ObvizaVID, ObvizaPID);
        }

        /// <summary>
        /// Each call queues another polling work item with this instance as its state.
        /// </summary>
        public void CreateXMLThread()
        {
            // queue the xml check on the thread pool
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProcXML), this);
            // we need to sleep because main thread is by not stopped to wait for the thread to start
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Runs on a thread-pool thread and shares every field with the caller without
        /// synchronization. stop is never set in this method, so the loop only ends with the
        /// process.
        /// </summary>
        private static void ThreadProcXML(Object stateInfo)
        {
            bool stop = false;
            string text;

            // The state object is the ReadWriteTK instance passed by CreateXMLThread.
            ReadWriteTK _tk = (ReadWriteTK)stateInfo;

            // The path is built once per work item from the current directory at that moment.
            string xmlPath = Directory.GetCurrentDirectory() + "\\xml\\";

            // One validator is used for every check in this loop.
            ValidateTK validateFile = new ValidateTK();

            // Each pass checks the global file first, then each device's text, graphic and layer
            // files.
            while (!stop)
            {
                // test for new xml file
                if (_tk.lastWriteTicks < System.IO.File.GetLastWriteTime(xmlPath + "TouchKey.xml").Ticks)
                {
                    // The stored time is updated before validating. A file that fails both
                    // attempts is not retried until it is written again.
                    _tk.lastWriteTicks = System.IO.File.GetLastWriteTime(xmlPath + "TouchKey.xml").Ticks;

                    // The check is repeated after 20 ms, which gives a writer still saving the
                    // file time to finish.
                    if (validateFile.Validate(xmlPath, "TouchKey.xml", "TouchKey.xsd", ValidationType.Schema) == false)
                    {
                        System.Threading.Thread.Sleep(20);
                        if (validateFile.Validate(xmlPath, "TouchKey.xml", "TouchKey.xsd", ValidationType.Schema) == false)
                        {
                            text = "No valid file TouchKey.xml";
                            System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            // continue restarts the outer while loop and skips this pass's
                            // per-file checks.
                            continue;
                        }
                    }

                    // The load is also tried twice, 20 ms apart. LoadFromXmlGlobal resets
                    // lastWriteTicks from the file itself.
                    if (_tk.LoadFromXmlGlobal(xmlPath + "TouchKey.xml") == false)
                    {
                        System.Threading.Thread.Sleep(20);
                        if (_tk.LoadFromXmlGlobal(xmlPath + "TouchKey.xml") == false)
                        {
                            text = "Error in TouchKey.xml";
                            System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                            // The failure is reported, and the next pass starts.
                            continue;
                        }
                    }

                    // restart Touchkey device
                    if (_tk.RestartTK(true) == false)
                    {
                        // A failed restart skips this pass's per-file checks.
                        continue;
                    }
                }

                // Reads par's counts and tk's file names as they stand after any reload above.
                for (int device_index = 0; device_index < _tk.par.GetLength(0); device_index++)
                {

                    // Text
                    for (int number_of_textfields = 0; number_of_textfields < _tk.par[device_index].NumberOfTextfields; number_of_textfields++)
                    {
                        // Devices that were never opened keep null inner arrays and are skipped.
                        if (_tk.par_text[device_index] != null)
                        {
                            // A newer write time means the file was saved after it was last
                            // loaded. Stored ticks of 0 count as older than any existing file.
                            if (_tk.par_text[device_index][number_of_textfields].lastWriteTicks < System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml").Ticks)
                            {
                                // Updated before validating, as for the global file.
                                _tk.par_text[device_index][number_of_textfields].lastWriteTicks = System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml").Ticks;

                                // Validated against Text.xsd, with a single retry after 20 ms.
                                if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml", "Text.xsd", ValidationType.Schema) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml", "Text.xsd", ValidationType.Schema) == false)
                                    {
                                        text = "No valid file " + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        // Here continue moves on to the next textfield, not the
                                        // next pass.
                                        continue;
                                    }
                                }

                                // Loading is retried once after 20 ms before the error is
                                // reported.
                                if (_tk.LoadFromXmlText(xmlPath + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml", device_index, number_of_textfields) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (_tk.LoadFromXmlText(xmlPath + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml", device_index, number_of_textfields) == false)
                                    {
                                        text = "Error in " + _tk.tk.Items[device_index].text[number_of_textfields].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        continue;
                                    }
                                }

                                // Only the changed textfield is sent, using its transfer entry.
                                if (TKDll.SetTextField(_tk.par[device_index].LCDHandle, _tk.trtext[device_index][number_of_textfields]) == false)
                                {
                                    text = "Error set Textfield: " + _tk.par[device_index].SerialNumber;
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                }

                            }
                        }
                    }

                    // Graphic
                    // Check all Graphic
                    for (int number_of_graphic = 0; number_of_graphic < _tk.par[device_index].NumberOfGraphics; number_of_graphic++)
                    {
                        // Graphics are skipped for devices whose graphic arrays were never
                        // allocated.
                        if (_tk.par_graphic[device_index] != null)
                        {
                            // Same write-time comparison as for text files.
                            if (_tk.par_graphic[device_index][number_of_graphic].lastWriteTicks < System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml").Ticks)
                            {
                                // The new time is stored before validation.
                                _tk.par_graphic[device_index][number_of_graphic].lastWriteTicks = System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml").Ticks;

                                // Checked against Graphic.xsd, with a single retry.
                                if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml", "Graphic.xsd", ValidationType.Schema) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml", "Graphic.xsd", ValidationType.Schema) == false)
                                    {
                                        text = "No valid file " + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        // Moves on to the next graphic.
                                        continue;
                                    }
                                }

                                // Loading is retried once after 20 ms.
                                if (_tk.LoadFromXmlGraphic(xmlPath + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml", device_index, number_of_graphic) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (_tk.LoadFromXmlGraphic(xmlPath + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml", device_index, number_of_graphic) == false)
                                    {
                                        text = "Error in " + _tk.tk.Items[device_index].graphics[number_of_graphic].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        continue;
                                    }
                                }

                                // Only the changed graphic is sent.
                                if (TKDll.SetGraphic(_tk.par[device_index].LCDHandle, _tk.trGraphic[device_index][number_of_graphic]) == false)
                                {
                                    text = "Error set Graphic: " + _tk.par[device_index].SerialNumber;
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                }

                            }
                        }
                    }

                    // Layout
                    // Check all Layers
                    for (int number_of_layers = 0; number_of_layers < _tk.par[device_index].NumberOfLayers; number_of_layers++)
                    {
                        // Layers are skipped for devices whose layer arrays were never allocated.
                        if (_tk.layerData[device_index] != null)
                        {
                            // Same write-time comparison as for text and graphic files.
                            if (_tk.layerData[device_index][number_of_layers].lastWriteTicks < System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml").Ticks)
                            {
                                // Stored before validation, so a bad file is reported only once.
                                _tk.layerData[device_index][number_of_layers].lastWriteTicks = System.IO.File.GetLastWriteTime(xmlPath + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml").Ticks;
                                // Checked against layer.xsd, with a single retry.
                                if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml", "layer.xsd", ValidationType.Schema) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (validateFile.Validate(xmlPath, _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml", "layer.xsd", ValidationType.Schema) == false)
                                    {
                                        text = "No valid file " + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        // Moves on to the next layer.
                                        continue;
                                    }
                                }

                                // Loading is retried once after 20 ms.
                                if (_tk.LoadFromXmlLayer(xmlPath + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml", device_index, number_of_layers) == false)
                                {
                                    System.Threading.Thread.Sleep(20);
                                    if (_tk.LoadFromXmlLayer(xmlPath + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml", device_index, number_of_layers) == false)
                                    {
                                        text = "Error in " + _tk.tk.Items[device_index].Layers[number_of_layers].Value + ".xml";
                                        System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                        continue;
                                    }
                                }

                                // The changed layer is sent with false, whereas startup and
                                // restart send layer 0 with true.
                                if (TKDll.SetLCDLayer(_tk.par[device_index].LCDHandle, _tk.tr[device_index][number_of_layers], false) == false)
                                {
                                    // Failure is reported, and polling goes on.
                                    text = "Error set Layer: " + _tk.par[device_index].SerialNumber;
                                    System.Windows.Forms.MessageBox.Show(text, "TouchKey Server");
                                }
                            }
                        }
                    }
                }
                // Waits 10 ms between passes, so each watched file's write time is read roughly a
                // hundred times a second.
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}
