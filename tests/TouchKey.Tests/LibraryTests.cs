/*
 * Tests ValidateTK and ReadWriteTK without the form. They cover schema validation results, the
 * loading of TouchKey.xml and of a device's layer, graphic and text files, and the values and
 * counts those loads pass to the device library. Each test starts in a fresh directory from
 * Rig.Setup, which copies the shipped schemas and lists the attached serials.
 */
using System.IO;
using System.Xml;
using TouchKeyData;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// Ends in a separator because the tests append file names to it, while Validate takes the
    /// directory and the file names apart.
    /// </summary>
    static string Xml => Path.Combine(Rig.Dir, "xml") + Path.DirectorySeparatorChar;

    [Fact]
    public void ValidatesAndLoadsTheFilesOfAConfiguredDevice()
    {
        Rig.Setup("TK1");
        Rig.Config("TK1");
        Rig.Files("TK1");
        var validate = new ValidateTK();
        Assert.True(validate.Validate(Xml, "TouchKey.xml", "TouchKey.xsd", ValidationType.Schema));
        // A layer body with no buttons element, which the layer schema rejects.
        Rig.Write("Bad", "Layer", "layer.xsd", "<name>Main</name><keytostart>0</keytostart>");
        Assert.False(validate.Validate(Xml, "Bad.xml", "layer.xsd", ValidationType.Schema));
        var rw = new ReadWriteTK();
        Assert.True(rw.LoadFromXmlGlobal(Xml + "TouchKey.xml"));
        // Needs the global file loaded and TK1 attached by Setup.
        Assert.True(rw.FindTKBySerialnumber());
        Assert.True(rw.LoadFromXmlLayer(Xml + "LTK1.xml", 0, 0));
        Assert.True(rw.LoadFromXmlGraphic(Xml + "GTK1.xml", 0, 0));
        Assert.True(rw.LoadFromXmlText(Xml + "TTK1.xml", 0, 0));
        Assert.False(rw.LoadFromXmlText(Xml + "GTK1.xml", 0, 0));
    }

    [Fact]
    public void AbsentOptionalElementsTakeTheDefaultsAndCountsFollowTheLists()
    {
        Rig.Setup("TK1");
        // Declares 3 layers, 0 graphics and 2 texts but lists one of each, and gives no Contrast
        // or Backlight.
        Rig.Write("TouchKey", "TouchKey", "TouchKey.xsd", "<Device><Serialnumber>TK1</Serialnumber><NumberOfLayers>3</NumberOfLayers>"
            + "<NumberOfGraphics>0</NumberOfGraphics><NumberOfText>2</NumberOfText><Layers><Layer>L</Layer></Layers>"
            + "<graphics><graphic>G</graphic></graphics><text><txt>T</txt></text></Device>");
        // A button with no position, size, font or modes, one scan code and an empty startlayer.
        Rig.Write("L", "Layer", "layer.xsd", "<name>M</name><index>4</index><keytostart>0</keytostart><buttons><buttondata>"
            + "<beepfreq>0</beepfreq><beepduration>0</beepduration><text>B</text><startlayer/><buttonvalue><scan_code>1</scan_code>"
            + "</buttonvalue></buttondata></buttons>");
        Rig.Write("G", "graphic", "Graphic.xsd", "<name>G</name><showinlayer>M</showinlayer><graphicfield/>");
        Rig.Write("T", "text", "Text.xsd", "<name>T</name><showinlayer>M</showinlayer><textfield><textstring>S</textstring><textmode>0</textmode></textfield>");
        var rw = new ReadWriteTK();
        Assert.True(rw.LoadFromXmlGlobal(Xml + "TouchKey.xml"));
        Assert.True(rw.FindTKBySerialnumber());
        // Counts follow the lists, not the declared numbers: 3, 0 and 2 become 1, 1 and 1, and
        // absent Contrast and Backlight send 0.
        Rig.WaitFor("OpenLCD serial=\"TK1\" contrast=0 backlight=0 layers=1 graphics=1 texts=1");
        // Absent numbers send 0, the empty startlayer sends "", and scan code 1 fills the first of
        // 8 bytes as 01 with 00 after it.
        Rig.WaitFor("SetAllLCDLayer", "{index=4 name=\"M\" keytostart=0 buttons=[{text=\"B\" x=0 y=0 w=0 h=0 font=0 textmode=0 framemode=0 "
            + "inverse=0 press=0 beep=0 beepfreq=0 beepduration=0 touchindex=0 keyboardoutput=0 startlayer=\"\" keys=[{vk=0 make=0 scan=01 00 ");
        // An empty graphicfield and no keytostart send 255 for both index and keytostart, not 0;
        // an absent text font in the next line does the same.
        Rig.WaitFor("SetAllGraphics", "{name=\"G\" layer=\"M\" keytostart=255 erase=0 fields=[{index=255 x=0 y=0 animated=0}]}");
        Rig.WaitFor("SetAllTextFields", "{name=\"T\" layer=\"M\" keytostart=255 erase=0 fields=[{text=\"S\" x=0 y=0 w=0 h=0 font=255 inverse=0 underline=0 textmode=0}]}");
    }

    [Fact]
    public void ValidateAndLoadFailOnABrokenSchemaAnInvalidFileOrAMissingFile()
    {
        Rig.Setup();
        Rig.Config("TK1");
        var validate = new ValidateTK();
        // A nameless xs:element makes the schema itself invalid; Validate then returns false
        // instead of throwing.
        File.WriteAllText(Xml + "Broken.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element/></xs:schema>");
        Assert.False(validate.Validate(Xml, "TouchKey.xml", "Broken.xsd", ValidationType.Schema));
        Assert.False(validate.Validate(Xml, "TouchKey.xml", "Missing.xsd", ValidationType.Schema));
        Assert.False(validate.Validate(Xml, "Missing.xml", "TouchKey.xsd", ValidationType.Schema));
        Rig.Write("Invalid", "TouchKey", "TouchKey.xsd", "<Device><Serialnumber>TK1</Serialnumber><Contrast>x</Contrast></Device>");
        Assert.False(validate.Validate(Xml, "Invalid.xml", "TouchKey.xsd", ValidationType.Schema));
        // The same instance still passes a good file after four failures, so a failure leaves no
        // state behind.
        Assert.True(validate.Validate(Xml, "TouchKey.xml", "TouchKey.xsd", ValidationType.Schema));
        // A global file that does not exist makes the load return false.
        Assert.False(new ReadWriteTK().LoadFromXmlGlobal(Xml + "Missing.xml"));
    }
}
