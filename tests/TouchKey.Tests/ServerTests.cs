/*
 * Runs the server's form through Rig.Run and checks the calls it makes on the device library, read
 * back as output lines through Rig.WaitFor. It also checks the message box texts that Rig.Run
 * records. The tests cover the start, each start-up error, the tray icon and buttons, plugging and
 * removing devices, and reloading changed files. One test checks a second server process that
 * refuses to start. Rig.Run calls a test's action once the form has loaded and returns whether the
 * form stayed open that long.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TouchKeyData;
using TouchKeySvr;
using Xunit;

public class ServerTests
{
    [Fact]
    public void StartSendsTheDeviceItsFilesAndOpensItsKeyboard()
    {
        Rig.Setup("TK1");
        Rig.Config("TK1");
        Rig.Files("TK1");
        Assert.True(Rig.Run());
        Assert.Empty(Rig.Messages);
        var lines = new[]
        {
            Rig.WaitFor("OpenLCD serial=\"TK1\" contrast=20 backlight=100 layers=1 graphics=1 texts=1"),
            Rig.WaitFor("SetAllLCDLayer", "{index=0 name=\"Main\" keytostart=2 buttons=[{text=\"OK\" x=5 y=6 w=60 h=30 font=1 ",
                "beep=1 beepfreq=1000 beepduration=50", "startlayer=\"Next\" keys=[{vk=13 make=1 scan=1C 9C 00 00 00 00 00 00}]}]} -> 1"),
            Rig.WaitFor("SetAllGraphics", "{name=\"Logo\" layer=\"Main\" keytostart=3 erase=1 fields=[{index=1 x=100 y=7 animated=0}]} -> 1"),
            Rig.WaitFor("SetAllTextFields", "{name=\"Status\" layer=\"Main\" keytostart=255 erase=0 fields=[{text=\"Ready\" x=1 y=2 w=120 h=16 font=2 ", "-> 1"),
            Rig.WaitFor("SetLCDLayer", "show=1", "text=\"OK\"", "-> 1"),
            Rig.WaitFor("OpenKeyboardBySerialnumber serial=\"TK1\""),
        };
        Assert.DoesNotContain("-> -1", lines.Last());
        // At start only the SetAll calls are used; SetGraphic appears when a graphic file changes.
        Assert.DoesNotContain("SetGraphic ", Rig.Output());
        // IndexOf gives each line's first position, so the array equals its sorted copy only if
        // the calls came in the order listed.
        var at = lines.Select(l => Rig.Output().IndexOf(l)).ToArray();
        Assert.Equal(at.OrderBy(i => i), at);
    }

    /// <summary>
    /// Each row overwrites one file that Rig.Files wrote, or with nulls attaches no device, and
    /// names the single message box expected.
    /// </summary>
    [Theory]
    [InlineData("TouchKey", "TouchKey", "<Device><Contrast>1</Contrast></Device>", "No valid file TouchKey.xml")]
    [InlineData(null, null, null, "No Device connected")]
    [InlineData("TouchKey", "TouchKey", "<Device><Serialnumber>TK1</Serialnumber><NumberOfGraphics>1</NumberOfGraphics></Device>", "Error in TouchKey.xml")]
    [InlineData("TouchKey", "TouchKey", "<Device><Serialnumber></Serialnumber></Device>", "No valid serialnumber of device")]
    [InlineData("TouchKey", "TouchKey", "<Device><Serialnumber>TK2</Serialnumber></Device>", "No valid serialnumber TK2")]
    [InlineData("LTK1", "Layer", "<name>Main</name><keytostart>0</keytostart>", "No valid file LTK1.xml")]
    [InlineData("LTK1", "Layer", "<name>Main</name><keytostart>0</keytostart><buttons/>", "Error in LTK1.xml")]
    [InlineData("GTK1", "graphic", "<name>Logo</name>", "No valid file GTK1.xml")]
    [InlineData("TTK1", "text", "<name>Status</name><showinlayer>Main</showinlayer>", "No valid file TTK1.xml")]
    public void StartUpErrorsSayWhatIsWrong(string file, string root, string body, string message)
    {
        Rig.Setup(file == null ? new string[0] : new[] { "TK1" });
        Rig.Config("TK1");
        Rig.Files("TK1");
        if (file != null)
            Rig.Write(file, root, root == "Layer" ? "layer.xsd" : root == "graphic" ? "Graphic.xsd" : root == "text" ? "Text.xsd" : "TouchKey.xsd", body);
        bool running = Rig.Run();
        Assert.Equal(new[] { message }, Rig.Messages);
        // Only an invalid TouchKey.xml makes the form close itself; after any other start-up error
        // here the server keeps running.
        Assert.Equal(message != "No valid file TouchKey.xml", running);
    }

    [Fact]
    public void SecondStartSaysAlreadyRunningAndExits()
    {
        // started in Rig.Dir, which holds no TouchKey.xml: the server reads the example beside it
        Rig.Setup("TK000001");
        // Xvfb prints its display number on stdout; the second server gets this display of its
        // own, so xdotool finds only its message box.
        var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
        var display = ":" + xvfb.StandardOutput.ReadLine();
        var first = Start(Environment.GetEnvironmentVariable("DISPLAY"), null, out var firstOutput);
        try
        {
            // The second start is made only once the first server is fully up and has opened its
            // keyboard.
            Until(() => firstOutput.ToString().Contains("OpenKeyboardBySerialnumber"));
            // Mono's trace option logs each call of MessageBox.Show with its arguments to stdout,
            // where the box text is read.
            var second = Start(display, "--trace=M:System.Windows.Forms.MessageBox:Show", out var secondOutput);
            Until(() => secondOutput.ToString().Contains("ENTER: System.Windows.Forms.MessageBox:Show"));
            Assert.Contains(":TouchKeySvr already running]", secondOutput.ToString());
            var xdotool = new ProcessStartInfo("xdotool", "search --name \"TouchKey Server\" key --window %1 Return") { UseShellExecute = false };
            xdotool.EnvironmentVariables["DISPLAY"] = display;
            // Return is pressed again until the second process exits, because the box may not
            // exist yet on an early try; each try waits 500 ms.
            Until(() => { Process.Start(xdotool).WaitForExit(); return second.WaitForExit(500); });
            // The refusing instance exits before signing up for device notifications.
            Assert.DoesNotContain("RegisterDeviceNotification", secondOutput.ToString());
        }
        finally
        {
            // Killed in finally so no process outlives a failed assertion.
            first.Kill();
            xvfb.Kill();
        }
    }

    /// <summary>Starts the server as a user does, with the native host beside the tests.</summary>
    static Process Start(string display, string monoOptions, out StringBuilder output)
    {
        var info = new ProcessStartInfo(Path.Combine(Rig.TestDir, "TouchKeySvr")) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["DISPLAY"] = display;
        info.EnvironmentVariables["MONO_ENV_OPTIONS"] = monoOptions;
        var process = Process.Start(info);
        var text = output = new StringBuilder();
        process.OutputDataReceived += (s, e) => { lock (text) text.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    /// <summary>
    /// Polls every 20 ms and fails the test once 20 s have passed.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void TrayClickTogglesTheAboutWindowAndCloseWindowHidesIt()
    {
        Rig.Setup("TK1");
        Rig.Config("TK1");
        Rig.Files("TK1");
        Assert.True(Rig.Run(form =>
        {
            var icon = Rig.Field<NotifyIcon>(form, "notifyIcon1");
            // NotifyIcon has no public way to raise a click, so its non-public OnClick is called
            // through reflection.
            Action click = () => Rig.Call(icon, "OnClick", EventArgs.Empty);
            click();
            Assert.True(form.Visible);
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            Assert.Equal(new System.Drawing.Size(312, 224), Rig.Field<PictureBox>(form, "pictureBox1").Image.Size);
            var texts = form.Controls.Cast<Control>().Select(c => c.Text).ToList();
            Assert.Contains("TouchKey Server Version 1.1.0.6", texts);
            Assert.Contains("Copyright (C) 2006,2007", texts);
            Assert.Contains("Close Window", texts);
            Assert.Contains("Shut Down", texts);
            click();
            Assert.False(form.Visible);
            // Shown again, then Close Window hides it without ending the server.
            click();
            Rig.Field<Button>(form, "ButtonClose").PerformClick();
            Assert.False(form.Visible);
            click();
            Assert.True(form.Visible);
        }));
    }

    [Fact]
    public void ShutDownClosesTheServer()
    {
        Rig.Setup("TK1");
        Rig.Config("TK1");
        Rig.Files("TK1");
        Assert.True(Rig.Run(form =>
        {
            // Shut Down disposes the form; Rig.Run still returns true because it marks the run
            // done before calling the action.
            Rig.Field<Button>(form, "ShutDown").PerformClick();
            Assert.True(form.IsDisposed);
        }));
    }

    [Fact]
    public void PluggedDeviceIsOpenedAndSentItsFilesAndARemovedOneDropsToZero()
    {
        // Only TK1 is attached at start, so TK2 and TK3 each get a message box.
        Rig.Setup("TK1");
        // TK3 names a layer file but no NumberOfLayers: it has no layers
        Rig.Write("TouchKey", "TouchKey", "TouchKey.xsd", "<Device>{0}</Device><Device>{1}</Device><Device>{2}</Device>", string.Format(Rig.Device, "TK1"),
            string.Format(Rig.Device, "TK2"), string.Format(Rig.Device, "TK3").Replace("<NumberOfLayers>1</NumberOfLayers>", ""));
        Rig.Files("TK1");
        Rig.Files("TK2", "Two");
        Rig.Files("TK3", text: "Three");
        Assert.True(Rig.Run(form =>
        {
            Assert.Equal(new[] { "No valid serialnumber TK2", "No valid serialnumber TK3" }, Rig.Messages);
            var rw = Rig.Field<ReadWriteTK>(form, "rwData");
            // All three are attached now, and the arrival message makes the server open the two
            // not yet open.
            Rig.Attach("TK1", "TK2", "TK3");
            Send(form, Win32.DBT_DEVICEARRIVAL);
            Rig.WaitFor("SetAllTextFields", "{name=\"Status\"");
            Rig.WaitFor("SetLCDLayer", "show=1", "text=\"Two\"");
            // TK3, without layers, still gets its text fields.
            Rig.WaitFor("SetAllTextFields handle=3", "text=\"Three\"");
            // kbPar follows the device order of TouchKey.xml, so index 1 is TK2.
            Assert.NotEqual(IntPtr.Zero, rw.kbPar[1].KeyboardHandle);
            // TK1 was already open, so the arrival does not open it again.
            Assert.Single(Rig.Output().Split('\n'), l => l.StartsWith("OpenLCD serial=\"TK1\""));

            Rig.Attach("TK1");
            Send(form, Win32.DBT_DEVICEREMOVECOMPLETE);
            // After the removal the server tries TK2 again and the open fails with -1. TK2's
            // keyboard and LCD handles go back to zero while TK1 keeps its own.
            Rig.WaitFor("OpenLCD serial=\"TK2\"", "-> -1");
            Assert.Equal(IntPtr.Zero, rw.kbPar[1].KeyboardHandle);
            Assert.Equal(IntPtr.Zero, Rig.Field<LCD_DATA[]>(rw, "par")[1].LCDHandle);
            Assert.NotEqual(IntPtr.Zero, rw.kbPar[0].KeyboardHandle);
        }));

        // started with no device attached: a plugged or removed device changes nothing
        Rig.Setup();
        Rig.Config("TK1");
        Rig.Files("TK1");
        Assert.True(Rig.Run(form =>
        {
            // Attaching TK1 now and sending both messages adds no message box, as checked below.
            Rig.Attach("TK1");
            Send(form, Win32.DBT_DEVICEARRIVAL);
            Send(form, Win32.DBT_DEVICEREMOVECOMPLETE);
        }));
        Assert.Equal(new[] { "No Device connected" }, Rig.Messages);
    }

    /// <summary>
    /// Calls WndProc directly with WM_DEVICECHANGE; lParam is zero, so no broadcast header comes
    /// with it.
    /// </summary>
    static void Send(Form form, int wParam) =>
        Rig.Call(form, "WndProc", Message.Create(form.Handle, Win32.WM_DEVICECHANGE, (IntPtr)wParam, IntPtr.Zero));

    [Fact]
    public void ChangedFilesAreReloadedAndResent()
    {
        Rig.Setup("TK1");
        Rig.Config("TK1");
        Rig.Files("TK1");
        Assert.True(Rig.Run(form =>
        {
            // A changed text file is resent on its own with SetTextField.
            Rig.Write("TTK1", "text", "Text.xsd", Rig.Text, "Busy");
            Rig.WaitFor("SetTextField", "fields=[{text=\"Busy\"");
            Rig.Write("GTK1", "graphic", "Graphic.xsd", Rig.Graphic, 50);
            Rig.WaitFor("SetGraphic", "fields=[{index=1 x=50 y=7");
            // A changed layer file is sent with show=0.
            Rig.Write("LTK1", "Layer", "layer.xsd", Rig.Layer, "Esc");
            Rig.WaitFor("SetLCDLayer", "show=0", "text=\"Esc\"");
            // Changing Contrast from 20 to 30 in TouchKey.xml reopens the LCD and resends
            // everything, including the changed text and the changed layer, which is now shown,
            // while the keyboard stays open.
            Rig.Write("TouchKey", "TouchKey", "TouchKey.xsd", "<Device>" + string.Format(Rig.Device, "TK1").Replace(">20<", ">30<") + "</Device>");
            Rig.WaitFor("OpenLCD serial=\"TK1\" contrast=30");
            Rig.WaitFor("SetAllTextFields", "text=\"Busy\"");
            Rig.WaitFor("SetLCDLayer", "show=1", "text=\"Esc\"");
            Assert.NotEqual(IntPtr.Zero, Rig.Field<ReadWriteTK>(form, "rwData").kbPar[0].KeyboardHandle);
        }));
        Assert.Empty(Rig.Messages);
    }
}
