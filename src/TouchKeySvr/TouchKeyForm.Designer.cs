namespace TouchKeySvr
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Summary description for TouchKeyForm.
    /// </summary>
    public class TouchKeyForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button ButtonClose;
        internal System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button ShutDown;

        TouchKeyData.ReadWriteTK rwData;
		bool ToggleVisible;

        public TouchKeyForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            RegisterHidNotification();  //Notification for Add/Removal of HID TouchKeys
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TouchKeyForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.ShutDown = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(312, 224);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 232);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(280, 48);
            this.label1.TabIndex = 1;
            this.label1.Text = "TouchKey Server Version 1.1.0.6";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(0, 288);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(288, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "Copyright (C) 2006,2007";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(0, 320);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(296, 24);
            this.label3.TabIndex = 3;
            this.label3.Text = "OBVIZA TorlaZo GmbH";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ButtonClose
            // 
            this.ButtonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonClose.Location = new System.Drawing.Point(160, 352);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(96, 23);
            this.ButtonClose.TabIndex = 4;
            this.ButtonClose.Text = "Close Window";
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "TouchKey Server";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            // 
            // ShutDown
            // 
            this.ShutDown.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.ShutDown.Location = new System.Drawing.Point(32, 352);
            this.ShutDown.Name = "ShutDown";
            this.ShutDown.Size = new System.Drawing.Size(96, 23);
            this.ShutDown.TabIndex = 5;
            this.ShutDown.Text = "Shut Down";
            this.ShutDown.Click += new System.EventHandler(this.ShutDown_Click);
            // 
            // TouchKeyForm
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.ButtonClose;
            this.ClientSize = new System.Drawing.Size(292, 383);
            this.ControlBox = false;
            this.Controls.Add(this.ShutDown);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TouchKeyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TouchKey Server";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.TouchKeyForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {

            int Processcounter=0;

            System.Diagnostics.Process[] ProzessArray = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process process in ProzessArray)
            {
                if (process.ProcessName == System.Windows.Forms.Application.ProductName)
                    Processcounter++;
            }

                    if (Processcounter > 1)
                    {
                        System.Windows.Forms.MessageBox.Show("TouchKeySvr already running", "TouchKey Server");
                        System.Windows.Forms.Application.Exit();

                    }
                    else
                    {

                        // the xml folder lies beside the program, whatever directory it is started in
                        System.IO.Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);
                        System.Windows.Forms.Application.Run(new TouchKeyForm());
                    }
        }


		private void notifyIcon1_Click(object sender, System.EventArgs e)
		{
            if (ToggleVisible)
                ToggleVisible = false;
            else
                ToggleVisible = true;


            if (ToggleVisible == true)
            {
                Show();
                CenterToScreen();
                WindowState = FormWindowState.Normal;
                BringToFront();
            }
            else
                Hide();
		}

		private void ButtonClose_Click(object sender, System.EventArgs e)
		{
            Hide();
            ToggleVisible = false;
		}

        private void TouchKeyForm_Load(object sender, System.EventArgs e)
        {
            Hide();
            ToggleVisible = false;


                TouchKeyData.ValidateTK validateFile = new TouchKeyData.ValidateTK();
                String filepath = System.IO.Directory.GetCurrentDirectory() + "\\xml\\";
                bool schemaValid = validateFile.Validate(filepath, "TouchKey.xml", "TouchKey.xsd", System.Xml.ValidationType.Schema);

                if (schemaValid == true)
                {
                    rwData = new TouchKeyData.ReadWriteTK();

                    if (rwData.FindAllTouchkeyDevices(0x053A, 0x0B03, 0x053A, 0x0B02) == false)
                    {
                        MessageBox.Show("No Device connected", "TouchKey Server");
                        rwData = null;
                        return;
                    }

                    if (rwData.LoadFromXmlGlobal(filepath + "TouchKey.xml") == false)
                    {
                        MessageBox.Show("Error in TouchKey.xml", "TouchKey Server");
                        rwData = null;
                        return;
                    }

                    if (rwData.FindTKBySerialnumber() == false)
                        return;

                    if ((rwData.FindKeyboardBySerialnumber(false) == false))
                        return;

                }
                else
                {
                    MessageBox.Show("No valid file TouchKey.xml", "TouchKey Server");
                    Close();
                }
        }
        
        protected override void WndProc(ref Message m)
        {
            //Is this a windows event message signaling device path notification ?
            if (m.Msg == Win32.WM_DEVICECHANGE && rwData != null)
            {
                //Is this that an device is added ?
                if (m.WParam.ToInt32() == Win32.DBT_DEVICEARRIVAL)
                {
                    if (rwData.FindAllTouchkeyDevices(0x053A, 0x0B03, 0x053A, 0x0B02) == true)
                    {
                        rwData.RestartTK(true);
                        rwData.FindKeyboardBySerialnumber(true);
                    }
                }
                //Is this that an device is removed ?
                else if (m.WParam.ToInt32() == Win32.DBT_DEVICEREMOVECOMPLETE)
                {
                    rwData.FindKeyboardBySerialnumber(false);
                    rwData.RestartTK(false);
                }

            }

            base.WndProc(ref m);
        }

        private void RegisterHidNotification()
        {
            Win32.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.DEV_BROADCAST_DEVICEINTERFACE();

            int devBroadcastDeviceInterfaceSize = Marshal.SizeOf(devBroadcastDeviceInterface);
            devBroadcastDeviceInterface.dbcc_size = devBroadcastDeviceInterfaceSize;
            devBroadcastDeviceInterface.dbcc_devicetype = Win32.DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_reserved = 0;
            devBroadcastDeviceInterface.dbcc_classguid = Win32.GUID_DEVINTERFACE_HID;
            devBroadcastDeviceInterface.dbcc_name = 0;

            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterfaceSize);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            IntPtr notificationHandle = Win32.RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);

            if (notificationHandle == IntPtr.Zero)
            {
                MessageBox.Show(Win32.GetLastError().ToString(), "TouchKey Server");
            }
        }


        private void ShutDown_Click(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
