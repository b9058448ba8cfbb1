/*
 * Tests the program's windows directly: the main form with a unit plugged in, the waiting dialog,
 * the admin password dialog and the group names IOSecurity reports. Each test gets a fresh
 * UnitFolder, created as a field and disposed in Dispose, so the working folder and device.txt
 * start new every time. Private members the forms do not expose, such as the manager's polling
 * thread and the driver check, are reached through reflection by name. Renaming those members
 * therefore breaks these tests at run time, not at compile time.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SoltaVio;
using Xunit;

public class FormTests : IDisposable
{
    private readonly UnitFolder _folder = new UnitFolder();

    /// <summary>
    /// Reads a private instance field by its name; an unknown name makes GetField return null, and
    /// the call then throws NullReferenceException.
    /// </summary>
    private static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private static bool IsDriverInstalled(FormMain form)
    {
        return (bool)typeof(FormMain).GetMethod("IsBralaRexDriverInstalled", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
    }

    [Fact]
    public void StartWithTheUnitPluggedInPassesTheDriverCheckPollsAndCloseStopsPolling()
    {
        _folder.PlugIn();
        using (FormMain form = new FormMain(false))
        {
            // The thread is fetched before Show, so the same Thread object can be seen alive and
            // later seen stopped after Close.
            Thread polling = (Thread)Field(Field(form, "_manager"), "_threadDeviceConnected");
            form.Show();

            Assert.Equal("BralaRex Firmware Update v." + FormMain.AssemblyVersion, form.Text);
            Assert.True(IsDriverInstalled(form));
            Assert.True(polling.IsAlive);
            // Deleting device.txt must turn the driver check false at once, so the check is
            // expected to look again on each call.
            _folder.Unplug();
            Assert.False(IsDriverInstalled(form));

            form.Close();
            // The assertion runs right after Close, so the polling thread has to have ended by the
            // time Close returns.
            Assert.False(polling.IsAlive);
        }
    }

    [Fact]
    public void WaitingDialogEnablesOkOnlyOnceTheHandlerSaysSo()
    {
        bool installed = false;
        using (FormWaitingMessage dialog = new FormWaitingMessage("wait"))
        {
            Button ok = (Button)dialog.Controls["buttonOK"];
            dialog.EnableOKButtonDecisionEvent += () => installed;
            dialog.Show();

            // The handler's answer only shows up once messages are pumped, so the test pumps for
            // 1.2 seconds around each change instead of sleeping.
            Pump(1200);
            Assert.False(ok.Enabled);
            installed = true;
            Pump(1200);
            Assert.True(ok.Enabled);
        }
    }

    private static void Pump(int milliseconds)
    {
        // Runs the message loop by hand every 20 ms until the deadline; 1200 ms gives about 60
        // passes.
        for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(20))
            Application.DoEvents();
    }

    [Fact]
    public void OnlyTheAdministratorWordTurnsAdminModeOn()
    {
        int raised = 0;
        FormAdmin admin = new FormAdmin();
        admin.SetAdminModeEvent += () => raised++;
        admin.Show();
        Button ok = (Button)admin.Controls["buttonOK"];

        // Both an empty entry and a near miss must be rejected, raise no event and show the
        // wrong-password label.
        foreach (string wrong in new[] { "", "smartVie" })
        {
            admin.Controls["textBoxPassword"].Text = wrong;
            ok.PerformClick();
        }
        Assert.Equal(0, raised);
        Assert.True(admin.Controls["labelWrongPassword"].Visible);

        // The exact word raises the event once, and the form is disposed afterwards.
        admin.Controls["textBoxPassword"].Text = "SMARTVIEW";
        ok.PerformClick();
        Assert.Equal(1, raised);
        Assert.True(admin.IsDisposed);
    }

    [Fact]
    public void IOSecurityNamesTheBuiltInGroups()
    {
        Assert.Equal("root", global::Utils.IOSecurity.GetLocalMachineAdministratosGroup);
        Assert.Equal("users", global::Utils.IOSecurity.GetLocalMachineUsersGroup);
    }

    public void Dispose()
    {
        _folder.Dispose();
    }
}
