/*
 * Runs the firmware jobs through Manager against the unit described in device.txt. It hooks
 * Manager's events the way the main form does and records what each one reports into lists. The
 * constructor plugs in a unit on firmware 0301010101 and puts a newer image in UpdateFW, so every
 * test starts with an update available. Start replaces any earlier Manager, and Dispose disposes
 * the last one before the folder is deleted. Tests either call OpenDevice, UpdataFirmware and
 * bootloader recovery directly, or start polling and pump messages so it can run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SoltaVio;
using Xunit;

/// <summary>The program's jobs through Manager, its events joined as FormMain joins them.</summary>
public class ManagerTests : System.IDisposable
{
    private readonly UnitFolder _folder = new UnitFolder();
    /// <summary>
    /// Every device info Manager sends for display, in order; a null entry means no unit was found.
    /// </summary>
    private readonly List<DeviceInfo> _shown = new List<DeviceInfo>();
    private readonly List<string> _messages = new List<string>();
    private readonly List<double> _percents = new List<double>();
    private ApplicationErrorCodes _errorCode;
    /// <summary>
    /// Stays null until Manager asks to switch panels; false means the main panel is hidden.
    /// </summary>
    private bool? _mainPanel;
    private Manager _manager;

    public ManagerTests()
    {
        _folder.PlugIn();
        _folder.AddFirmware("fw.3.1.1.1.2.mfw", "0301010102");
    }

    private Manager Start()
    {
        // A test may call Start twice, and the earlier manager is disposed before it is replaced.
        if (_manager != null)
            _manager.Dispose();
        _manager = new Manager();
        _manager.FillDeviceInfoGUIEvent += (di, errorCode) => { _shown.Add(di); _errorCode = errorCode; };
        _manager.SendMessageEvent += (msg, title) => _messages.Add(msg);
        _manager.WriteProccessPercentManagerEvent += (sender, percent) => _percents.Add(percent);
        _manager.ChangePanelsVisiblityEvent += isMainVis => _mainPanel = isMainVis;
        return _manager;
    }

    private static string Text(string key)
    {
        // Expected messages come from the form's resources, and an empty text would make the later
        // Contains checks pass for nothing, hence the guard.
        string text = FormMain._resourceMain.GetString(key);
        Assert.False(string.IsNullOrEmpty(text));
        return text;
    }

    /// <summary>
    /// The unit restarts into the new firmware: the next poll sees it gone and, once it is back,
    /// the one after writes the backup back. Meanwhile its table is wiped, as a flash may do.
    /// </summary>
    private void PollUntilTheUnitIsBack(Dictionary<string, string> before)
    {
        // This first poll comes while the unit is restarting, so Manager reports null.
        _manager.OpenDevice();
        Assert.Null(_shown.Last());
        // The bulk lines hold the unit's table. Dropping them means the equality check below can
        // only pass if Manager writes them back from the backup.
        File.WriteAllLines("device.txt", File.ReadAllLines("device.txt").Where(l => !l.StartsWith("bulk")));
        // Waits up to 40 × 50 ms, 2 seconds, for the unit to be counted again.
        UnitFolder.WaitForBus();
        _manager.OpenDevice();

        Assert.Contains(Text("DeviceUpdateSuccessfully"), _messages);
        Assert.Equal("3.1.1.1.2", _shown.Last().FirmwareNumber);
        Dictionary<string, string> after = _folder.Unit();
        Assert.All(before.Keys.Where(k => k.StartsWith("bulk")), k => Assert.Equal(before[k], after[k]));
        Assert.False(File.Exists(_folder.BackupFile));
    }

    /// <summary>Serves the polling thread's device counts, which run on this thread, until done.</summary>
    private static void PumpUntil(System.Func<bool> done)
    {
        // Gives up after 15 seconds, so a condition that never comes true ends in a failed
        // assertion instead of a hung run.
        for (System.DateTime end = System.DateTime.Now.AddSeconds(15); !done() && System.DateTime.Now < end; Thread.Sleep(20))
            Application.DoEvents();
    }

    [Fact]
    public void ReadsTheAttachedUnit()
    {
        Start();
        // The code an old unit that cannot be updated leaves behind when it is read first.
        typeof(Manager).GetField("_appErrorCode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_manager, ApplicationErrorCodes.DeviceUpdateNotSupported);
        _manager.OpenDevice();

        DeviceInfo di = Assert.Single(_shown);
        Assert.Equal("HandTutor", di.DeviceName);
        Assert.Equal("HT100", di.GetFWInfo.FwDeviceModel);
        Assert.Equal("3.1.1.1.1", di.FirmwareNumber);
        Assert.Equal(UnitFolder.MatrixSerial, di.MatrixSerial);
        Assert.Equal(UnitFolder.UsbSerial, di.UsbSerial);
        Assert.Equal("1", di.Terminal);
        Assert.Equal("4", di.Size);
        // The image added in the constructor is newer than the unit's 3.1.1.1.1, so it is the one
        // offered.
        Assert.Equal("fw.3.1.1.1.2.mfw", di.AvailableFirmwareVersionFileName);
        Assert.Equal(ApplicationErrorCodes.NoError, _errorCode);
        Assert.Empty(_messages);
    }

    [Fact]
    public void UnpluggedUnitIsShownAsNone()
    {
        Start().OpenDevice();
        _folder.Unplug();
        _manager.OpenDevice();

        // Each OpenDevice reports once; the second, with device.txt gone, reports null.
        Assert.Equal(2, _shown.Count);
        Assert.Null(_shown[1]);
    }

    [Fact]
    public void UpdateBacksUpFlashesAndWritesTheTableBack()
    {
        Dictionary<string, string> before = _folder.Unit();
        Start().OpenDevice();

        Assert.True(_manager.UpdataFirmware());
        Assert.True(File.Exists(_folder.BackupFile));
        // Progress reports must end at 100 percent.
        Assert.Equal(100.0, _percents.Last());
        PollUntilTheUnitIsBack(before);
    }

    [Fact]
    public void UpdateWhilePollingSeesTheUnitRestartFlashesAndWritesTheTableBack()
    {
        Start().StartNumberOfDevicesThread();
        PumpUntil(() => _shown.Count > 0);
        bool updated = false;
        // The update runs on its own thread so this thread stays free to pump messages for the
        // polling thread while the update goes on.
        Thread update = new Thread(() => updated = _manager.UpdataFirmware());
        update.Start();

        PumpUntil(() => !update.IsAlive && _messages.Count > 0);
        // Clearing ThreadRun asks the polling loop to stop, and the test waits for the thread to
        // end before asserting.
        _manager.ThreadRun = false;
        Thread polling = (Thread)typeof(Manager).GetField("_threadDeviceConnected", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_manager);
        PumpUntil(() => !polling.IsAlive);
        Assert.True(updated);
        // Exactly one message, the success one: polling during the update must add no others.
        Assert.Equal(new[] { Text("DeviceUpdateSuccessfully") }, _messages);
        Assert.Equal("3.1.1.1.2", _shown.Last().FirmwareNumber);
    }

    [Fact]
    public void AdminPickedFileIsFlashed()
    {
        byte[] image = _folder.AddFirmware("fw.3.2.2.3.2.mfw", "0302020302");
        Start().OpenDevice();
        _manager.ChangeAvailableFirmwareVersionFileName("fw.3.2.2.3.2.mfw");
        // The test sets the ready state itself before updating with the picked file.
        _manager.SetProcessState = ProcessState.DeviceReadAndReadyToUpdate;

        Assert.True(_manager.UpdataFirmware());
        // The unit's image must be exactly the picked file's bytes, in the lowercase hex that Hex
        // produces.
        Assert.Equal(UnitFolder.Hex(image), _folder.Unit()["image"]);
    }

    [Fact]
    public void UnitLeftInItsBootloaderIsRecoveredFromItsBackup()
    {
        Dictionary<string, string> before = _folder.Unit();
        Start().OpenDevice();
        // Saves the device info just read as the backup, under the file name Utils derives from
        // it.
        Assert.True(new gwXML().SerializeObjectNoStatic(_shown.Single(), SoltaVio.Utils.GetBackupFileName(_shown.Single())));
        _folder.PlugIn("bootloader");
        _shown.Clear();

        Start().OpenDevice();
        // A unit in bootloader mode hides the main panel and shows no device.
        Assert.False(_mainPanel);
        Assert.Empty(_shown);

        // A serial with no backup fails with the read-backup error and leaves the unit in
        // bootloader mode. The real serial then finds its backup and recovers the unit.
        _manager.UpdateFirmwareWhenInBootloaderMode("A999999999");
        Assert.Equal(new[] { Text("ErrorReadBackupFile") }, _messages);
        Assert.Equal("bootloader", _folder.Unit()["mode"]);

        _manager.UpdateFirmwareWhenInBootloaderMode(UnitFolder.UsbSerial);
        PollUntilTheUnitIsBack(before);
    }

    public void Dispose()
    {
        if (_manager != null)
            _manager.Dispose();
        _folder.Dispose();
    }
}
