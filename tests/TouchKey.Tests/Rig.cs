using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TouchKeySvr;

/// <summary>Test rig: a working directory whose xml/ holds the shipped schemas and the files a test
/// writes, the devices the stand-in reports attached, the stand-in's output (fd 1 goes to a file)
/// and the closing of each message box the server shows.</summary>
static class Rig
{
    public const string Device = "<Serialnumber>{0}</Serialnumber><Contrast>20</Contrast><Backlight>100</Backlight>"
        + "<NumberOfLayers>1</NumberOfLayers><NumberOfGraphics>1</NumberOfGraphics><NumberOfText>1</NumberOfText>"
        + "<Layers><Layer>L{0}</Layer></Layers><graphics><graphic>G{0}</graphic></graphics><text><txt>T{0}</txt></text>";
    public const string Layer = "<name>Main</name><index>0</index><keytostart>2</keytostart><buttons><buttondata>"
        + "<beep>true</beep><beepfreq>1000</beepfreq><beepduration>50</beepduration><xpixel>5</xpixel><ypixel>6</ypixel>"
        + "<wpixel>60</wpixel><hpixel>30</hpixel><text>{0}</text><font>1</font><startlayer>Next</startlayer>"
        + "<buttonvalue><vk_code>13</vk_code><make>true</make><scan_code>28</scan_code><scan_code>156</scan_code></buttonvalue>"
        + "</buttondata></buttons>";
    public const string Graphic = "<name>Logo</name><showinlayer>Main</showinlayer><keytostart>3</keytostart>"
        + "<erasedisplay>true</erasedisplay><graphicfield><xpixel>{0}</xpixel><ypixel>7</ypixel><index>1</index></graphicfield>";
    public const string Text = "<name>Status</name><showinlayer>Main</showinlayer><textfield><xpixel>1</xpixel>"
        + "<ypixel>2</ypixel><wpixel>120</wpixel><hpixel>16</hpixel><font>2</font><textstring>{0}</textstring><textmode>0</textmode></textfield>";

    static readonly string Log = Path.GetTempFileName();
    static long mark;
    public static readonly List<string> Messages = new List<string>();
    public static string Dir;

    [DllImport("libc")] static extern int open(string path, int flags, int mode);
    [DllImport("libc")] static extern int dup2(int oldfd, int newfd);

    static Rig()
    {
        dup2(open(Log, 0x441, 420), 1); // O_WRONLY | O_CREAT | O_APPEND
    }

    public static string TestDir => Path.GetDirectoryName(typeof(Rig).Assembly.Location);

    /// <summary>A new working directory with the schemas; the given devices are attached.</summary>
    public static void Setup(params string[] attached)
    {
        Dir = Path.Combine(Path.GetTempPath(), "tk-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Dir, "xml"));
        foreach (var xsd in Directory.GetFiles(Path.Combine(TestDir, "xml"), "*.xsd"))
            File.Copy(xsd, Path.Combine(Dir, "xml", Path.GetFileName(xsd)));
        Attach(attached);
        Environment.SetEnvironmentVariable("TOUCHKEY_DEVICES", Path.Combine(Dir, "devices"));
        Directory.SetCurrentDirectory(Dir);
        Messages.Clear();
        mark = new FileInfo(Log).Length;
    }

    public static void Attach(params string[] serials) => File.WriteAllLines(Path.Combine(Dir, "devices"), serials);

    /// <summary>Writes xml/name.xml with the root element and namespace of the schema xsd.</summary>
    public static string Write(string name, string root, string xsd, string body, params object[] args)
    {
        string path = Path.Combine(Dir, "xml", name + ".xml");
        // written aside and moved in, so that the server never reads half a file
        File.WriteAllText(path + ".new", string.Format("<?xml version=\"1.0\"?><{0} xmlns=\"http://tempuri.org/{1}\">", root, xsd)
            + string.Format(body, args) + "</" + root + ">");
        File.Delete(path);
        File.Move(path + ".new", path);
        return path;
    }

    public static void Config(params string[] serials) =>
        Write("TouchKey", "TouchKey", "TouchKey.xsd", string.Concat(serials.Select(s => "<Device>" + string.Format(Device, s) + "</Device>")));

    /// <summary>The layer, graphic and text file that Config names for a device.</summary>
    public static void Files(string serial, string button = "OK", int x = 100, string text = "Ready")
    {
        Write("L" + serial, "Layer", "layer.xsd", Layer, button);
        Write("G" + serial, "graphic", "Graphic.xsd", Graphic, x);
        Write("T" + serial, "text", "Text.xsd", Text, text);
    }

    /// <summary>The stand-in's output since Setup.</summary>
    public static string Output()
    {
        using (var s = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            s.Position = mark;
            return new StreamReader(s).ReadToEnd();
        }
    }

    /// <summary>Waits up to 10 s for a line of output that holds every part.</summary>
    public static string WaitFor(params string[] parts)
    {
        for (int i = 0; i < 500; i++)
        {
            var line = Output().Split('\n').FirstOrDefault(l => parts.All(l.Contains));
            if (line != null)
                return line;
            Thread.Sleep(20);
        }
        throw new TimeoutException("no output line with " + string.Join(", ", parts) + " in:\n" + Output());
    }

    /// <summary>Runs the server's form as Main does, on a thread of its own, closing each message box;
    /// once the form has loaded, then runs and the form is closed unless it closed itself. Returns
    /// whether the form loaded and stayed open.</summary>
    public static bool Run(Action<TouchKeyForm> then = null)
    {
        TouchKeyForm form = null;
        Exception error = null;
        bool done = false;
        var thread = new Thread(() =>
        {
            try
            {
                form = new TouchKeyForm();
                bool loaded = false;
                form.Load += (s, e) => loaded = true;
                using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (var box in Application.OpenForms.OfType<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            box.Close();
                        }
                        if (loaded && !done)
                        {
                            done = true;
                            try { then?.Invoke(form); }
                            catch (Exception x) { error = x; }
                            if (!form.IsDisposed)
                                form.Close();
                        }
                    };
                    timer.Start();
                    Application.Run(form);
                }
            }
            catch (ObjectDisposedException) when (form.IsDisposed)
            {
                // Mono's Application.Run ends so when the form closes itself while it loads
            }
            catch (Exception x)
            {
                error = x;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null)
            throw new Exception(error.Message, error);
        return done;
    }

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    public static object Call(object o, string name, params object[] args) =>
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
}
