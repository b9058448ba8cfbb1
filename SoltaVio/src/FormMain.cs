/*
 * Drives a Windows Forms firmware-update window for a USB device. The constructor kills other
 * processes whose names contain "BralaRex" and makes sure the device driver is present, running
 * installer scripts if it is not. Only then does it wire the Manager's events to the handlers here
 * and start the Manager's device-count thread; a failure anywhere in that chain is logged and
 * shown, and every later setup step is skipped. Most handlers reach the controls through
 * UpdateControlText, UpdateControlEnable and UpdateControlVisible, which re-run themselves on the
 * UI thread when needed. Closing the form stops the Manager's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Utils;
namespace SoltaVio
{
    public class FormMain : Form
    {
        /// <summary>
        /// Shared across instances; every localized title and label text here comes from GetString
        /// on this manager, which reads the "SoltaVio.Resource" resources embedded in the executing
        /// assembly.
        /// </summary>
        public static ResourceManager _resourceMain = new ResourceManager("SoltaVio.Resource", Assembly.GetExecutingAssembly());

        public delegate void UpdateControlEnableDele(Control ctrl, bool enb);
        /// <summary>
        /// Assigned in the constructor. UpdateControlEnable passes it to Invoke, which runs
        /// UpdateControlEnable again on the UI thread, where the direct path is taken.
        /// </summary>
        public UpdateControlEnableDele _UpdateControlEnableDele;

        public delegate void UpdateControlTextDele(Control ctrl, string text);
        /// <summary>
        /// Same role for UpdateControlText: the target of Invoke when a caller is off the UI
        /// thread.
        /// </summary>
        public UpdateControlTextDele _UpdateControlTextDele;

        public delegate void UpdateControlVisibilityDele(Control ctrl, bool vis);
        /// <summary>
        /// Same role for UpdateControlVisible.
        /// </summary>
        public UpdateControlVisibilityDele _UpdateControlVisibilityDele;
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Created in the constructor only after the driver check passes, so it stays null if
        /// construction fails earlier; FormMain_FormClosing tests for that.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// Holds the script process only while ExecutableProcess waits for it to exit.
        /// </summary>
        private Process _newProcess;
        /// <summary>
        /// Starts true and is replaced by CheckFileWriteAbility's result. When false,
        /// FillDeviceInfoGUI keeps the Update button disabled even when firmware is available.
        /// </summary>
        private bool _isFilewriteAvailable = true;
        /// <summary>
        /// Set true when an administrator picks a firmware file by hand; every FillDeviceInfoGUI
        /// call resets it to false.
        /// </summary>
        private bool _downgradeProc;
        private readonly string BralaRexDriverName = "IxsabexUSB2";
        /// <summary>
        /// Used both as the Name filter in the WMI query and in the second name check in
        /// IsBralaRexDriverInstalled.
        /// </summary>
        private readonly string BralaRexDriverDisplayName = "BralaRex USB Device";
        /// <summary>
        /// A device counts as installed only if its WMI DeviceID contains both this text and the
        /// VID text below.
        /// </summary>
        private const string BralaRexDevicePID = "PID_1005";
        private const string BralaRexDeviceVID = "VID_04B4";

        private IContainer components;
        private Label labelDeviceNameTitle;
        private Label labelDeviceMatrixTitle;
        private Label labelDeviceMatrix;
        private Label labelDeviceUSBTitle;
        private Label labelDeviceUSB;
        private Label labelDeviceFirmwareTitle;
        private Label labelDeviceFirmware;
        private Label labelTitle;
        private GroupBox groupBoxDeviceInfo;
        private Label labelAvailableFirmware;
        private GroupBox groupBoxAvailableFirmware;
        private ProgressBar progressBarMain;
        private Button buttonUpdateFW;
        private Label labelPercentProgress;
        private Button buttonLoadFwDataFile;
        private Button buttonUpdateFWWhenInBL;
        private TextBox textBoxUSBSerial;
        private GroupBox groupBoxInBootloaderMode;
        private Label labelInBootloaderMode;
        private Label labelDeviceName;
        private Label labelDeviceSizeTitle;
        private Label labelDeviceSize;
        private Label labelDeviceTerminalTitle;
        private Label labelDeviceTerminal;
        private Label labelFirmwareVersionTitle;
        private Label lblFileToLoad;
        private Label lblLoadedFile;
        private GroupBox groupBoxAdminMode;
        private Label labelDeviceModelTitle;
        private Label labelDeviceModel;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem administratorToolStripMenuItem;

        /// <summary>
        /// One entry per other process whose name contains "BralaRex". _hWnd is IntPtr.Zero for a
        /// process without a main window.
        /// </summary>
        private struct RunningProcesses
        {
            /// <summary>
            /// Process id; KillExtraBralaRexProcesses skips entries whose id is 0.
            /// </summary>
            public int _id;
            public IntPtr _hWnd;
        }
        /// <summary>
        /// Order matters: stray processes are killed first, then the driver is verified, and only
        /// then are delegates, Manager events and the device thread set up. Any exception,
        /// including a failed driver check, lands in the catch, so the form still opens but has no
        /// Manager.
        /// </summary>
        public FormMain(bool isAdminMode)
        {
            try
            {
                this.InitializeComponent();
                // 552x373 is the height without admin controls; SetAdminMode enlarges it when
                // admin mode is on.
                this.Size = new Size(552, 373);

                List<RunningProcesses> appProcessesList = GetAllBralaRexRunningInstances();
                // GetAllBralaRexRunningInstances returns an empty list on error, so an empty list
                // means there is nothing to kill.
                if (appProcessesList == null || appProcessesList.Count > 0)
                {
                    KillExtraBralaRexProcesses(appProcessesList);
                }

                // A false result is turned into an exception so that the catch below reports it
                // and skips everything after this point.
                if (!InstallDriver())
                {
                    throw new Exception("Driver verification has failed." + "\n" + "Loading process will stop."); ;
                }

                SetAdminMode(isAdminMode);
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                // Logging done earlier in the constructor, including inside InstallDriver, happens
                // before this base name is set.
                Logger.LogFileBaseName = "SoltaVio";
                // The three delegates are set before any Manager event is wired, so Invoke has a
                // target once events start to arrive.
                _UpdateControlTextDele = new FormMain.UpdateControlTextDele(this.UpdateControlText);
                _UpdateControlEnableDele = new FormMain.UpdateControlEnableDele(this.UpdateControlEnable);
                _UpdateControlVisibilityDele = new FormMain.UpdateControlVisibilityDele(this.UpdateControlVisible);
                _manager = new Manager();
                _manager.FillDeviceInfoGUIEvent += new Manager.FillDeviceInfoGUI(this.FillDeviceInfoGUI);
                _manager.WriteProccessPercentManagerEvent += new Manager.WriteProccessPercentManager(this.SetProgressBarPercents);
                _manager.SendMessageEvent += new Manager.SendMessage(this.ShowMessage);
                _manager.DeviceInBootloaderModeManagerEvent += new Manager.DeviceInBootloaderModeManager(this.DeviceInBootloaderModeEvent);
                _manager.ChangePanelsVisiblityEvent += new Manager.ChangePanelsVisiblity(this.ChangeGroupBoxVisibility);
                // Started only after every event handler is attached; FormMain_FormClosing stops
                // it.
                _manager.StartNumberOfDevicesThread();

                // Runs after the Manager has started, so FillDeviceInfoGUI can run while this is
                // still true. A failed check only warns, but it disables the normal Update path
                // from then on.
                _isFilewriteAvailable = CheckFileWriteAbility();
                if (!_isFilewriteAvailable)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("There is no writing permission in this folder. \nThe program must have writing privileges to its location folder.\nPlease check your privileges for writing to: \n{0} \nfolder and make sure you have the necessary permissions.", Directory.GetCurrentDirectory()), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogFatal(Ex.Message);
                System.Windows.Forms.MessageBox.Show(Ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows or hides the administrator controls. The height grows only when isAdmin is true,
        /// and passing false does not shrink the form back.
        /// </summary>
        private void SetAdminMode(bool isAdmin)
        {
            this.buttonLoadFwDataFile.Visible = isAdmin;
            this.lblFileToLoad.Visible = isAdmin;
            this.lblLoadedFile.Visible = isAdmin;
            this.lblLoadedFile.Text = "";
            this.groupBoxAdminMode.Visible = isAdmin;
            // Makes room for groupBoxAdminMode, which sits at y 343 with height 46.
            if (isAdmin) this.Size = new Size(this.Size.Width, 430);
        }

        /// <summary>
        /// Runs when the form is first shown. It replaces the designer's placeholder title text
        /// ("In Progress...") with the localized texts.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            this.labelTitle.Text = _resourceMain.GetString("FirmwareUpdate");
            this.labelInBootloaderMode.Text = _resourceMain.GetString("EnterUSBSerialLabel");
            SetTitle();
        }

        private void SetTitle()
        {
            this.Text = _resourceMain.GetString("FormTitle") + string.Format(" v.{0}", AssemblyVersion);
        }

        public static string AssemblyVersion
        {
            get
            {
                string major = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
                string minor = Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();
                string build = Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
                return string.Format("{0}.{1}.{2}", major, minor, build);
            }
        }

        /// <summary>
        /// On a worker thread, InvokeRequired is true, so the method re-enters itself on the UI
        /// thread through _UpdateControlTextDele, where it takes the direct path. The lock
        /// serializes concurrent worker-thread callers. Exceptions from Invoke reach the caller
        /// unchanged.
        /// </summary>
        public void UpdateControlText(Control ctrl, string text)
        {
            try
            {
                if (ctrl.InvokeRequired)
                {
                    lock (this)
                    {
                        Invoke(_UpdateControlTextDele, new object[] { ctrl, text });
                    }
                    return;
                }
                UpdateControlTextNoDele(ctrl, text);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any exception from setting Text is swallowed, so callers never see a failure on the
        /// UI-thread path.
        /// </summary>
        private void UpdateControlTextNoDele(Control ctrl, string text)
        {
            try
            {
                ctrl.Text = text;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same marshaling pattern as UpdateControlText, for Enabled. It asks the control itself
        /// whether Invoke is required.
        /// </summary>
        public void UpdateControlEnable(Control ctrl, bool enb)
        {
            try
            {
                if (ctrl.InvokeRequired)
                {
                    lock (this)
                    {
                        Invoke(_UpdateControlEnableDele, new object[] { ctrl, enb });
                    }
                    return;
                }
                UpdateControlEnableNoDele(ctrl, enb);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void UpdateControlVisibleNoDele(Control ctrl, bool vis)
        {
            try
            {
                ctrl.Visible = vis;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for Visible, but it asks the form whether Invoke is required, as the
        /// comment inside explains.
        /// </summary>
        public void UpdateControlVisible(Control ctrl, bool vis)
        {
            try
            {
                // Asked of the form: a control never shown has no handle yet, and Mono then
                // answers false on any thread, so showing it would create it off the UI thread.
                if (this.InvokeRequired)
                {
                    lock (this)
                    {
                        Invoke(_UpdateControlVisibilityDele, new object[] { ctrl, vis });
                    }
                    return;
                }
                UpdateControlVisibleNoDele(ctrl, vis);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any exception from setting Enabled is swallowed.
        /// </summary>
        private void UpdateControlEnableNoDele(Control ctrl, bool enb)
        {
            try
            {
                ctrl.Enabled = enb;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler for the Manager's FillDeviceInfoGUIEvent. Each call resets the downgrade flag
        /// and the title colors, undoing the yellow set by a manual file load. It then either fills
        /// every info label from di or, when di is null, shows "----" and disables Update. In both
        /// cases it hides the progress controls.
        /// </summary>
        private void FillDeviceInfoGUI(DeviceInfo di, ApplicationErrorCodes errorCode)
        {
            try
            {
                _downgradeProc = false;
                this.labelTitle.BackColor = System.Drawing.Color.Moccasin;
                this.labelTitle.ForeColor = System.Drawing.Color.Black;
                if (di != null)
                {
                    UpdateControlText(this.labelTitle, _resourceMain.GetString("FirmwareUpdate"));
                    UpdateControlText(this.labelDeviceName, di.DeviceName);
                    UpdateControlText(this.labelDeviceModel, di.GetFWInfo.FwDeviceModel);
                    UpdateControlText(this.labelDeviceFirmware, di.FirmwareNumber);
                    UpdateControlText(this.labelDeviceMatrix, di.MatrixSerial);
                    UpdateControlText(this.labelDeviceUSB, di.UsbSerial);
                    // Only the exact string "1" shows RightHand; any other value, including null
                    // or empty, shows LeftHand.
                    string terminalTemp = (di.Terminal == "1") ? _resourceMain.GetString("RightHand") : _resourceMain.GetString("LeftHand");
                    UpdateControlText(this.labelDeviceTerminal, terminalTemp);
                    UpdateControlText(this.labelDeviceSize, di.Size);
                    // No file name takes precedence over the error code. If a file name is present
                    // but the code is not NoError, the button is disabled and the firmware label
                    // keeps its previous text.
                    if (string.IsNullOrEmpty(di.AvailableFirmwareVersionFileName))
                    {
                        UpdateControlText(this.labelAvailableFirmware, _resourceMain.GetString("NoAvailableUpdates"));
                        UpdateControlEnable(this.buttonUpdateFW, false);
                    }
                    else if (errorCode == ApplicationErrorCodes.NoError)
                    {
                        string strTemp = di.AvailableFirmwareVersionFileName;
                        // Replace removes every occurrence, not only a prefix or suffix:
                        // "fw.2.3.1.mfw" becomes "2.3.1".
                        strTemp = strTemp.Replace("fw.", "").Replace(".mfw", "");
                        UpdateControlText(this.labelAvailableFirmware, strTemp);
                        // Available firmware enables Update only if the write check passed.
                        UpdateControlEnable(this.buttonUpdateFW, _isFilewriteAvailable);
                    }
                    else
                    {
                        UpdateControlEnable(this.buttonUpdateFW, false);
                    }
                }
                else
                {
                    // Device info does not exist
                    UpdateControlText(this.labelDeviceName, "----");
                    UpdateControlText(this.labelDeviceModel, "----");
                    UpdateControlText(this.labelDeviceFirmware, "----");
                    UpdateControlText(this.labelDeviceMatrix, "----");
                    UpdateControlText(this.labelDeviceUSB, "----");
                    UpdateControlText(this.labelAvailableFirmware, "----");
                    UpdateControlText(this.labelDeviceTerminal, "----");
                    UpdateControlText(this.labelDeviceSize, "----");
                    UpdateControlEnable(this.buttonUpdateFW, false);
                }
                // Clears any file name left from a manual admin selection.
                UpdateControlText(lblLoadedFile, "");
                // Hide Update Progress
                UpdateControlVisible(this.progressBarMain, false);
                UpdateControlVisible(this.labelPercentProgress, false);
            }
            catch (Exception Ex)
            {
                UpdateControlText(this.labelDeviceName, "----");
                UpdateControlText(this.labelDeviceFirmware, "----");
                UpdateControlText(this.labelDeviceMatrix, "----");
                UpdateControlText(this.labelDeviceUSB, "----");
                UpdateControlText(this.labelAvailableFirmware, "----");
                UpdateControlText(this.labelDeviceTerminal, "----");
                UpdateControlText(this.labelDeviceSize, "----");
                UpdateControlEnable(this.buttonUpdateFW, false);
                Logger.Instance.LogError(Ex.Message);
            }
        }

        /// <summary>
        /// Attached to the title labels but draws nothing, so they keep their default painting.
        /// </summary>
        public void Control_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Runs after the label's default painting and covers it. It fills a top-to-bottom
        /// Snow-to-GhostWhite gradient, then redraws the text at x 0 and y Height/7 (23 / 7 = 3 for
        /// these labels). The text uses the form's ForeColor, and a label's TextAlign has no effect
        /// on where it lands.
        /// </summary>
        public void Control_PaintInfo(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = new Rectangle(0, 0, ((Control)sender).Width, ((Control)sender).Height);
            System.Drawing.Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(r, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Snow), System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.GhostWhite), 90.0f, false);
            g.FillRectangle(b, r);
            int height = ((Control)sender).Height / 7;
            using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
            {
                g.DrawString(((Control)sender).Text, ((Control)sender).Font, textBrush, 0, height);
            }

            b.Dispose();
        }

        /// <summary>
        /// Runs the whole update synchronously on the UI thread. Hiding the ControlBox removes the
        /// close button until the finally block restores it. A false result shows an error box,
        /// while an exception is only logged. The percent label and red title stay as they are
        /// until FillDeviceInfoGUI runs again.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                ControlBox = false;
                labelPercentProgress.Visible = true;
                progressBarMain.Visible = true;
                this.labelTitle.ForeColor = System.Drawing.Color.Red;
                this.labelTitle.Text = _resourceMain.GetString("WorkingTitle");
                // Lets the new title and progress bar paint before UpdataFirmware blocks the
                // message loop.
                Application.DoEvents();
                if (!this._manager.UpdataFirmware())
                {
                    System.Windows.Forms.MessageBox.Show(_resourceMain.GetString("ErrorFirmwareUpdate"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
            }
            finally
            {
                progressBarMain.Visible = false;
                ControlBox = true;
            }
        }

        /// <summary>
        /// Brings the normal panels back, then passes the typed USB serial to the Manager. The
        /// restoring steps after the call run only if it returns without throwing; on an exception
        /// the working title and progress bar stay visible and the error is only logged.
        /// </summary>
        private void buttonUpdateFWWhenInBL_Click(object sender, EventArgs e)
        {
            try
            {
                this.groupBoxDeviceInfo.Visible = true;
                this.groupBoxAvailableFirmware.Visible = true;
                this.buttonUpdateFW.Visible = true;
                this.buttonLoadFwDataFile.Visible = true;
                labelPercentProgress.Visible = true;
                progressBarMain.Visible = true;
                this.labelTitle.ForeColor = System.Drawing.Color.Red;
                this.labelTitle.Text = _resourceMain.GetString("WorkingTitle");
                Application.DoEvents();
                _manager.UpdateFirmwareWhenInBootloaderMode(this.textBoxUSBSerial.Text);

                this.groupBoxInBootloaderMode.Visible = false;
                this.labelTitle.ForeColor = System.Drawing.Color.Black;
                this.labelTitle.Text = _resourceMain.GetString("FirmwareUpdate");
                progressBarMain.Visible = false;
                labelPercentProgress.Visible = false;
                // Resets the bar so a later update starts from zero.
                progressBarMain.Value = 0;
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogError(Ex.Message);
            }
        }

        /// <summary>
        /// The cast truncates while the label rounds: 42.87 sets the bar to 42 and shows "42.9%".
        /// With the "#.#" format, 0 shows just "%" and 0.5 shows ".5%". The bar's Maximum is 105,
        /// and a value outside 0..105 makes the Value setter throw.
        /// </summary>
        private void SetProgressBarPercents(object sender, double percent)
        {
            progressBarMain.Value = (int)percent;
            this.labelPercentProgress.Text = percent.ToString("#.#") + "%";
            // Update repaints immediately rather than waiting for the message loop, which a
            // running update can keep busy.
            labelPercentProgress.Update();
            progressBarMain.Update();
        }

        /// <summary>
        /// The icon depends on an exact, case-sensitive match of the title; any other title gets
        /// the Error icon.
        /// </summary>
        private void ShowMessage(string msg, string title)
        {
            MessageBoxIcon icon = MessageBoxIcon.Error;
            if (title == "Information")
            {
                icon = MessageBoxIcon.Information;
            }
            else if (title == "Warning")
            {
                icon = MessageBoxIcon.Warning;
            }
            System.Windows.Forms.MessageBox.Show(msg, title, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Handler for the Manager's bootloader event. It goes through the marshaling helpers to
        /// swap the device panels for the USB-serial entry panel. Any exception is only logged.
        /// </summary>
        private void DeviceInBootloaderModeEvent()
        {
            try
            {
                UpdateControlVisible(this.groupBoxDeviceInfo, false);
                UpdateControlVisible(this.groupBoxAvailableFirmware, false);
                UpdateControlVisible(this.buttonUpdateFW, false);
                UpdateControlVisible(this.buttonLoadFwDataFile, false);
                UpdateControlVisible(this.groupBoxInBootloaderMode, true);
                UpdateControlText(this.labelTitle, _resourceMain.GetString("EnterUSBSerial"));
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogError(Ex.Message);
            }
        }

        /// <summary>
        /// The two group boxes share the location (5,75) and size 530x166, so exactly one of them
        /// is shown. The firmware group and buttons are left untouched.
        /// </summary>
        private void ChangeGroupBoxVisibility(bool isMainPanelFront)
        {
            UpdateControlVisible(this.groupBoxInBootloaderMode, !isMainPanelFront);
            UpdateControlVisible(this.groupBoxDeviceInfo, isMainPanelFront);
        }

        /// <summary>
        /// Probes the current working directory, not the executable's folder, by creating, writing
        /// and deleting test.txt. An existing test.txt there is overwritten and removed. Any
        /// exception, for example from the create, write or delete, gives false.
        /// </summary>
        private bool CheckFileWriteAbility()
        {
            try
            {
                //test For write ability to this file
                StreamWriter sw = File.CreateText(Directory.GetCurrentDirectory() + "\\" + "test.txt");

                sw.WriteLine("God is greatest of them all");
                sw.WriteLine("This is second line");
                sw.Close();

                File.Delete(Directory.GetCurrentDirectory() + "\\" + "test.txt");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Load fw user Data (only administret)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLoadFwDataFile_Click(object sender, EventArgs e)
        {
            try
            {
                // dir is the executable path minus the length of "SoltaVio.exe"; for
                // "C:\App\SoltaVio.exe" it is "C:\App\".
                string file = Application.ExecutablePath;
                string dir = file.Substring(0, file.Length - "SoltaVio.exe".Length);
                OpenFileDialog fileToOpen = new OpenFileDialog();
                fileToOpen.InitialDirectory = Directory.GetCurrentDirectory() + "\\UpdateFW\\";
                // Puts the working directory back after the dialog closes. Without this,
                // InstallDriver and CheckFileWriteAbility, which rely on the current directory,
                // would see the folder the user browsed to.
                fileToOpen.RestoreDirectory = true;
                fileToOpen.Filter = "BralaRex Firmware (*.mfw)|*.mfw|All File (*.*)|*.*";

                if (fileToOpen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only the bare file name goes to the Manager and the labels, wherever the
                    // file was picked from.
                    _manager.ChangeAvailableFirmwareVersionFileName(fileToOpen.SafeFileName);
                    UpdateControlText(lblLoadedFile, @"\UpdateFW\" + fileToOpen.SafeFileName);
                    // Enables Update without consulting _isFilewriteAvailable.
                    UpdateControlEnable(this.buttonUpdateFW, true);
                    UpdateControlText(this.labelAvailableFirmware, fileToOpen.SafeFileName);
                    // The yellow title and _downgradeProc mark a hand-picked file; the next
                    // FillDeviceInfoGUI clears both.
                    labelTitle.BackColor = Color.Yellow;
                    _downgradeProc = true;
                    _manager.SetProcessState = ProcessState.DeviceReadAndReadyToUpdate;
                }
                fileToOpen.InitialDirectory = dir;
            }
            catch (Exception Ex)
            {
                // Shows the raw exception message, without logging it.
                System.Windows.Forms.MessageBox.Show(Ex.Message);
            }
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Stops the Manager's loop flag and thread, then blocks the UI thread for one second
        /// before the form closes. Skipped when construction failed before the Manager existed.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_manager != null)
            {
                _manager.ThreadRun = false;
                _manager.KillNumberOfDevicesThread();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Returns true if the current user's registry key exists; its contents are not checked.
        /// </summary>
        public static bool IsInstalled()
        {
            // Checks whether the Tao Framework registry key exists for the current user
            RegistryKey subKey;
            subKey = Registry.CurrentUser.OpenSubKey("Software\\TaoFramework");
            if (subKey != null)
            {
                subKey.GetSubKeyNames();
                subKey.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks WMI for Win32_USBHub entries with the display name. An entry counts only if its
        /// DeviceID holds both the VID and the PID strings and its Name holds the display name. Any
        /// exception, including ToString on a null property, is logged and gives false.
        /// </summary>
        private bool IsBralaRexDriverInstalled()
        {
            try
            {
                string name, deviceID, status = "";
                ManagementObjectSearcher myDeviceManagementObjectSearcher =
                    new ManagementObjectSearcher(@"root\CIMV2", String.Format("SELECT * FROM Win32_USBHub where Name='{0}'", BralaRexDriverDisplayName));

                foreach (ManagementObject mo in myDeviceManagementObjectSearcher.Get())
                {

                    name = String.IsNullOrEmpty(mo.GetPropertyValue("Name").ToString()) ? String.Empty : mo.GetPropertyValue("Name").ToString();
                    deviceID = String.IsNullOrEmpty(mo.GetPropertyValue("DeviceID").ToString()) ? String.Empty : mo.GetPropertyValue("DeviceID").ToString();
                    status = String.IsNullOrEmpty(mo.GetPropertyValue("Status").ToString()) ? String.Empty : mo.GetPropertyValue("Status").ToString();

                    // For example, a DeviceID of the form "USB\VID_04B4&PID_1005\..." passes both
                    // ID checks.
                    if (deviceID.Contains(BralaRexDevicePID) && deviceID.Contains(BralaRexDeviceVID) && name.Contains(BralaRexDriverDisplayName))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogError(Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Escalates in steps. It returns true at once if the driver is present. Otherwise it
        /// prompts the user to connect the device and checks again after one second. It then runs
        /// the three scripts in order, waits in a dialog that polls the driver state, and makes a
        /// final check. Every failure path returns false, and the working directory is restored on
        /// success and in the catch.
        /// </summary>
        private bool InstallDriver()
        {
            string currentDir = Directory.GetCurrentDirectory();
            try
            {
                if (IsBralaRexDriverInstalled())
                {
                    return true; //Driver already Instal
                }

                System.Windows.Forms.MessageBox.Show("Please connect your device and press OK", "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Thread.Sleep(1000);
                // A device plugged in at the prompt is accepted here without running any installer
                // script.
                if (IsBralaRexDriverInstalled())
                {
                    return true; //Driver Install after re-connection of the device
                }

                // Clean.exe, Uninstall.bat and Install.bat are named relatively, so the working
                // directory must be the Driver folder while they run; it is restored after
                // Install.bat finishes, or by the catch below on a failure.
                // Without the folder the check below reports the missing files.
                string driverFolder = Path.Combine(currentDir, "Driver");
                if (Directory.Exists(driverFolder))
                    Directory.SetCurrentDirectory(driverFolder);
                string clean = "Clean.exe";
                string uninstall = "Uninstall.bat";
                string install = "Install.bat";

                if (!File.Exists(clean) || !File.Exists(uninstall) || !File.Exists(install))
                {
                    string err = "Failed to find driver files";
                    System.Windows.Forms.MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new Exception(err + ". Driver folder does not exist or files are missing.");
                }

                System.Windows.Forms.MessageBox.Show("Please disconnent any BralaRex device before installing the device driver, then press OK", "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // ExecutableProcess waits for each script to exit and swallows start failures, so
                // a script that fails does not stop the next one.
                ExecutableProcess(clean, "");
                Thread.Sleep(300);
                ExecutableProcess(uninstall, "");
                Thread.Sleep(300);
                ExecutableProcess(install, "");
                Thread.Sleep(300);

                Directory.SetCurrentDirectory(currentDir);

                FormWaitingMessage waitingMsg = new FormWaitingMessage("Please connect the BralaRex device to complete the driver installation." +
                "\n\nConfirm the installation if a warning window is shown.\nThe OK button will be enabled after the driver installation is complete.");
                // The waiting dialog calls back into IsBralaRexDriverInstalled, so each poll runs
                // a fresh WMI query.
                waitingMsg.EnableOKButtonDecisionEvent += new FormWaitingMessage.EnableOKButtonDecisionDelegate(waitingMsg_EnableOKButtonDecisionEvent);
                waitingMsg.ShowDialog();

                // The result depends only on this final query, however the waiting dialog was
                // closed.
                if (IsBralaRexDriverInstalled())
                {
                    System.Windows.Forms.MessageBox.Show("BralaRex device driver has been installed successfuly", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }

                System.Windows.Forms.MessageBox.Show("Failed to install BralaRex device driver", "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
            catch (Exception ex)
            {
                Directory.SetCurrentDirectory(currentDir);
                Logger.Instance.LogFatal(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Called by FormWaitingMessage to decide whether to enable its OK button; each call runs a
        /// new WMI query.
        /// </summary>
        private bool waitingMsg_EnableOKButtonDecisionEvent()
        {
            return IsBralaRexDriverInstalled();
        }

        /// <summary>
        /// Starts the file and blocks until it exits. Any exception, such as a file that cannot be
        /// started, is swallowed, so callers cannot tell whether it ran.
        /// </summary>
        private void ExecutableProcess(string nameRunFile, string args)
        {
            try
            {
                _newProcess = new Process();
                _newProcess.StartInfo.FileName = nameRunFile;
                if (!String.IsNullOrEmpty(args))
                {
                    _newProcess.StartInfo.Arguments = args;
                }
                _newProcess.Start();
                _newProcess.WaitForExit();
                _newProcess = null;
            }
            catch (Exception)
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Matches any process whose name contains "BralaRex", not only this executable, and
        /// leaves out the current process. On error it returns an empty list.
        /// </summary>
        private List<RunningProcesses> GetAllBralaRexRunningInstances()
        {
            try
            {
                List<RunningProcesses> runningProcesses = new List<RunningProcesses>();
                int thisProcess = Process.GetCurrentProcess().Id;
                foreach (Process pro in Process.GetProcesses())
                {
                    // Contains is ordinal and case-sensitive, so "bralarex" would not match.
                    if (pro.ProcessName.Contains("BralaRex"))
                    {
                        if (pro.Id != thisProcess)
                        {
                            RunningProcesses appProcesses = new RunningProcesses();
                            appProcesses._id = pro.Id;
                            appProcesses._hWnd = pro.MainWindowHandle;
                            runningProcesses.Add(appProcesses);
                        }
                    }
                }

                return runningProcesses;
            }
            catch (Exception)
            {
                return new List<RunningProcesses>();
            }
        }

        /// <summary>
        /// Kills each listed process except id 0 and the current process, then clears the caller's
        /// list in place.
        /// </summary>
        private void KillExtraBralaRexProcesses(List<RunningProcesses> bralaRexProcessesList)
        {
            try
            {
                foreach (RunningProcesses process in bralaRexProcessesList)
                {
                    if (process._id != 0 && process._id != Process.GetCurrentProcess().Id)
                    {
                        // One process that cannot be killed does not keep the others running.
                        try
                        {
                            Process.GetProcessById(process._id).Kill();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Empties the list object the caller passed in, not a copy.
                bralaRexProcessesList.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the admin dialog modally. Its SetAdminModeEvent can only turn admin mode on;
        /// nothing here turns it off again.
        /// </summary>
        private void administratorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormAdmin formAdmin = new FormAdmin();
            formAdmin.SetAdminModeEvent += new SetAdminMode(OnSetAdminModeEvent);
            formAdmin.ShowDialog();
        }

        private void OnSetAdminModeEvent()
        {
            SetAdminMode(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. groupBoxDeviceInfo and groupBoxInBootloaderMode occupy the same
        /// rectangle, which ChangeGroupBoxVisibility and the bootloader handlers rely on. The
        /// progress bar's Maximum of 105 bounds the values SetProgressBarPercents can set.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.labelDeviceName = new System.Windows.Forms.Label();
            this.labelDeviceNameTitle = new System.Windows.Forms.Label();
            this.labelDeviceMatrixTitle = new System.Windows.Forms.Label();
            this.labelDeviceMatrix = new System.Windows.Forms.Label();
            this.labelDeviceUSBTitle = new System.Windows.Forms.Label();
            this.labelDeviceUSB = new System.Windows.Forms.Label();
            this.labelDeviceFirmwareTitle = new System.Windows.Forms.Label();
            this.labelDeviceFirmware = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.groupBoxDeviceInfo = new System.Windows.Forms.GroupBox();
            this.labelDeviceModelTitle = new System.Windows.Forms.Label();
            this.labelDeviceModel = new System.Windows.Forms.Label();
            this.labelDeviceSizeTitle = new System.Windows.Forms.Label();
            this.labelDeviceSize = new System.Windows.Forms.Label();
            this.labelDeviceTerminalTitle = new System.Windows.Forms.Label();
            this.labelDeviceTerminal = new System.Windows.Forms.Label();
            this.labelAvailableFirmware = new System.Windows.Forms.Label();
            this.groupBoxAvailableFirmware = new System.Windows.Forms.GroupBox();
            this.labelFirmwareVersionTitle = new System.Windows.Forms.Label();
            this.progressBarMain = new System.Windows.Forms.ProgressBar();
            this.buttonUpdateFW = new System.Windows.Forms.Button();
            this.labelPercentProgress = new System.Windows.Forms.Label();
            this.buttonLoadFwDataFile = new System.Windows.Forms.Button();
            this.buttonUpdateFWWhenInBL = new System.Windows.Forms.Button();
            this.textBoxUSBSerial = new System.Windows.Forms.TextBox();
            this.groupBoxInBootloaderMode = new System.Windows.Forms.GroupBox();
            this.labelInBootloaderMode = new System.Windows.Forms.Label();
            this.lblFileToLoad = new System.Windows.Forms.Label();
            this.lblLoadedFile = new System.Windows.Forms.Label();
            this.groupBoxAdminMode = new System.Windows.Forms.GroupBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.administratorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxDeviceInfo.SuspendLayout();
            this.groupBoxAvailableFirmware.SuspendLayout();
            this.groupBoxInBootloaderMode.SuspendLayout();
            this.groupBoxAdminMode.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceName.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceName.Location = new System.Drawing.Point(169, 28);
            this.labelDeviceName.Name = "labelDeviceName";
            this.labelDeviceName.Size = new System.Drawing.Size(161, 23);
            this.labelDeviceName.TabIndex = 2;
            this.labelDeviceName.Text = "-----";
            this.labelDeviceName.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelDeviceNameTitle
            // 
            this.labelDeviceNameTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceNameTitle.Location = new System.Drawing.Point(7, 28);
            this.labelDeviceNameTitle.Name = "labelDeviceNameTitle";
            this.labelDeviceNameTitle.Size = new System.Drawing.Size(152, 23);
            this.labelDeviceNameTitle.TabIndex = 3;
            this.labelDeviceNameTitle.Text = "Device Name";
            this.labelDeviceNameTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceMatrixTitle
            // 
            this.labelDeviceMatrixTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceMatrixTitle.Location = new System.Drawing.Point(7, 92);
            this.labelDeviceMatrixTitle.Name = "labelDeviceMatrixTitle";
            this.labelDeviceMatrixTitle.Size = new System.Drawing.Size(152, 23);
            this.labelDeviceMatrixTitle.TabIndex = 5;
            this.labelDeviceMatrixTitle.Text = "Matrix Serial";
            this.labelDeviceMatrixTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceMatrix
            // 
            this.labelDeviceMatrix.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceMatrix.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceMatrix.Location = new System.Drawing.Point(169, 92);
            this.labelDeviceMatrix.Name = "labelDeviceMatrix";
            this.labelDeviceMatrix.Size = new System.Drawing.Size(161, 23);
            this.labelDeviceMatrix.TabIndex = 4;
            this.labelDeviceMatrix.Text = "-----";
            this.labelDeviceMatrix.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelDeviceUSBTitle
            // 
            this.labelDeviceUSBTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceUSBTitle.Location = new System.Drawing.Point(7, 124);
            this.labelDeviceUSBTitle.Name = "labelDeviceUSBTitle";
            this.labelDeviceUSBTitle.Size = new System.Drawing.Size(152, 23);
            this.labelDeviceUSBTitle.TabIndex = 7;
            this.labelDeviceUSBTitle.Text = "USB Serial";
            this.labelDeviceUSBTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceUSB
            // 
            this.labelDeviceUSB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceUSB.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceUSB.Location = new System.Drawing.Point(169, 124);
            this.labelDeviceUSB.Name = "labelDeviceUSB";
            this.labelDeviceUSB.Size = new System.Drawing.Size(161, 23);
            this.labelDeviceUSB.TabIndex = 6;
            this.labelDeviceUSB.Text = "-----";
            this.labelDeviceUSB.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelDeviceFirmwareTitle
            // 
            this.labelDeviceFirmwareTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceFirmwareTitle.Location = new System.Drawing.Point(7, 60);
            this.labelDeviceFirmwareTitle.Name = "labelDeviceFirmwareTitle";
            this.labelDeviceFirmwareTitle.Size = new System.Drawing.Size(152, 23);
            this.labelDeviceFirmwareTitle.TabIndex = 9;
            this.labelDeviceFirmwareTitle.Text = "Firmware Version";
            this.labelDeviceFirmwareTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceFirmware
            // 
            this.labelDeviceFirmware.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceFirmware.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceFirmware.Location = new System.Drawing.Point(169, 60);
            this.labelDeviceFirmware.Name = "labelDeviceFirmware";
            this.labelDeviceFirmware.Size = new System.Drawing.Size(161, 23);
            this.labelDeviceFirmware.TabIndex = 8;
            this.labelDeviceFirmware.Text = "-----";
            this.labelDeviceFirmware.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.Moccasin;
            this.labelTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTitle.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.Black;
            this.labelTitle.Location = new System.Drawing.Point(0, 24);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(542, 42);
            this.labelTitle.TabIndex = 10;
            this.labelTitle.Text = "In Progress... Do not unplug the device";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // groupBoxDeviceInfo
            // 
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceModelTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceModel);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceSizeTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceSize);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceTerminalTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceTerminal);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceFirmwareTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceFirmware);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceUSBTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceUSB);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceMatrixTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceMatrix);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceNameTitle);
            this.groupBoxDeviceInfo.Controls.Add(this.labelDeviceName);
            this.groupBoxDeviceInfo.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.groupBoxDeviceInfo.Location = new System.Drawing.Point(5, 75);
            this.groupBoxDeviceInfo.Name = "groupBoxDeviceInfo";
            this.groupBoxDeviceInfo.Size = new System.Drawing.Size(530, 166);
            this.groupBoxDeviceInfo.TabIndex = 11;
            this.groupBoxDeviceInfo.TabStop = false;
            this.groupBoxDeviceInfo.Text = "Device Information";
            // 
            // labelDeviceModelTitle
            // 
            this.labelDeviceModelTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceModelTitle.Location = new System.Drawing.Point(353, 28);
            this.labelDeviceModelTitle.Name = "labelDeviceModelTitle";
            this.labelDeviceModelTitle.Size = new System.Drawing.Size(62, 23);
            this.labelDeviceModelTitle.TabIndex = 15;
            this.labelDeviceModelTitle.Text = "Model";
            this.labelDeviceModelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelDeviceModel
            // 
            this.labelDeviceModel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceModel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceModel.Location = new System.Drawing.Point(431, 28);
            this.labelDeviceModel.Name = "labelDeviceModel";
            this.labelDeviceModel.Size = new System.Drawing.Size(89, 23);
            this.labelDeviceModel.TabIndex = 14;
            this.labelDeviceModel.Text = "-----";
            this.labelDeviceModel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDeviceSizeTitle
            // 
            this.labelDeviceSizeTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceSizeTitle.Location = new System.Drawing.Point(353, 124);
            this.labelDeviceSizeTitle.Name = "labelDeviceSizeTitle";
            this.labelDeviceSizeTitle.Size = new System.Drawing.Size(62, 23);
            this.labelDeviceSizeTitle.TabIndex = 13;
            this.labelDeviceSizeTitle.Text = "Size";
            this.labelDeviceSizeTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelDeviceSizeTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceSize
            // 
            this.labelDeviceSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceSize.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceSize.Location = new System.Drawing.Point(431, 124);
            this.labelDeviceSize.Name = "labelDeviceSize";
            this.labelDeviceSize.Size = new System.Drawing.Size(89, 23);
            this.labelDeviceSize.TabIndex = 12;
            this.labelDeviceSize.Text = "-----";
            this.labelDeviceSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelDeviceSize.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelDeviceTerminalTitle
            // 
            this.labelDeviceTerminalTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceTerminalTitle.Location = new System.Drawing.Point(353, 92);
            this.labelDeviceTerminalTitle.Name = "labelDeviceTerminalTitle";
            this.labelDeviceTerminalTitle.Size = new System.Drawing.Size(62, 23);
            this.labelDeviceTerminalTitle.TabIndex = 11;
            this.labelDeviceTerminalTitle.Text = "Side";
            this.labelDeviceTerminalTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelDeviceTerminalTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // labelDeviceTerminal
            // 
            this.labelDeviceTerminal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDeviceTerminal.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDeviceTerminal.Location = new System.Drawing.Point(431, 92);
            this.labelDeviceTerminal.Name = "labelDeviceTerminal";
            this.labelDeviceTerminal.Size = new System.Drawing.Size(89, 23);
            this.labelDeviceTerminal.TabIndex = 10;
            this.labelDeviceTerminal.Text = "-----";
            this.labelDeviceTerminal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelDeviceTerminal.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_PaintInfo);
            // 
            // labelAvailableFirmware
            // 
            this.labelAvailableFirmware.BackColor = System.Drawing.Color.Lavender;
            this.labelAvailableFirmware.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelAvailableFirmware.Location = new System.Drawing.Point(207, 31);
            this.labelAvailableFirmware.Name = "labelAvailableFirmware";
            this.labelAvailableFirmware.Size = new System.Drawing.Size(313, 23);
            this.labelAvailableFirmware.TabIndex = 11;
            this.labelAvailableFirmware.Text = "-----";
            this.labelAvailableFirmware.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelAvailableFirmware.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            // 
            // groupBoxAvailableFirmware
            // 
            this.groupBoxAvailableFirmware.Controls.Add(this.labelFirmwareVersionTitle);
            this.groupBoxAvailableFirmware.Controls.Add(this.labelAvailableFirmware);
            this.groupBoxAvailableFirmware.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.groupBoxAvailableFirmware.Location = new System.Drawing.Point(5, 242);
            this.groupBoxAvailableFirmware.Name = "groupBoxAvailableFirmware";
            this.groupBoxAvailableFirmware.Size = new System.Drawing.Size(530, 66);
            this.groupBoxAvailableFirmware.TabIndex = 12;
            this.groupBoxAvailableFirmware.TabStop = false;
            this.groupBoxAvailableFirmware.Text = "Available Update";
            // 
            // labelFirmwareVersionTitle
            // 
            this.labelFirmwareVersionTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFirmwareVersionTitle.Location = new System.Drawing.Point(7, 33);
            this.labelFirmwareVersionTitle.Name = "labelFirmwareVersionTitle";
            this.labelFirmwareVersionTitle.Size = new System.Drawing.Size(177, 23);
            this.labelFirmwareVersionTitle.TabIndex = 12;
            this.labelFirmwareVersionTitle.Text = "Firmware Version :";
            // 
            // progressBarMain
            // 
            this.progressBarMain.Location = new System.Drawing.Point(5, 314);
            this.progressBarMain.Maximum = 105;
            this.progressBarMain.Name = "progressBarMain";
            this.progressBarMain.Size = new System.Drawing.Size(368, 23);
            this.progressBarMain.TabIndex = 13;
            this.progressBarMain.Visible = false;
            // 
            // buttonUpdateFW
            // 
            this.buttonUpdateFW.BackColor = System.Drawing.Color.GhostWhite;
            this.buttonUpdateFW.Enabled = false;
            this.buttonUpdateFW.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUpdateFW.Location = new System.Drawing.Point(436, 312);
            this.buttonUpdateFW.Name = "buttonUpdateFW";
            this.buttonUpdateFW.Size = new System.Drawing.Size(99, 25);
            this.buttonUpdateFW.TabIndex = 14;
            this.buttonUpdateFW.Text = "Update";
            this.buttonUpdateFW.UseVisualStyleBackColor = false;
            this.buttonUpdateFW.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // labelPercentProgress
            // 
            this.labelPercentProgress.Location = new System.Drawing.Point(379, 314);
            this.labelPercentProgress.Name = "labelPercentProgress";
            this.labelPercentProgress.Size = new System.Drawing.Size(41, 23);
            this.labelPercentProgress.TabIndex = 12;
            this.labelPercentProgress.Text = "0%";
            this.labelPercentProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonLoadFwDataFile
            // 
            this.buttonLoadFwDataFile.BackColor = System.Drawing.Color.GhostWhite;
            this.buttonLoadFwDataFile.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonLoadFwDataFile.Location = new System.Drawing.Point(408, 14);
            this.buttonLoadFwDataFile.Name = "buttonLoadFwDataFile";
            this.buttonLoadFwDataFile.Size = new System.Drawing.Size(117, 25);
            this.buttonLoadFwDataFile.TabIndex = 15;
            this.buttonLoadFwDataFile.Text = "Load File ...";
            this.buttonLoadFwDataFile.UseVisualStyleBackColor = false;
            this.buttonLoadFwDataFile.Visible = false;
            this.buttonLoadFwDataFile.Click += new System.EventHandler(this.buttonLoadFwDataFile_Click);
            // 
            // buttonUpdateFWWhenInBL
            // 
            this.buttonUpdateFWWhenInBL.BackColor = System.Drawing.Color.GhostWhite;
            this.buttonUpdateFWWhenInBL.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUpdateFWWhenInBL.Location = new System.Drawing.Point(288, 95);
            this.buttonUpdateFWWhenInBL.Name = "buttonUpdateFWWhenInBL";
            this.buttonUpdateFWWhenInBL.Size = new System.Drawing.Size(78, 25);
            this.buttonUpdateFWWhenInBL.TabIndex = 16;
            this.buttonUpdateFWWhenInBL.Text = "Update";
            this.buttonUpdateFWWhenInBL.UseVisualStyleBackColor = false;
            this.buttonUpdateFWWhenInBL.Click += new System.EventHandler(this.buttonUpdateFWWhenInBL_Click);
            // 
            // textBoxUSBSerial
            // 
            this.textBoxUSBSerial.Location = new System.Drawing.Point(165, 96);
            this.textBoxUSBSerial.Name = "textBoxUSBSerial";
            this.textBoxUSBSerial.Size = new System.Drawing.Size(117, 23);
            this.textBoxUSBSerial.TabIndex = 17;
            this.textBoxUSBSerial.Text = "A003000030";
            this.textBoxUSBSerial.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // groupBoxInBootloaderMode
            // 
            this.groupBoxInBootloaderMode.Controls.Add(this.buttonUpdateFWWhenInBL);
            this.groupBoxInBootloaderMode.Controls.Add(this.labelInBootloaderMode);
            this.groupBoxInBootloaderMode.Controls.Add(this.textBoxUSBSerial);
            this.groupBoxInBootloaderMode.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.groupBoxInBootloaderMode.Location = new System.Drawing.Point(5, 75);
            this.groupBoxInBootloaderMode.Name = "groupBoxInBootloaderMode";
            this.groupBoxInBootloaderMode.Size = new System.Drawing.Size(530, 166);
            this.groupBoxInBootloaderMode.TabIndex = 12;
            this.groupBoxInBootloaderMode.TabStop = false;
            this.groupBoxInBootloaderMode.Visible = false;
            // 
            // labelInBootloaderMode
            // 
            this.labelInBootloaderMode.AutoSize = true;
            this.labelInBootloaderMode.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.labelInBootloaderMode.Location = new System.Drawing.Point(104, 28);
            this.labelInBootloaderMode.Name = "labelInBootloaderMode";
            this.labelInBootloaderMode.Size = new System.Drawing.Size(334, 32);
            this.labelInBootloaderMode.TabIndex = 18;
            this.labelInBootloaderMode.Text = "The Device is in bootloader mode\r\nPlease enter the USB serial and press update";
            this.labelInBootloaderMode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFileToLoad
            // 
            this.lblFileToLoad.AutoSize = true;
            this.lblFileToLoad.Location = new System.Drawing.Point(6, 21);
            this.lblFileToLoad.Name = "lblFileToLoad";
            this.lblFileToLoad.Size = new System.Drawing.Size(72, 13);
            this.lblFileToLoad.TabIndex = 16;
            this.lblFileToLoad.Text = "File To Load :";
            this.lblFileToLoad.Visible = false;
            // 
            // lblLoadedFile
            // 
            this.lblLoadedFile.AutoSize = true;
            this.lblLoadedFile.Location = new System.Drawing.Point(84, 21);
            this.lblLoadedFile.Name = "lblLoadedFile";
            this.lblLoadedFile.Size = new System.Drawing.Size(105, 13);
            this.lblLoadedFile.TabIndex = 17;
            this.lblLoadedFile.Text = "C:\\UpdateFW\\*.mfw";
            this.lblLoadedFile.Visible = false;
            // 
            // groupBoxAdminMode
            // 
            this.groupBoxAdminMode.BackColor = System.Drawing.Color.Lavender;
            this.groupBoxAdminMode.Controls.Add(this.lblLoadedFile);
            this.groupBoxAdminMode.Controls.Add(this.lblFileToLoad);
            this.groupBoxAdminMode.Controls.Add(this.buttonLoadFwDataFile);
            this.groupBoxAdminMode.Location = new System.Drawing.Point(5, 343);
            this.groupBoxAdminMode.Name = "groupBoxAdminMode";
            this.groupBoxAdminMode.Size = new System.Drawing.Size(530, 46);
            this.groupBoxAdminMode.TabIndex = 18;
            this.groupBoxAdminMode.TabStop = false;
            this.groupBoxAdminMode.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(542, 24);
            this.menuStrip1.TabIndex = 19;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.administratorToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // administratorToolStripMenuItem
            // 
            this.administratorToolStripMenuItem.Name = "administratorToolStripMenuItem";
            this.administratorToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.administratorToolStripMenuItem.Text = "&Administrator";
            this.administratorToolStripMenuItem.Click += new System.EventHandler(this.administratorToolStripMenuItem_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Lavender;
            this.ClientSize = new System.Drawing.Size(542, 393);
            this.Controls.Add(this.groupBoxAdminMode);
            this.Controls.Add(this.labelPercentProgress);
            this.Controls.Add(this.buttonUpdateFW);
            this.Controls.Add(this.progressBarMain);
            this.Controls.Add(this.groupBoxAvailableFirmware);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.groupBoxDeviceInfo);
            this.Controls.Add(this.groupBoxInBootloaderMode);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(552, 429);
            this.MinimumSize = new System.Drawing.Size(552, 373);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BralaRex Firmware Update";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.groupBoxDeviceInfo.ResumeLayout(false);
            this.groupBoxAvailableFirmware.ResumeLayout(false);
            this.groupBoxInBootloaderMode.ResumeLayout(false);
            this.groupBoxInBootloaderMode.PerformLayout();
            this.groupBoxAdminMode.ResumeLayout(false);
            this.groupBoxAdminMode.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
