/*
 * Each test gets a fresh folder fixture and a fresh DeviceHandler, and plugs the unit in either in
 * application or in bootloader mode. BootLoaderIF is then checked directly on the handler's write
 * handle, or indirectly through DeviceHandler's own calls. Dispose closes the handler before the
 * fixture goes, after every test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BootLoader;
using SoltaVio;
using Xunit;

/// <summary>BootLoaderIF against the stand-in unit, through DeviceHandler where it is the caller.</summary>
public class BootLoaderTests : System.IDisposable
{
    private readonly UnitFolder _folder = new UnitFolder();
    private readonly DeviceHandler _handler = new DeviceHandler();

    /// <summary>
    /// Reads DeviceHandler's private write handle by reflection. The field holds an int, so it is
    /// unboxed to int before the cast to uint.
    /// </summary>
    private uint WriteHandle
    {
        get { return (uint)(int)typeof(DeviceHandler).GetField("_usbHandleWrite", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_handler); }
    }

    [Fact]
    public void UnitInItsBootloaderAnswersWithVersionAndDate()
    {
        _folder.PlugIn("bootloader");
        Assert.True(_handler.RefreshDeviceHandler(0));

        string ver, date;
        Assert.True(_handler.CheckIsInBootLoader);
        Assert.True(new BootLoaderIF().IsInBootLoader(WriteHandle, out ver, out date));
        Assert.Equal("0101010101", ver);
        Assert.Equal("2013-09-03", date);
    }

    [Fact]
    public void UnitRunningItsApplicationOrAnInvalidHandleIsNotInTheBootloader()
    {
        _folder.PlugIn();
        string ver, date;

        // CheckIsInBootLoader is asked both before and after RefreshDeviceHandler, so it must be
        // false with no open handle and with one open.
        Assert.False(_handler.CheckIsInBootLoader);
        Assert.False(new BootLoaderIF().IsInBootLoader(0xFFFFFFFF, out ver, out date));
        Assert.True(_handler.RefreshDeviceHandler(0));
        Assert.False(_handler.CheckIsInBootLoader);
    }

    [Fact]
    public void UnitThatNeverAnswersTheVersionRequestGivesNoVersion()
    {
        _folder.PlugIn();
        Assert.True(_handler.RefreshDeviceHandler(0));
        // Every read then gives nothing, as when each one times out.
        typeof(DeviceHandler).GetField("_usbHandleRead", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_handler, -1);

        // With every read failing, GetFwPicVer returns null rather than a partial answer.
        Assert.Null(_handler.GetFwPicVer(0));
    }

    [Fact]
    public void UpdateFirmwareLeavesTheImageInTheUnitAndStartsIt()
    {
        _folder.PlugIn("bootloader");
        byte[] image = _folder.AddFirmware("fw.3.1.1.1.2.mfw", "0301010102");
        List<double> percents = new List<double>();
        _handler.WriteProccessPercentEvent += (sender, percent) => percents.Add(percent);

        Assert.True(_handler.UpdateFirmware(new DeviceInfo { AvailableFirmwareVersionFileName = "fw.3.1.1.1.2.mfw" }));

        Assert.Equal(UnitFolder.Hex(image), _folder.Unit()["image"]);
        // Comparing the list with its sorted copy proves the percentages never go down. The last
        // one must be exactly 100.0, which holds because the final block ends at image.Length in
        // 100.0 * (offset + count) / image.Length.
        Assert.Equal(percents.OrderBy(p => p), percents);
        Assert.Equal(100.0, percents.Last());
        // After the start request the unit restarts, so the test waits for the bus, reopens the
        // handle and expects application mode with the new firmware number.
        UnitFolder.WaitForBus();
        _handler.CloseDeviceHandler();
        Assert.True(_handler.RefreshDeviceHandler(0));
        Assert.False(_handler.CheckIsInBootLoader);
        Assert.Equal("3.1.1.1.2", new DataProcessing().GetDeviceInfo(_handler.GetFwPicVer(0)).FirmwareNumber);
    }

    [Fact]
    public void MissingFirmwareFileThrows()
    {
        _folder.PlugIn("bootloader");
        Assert.True(_handler.RefreshDeviceHandler(0));

        // The direct call throws from File.ReadAllBytes before anything is sent. UpdateFirmware
        // with the same missing file returns false instead, and the unit stays in its bootloader.
        Assert.Throws<FileNotFoundException>(() => new BootLoaderIF().DownloadFirmware(WriteHandle, Path.Combine("UpdateFW", "fw.3.1.1.1.9.mfw")));
        Assert.False(_handler.UpdateFirmware(new DeviceInfo { AvailableFirmwareVersionFileName = "fw.3.1.1.1.9.mfw" }));
        Assert.Equal("bootloader", _folder.Unit()["mode"]);
    }

    public void Dispose()
    {
        _handler.CloseDeviceHandler();
        _folder.Dispose();
    }
}
