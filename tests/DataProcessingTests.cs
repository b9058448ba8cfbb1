/*
 * Checks DataProcessing's decoding of the version answer and of flash bulks, DeviceInfo's per-bulk
 * copying, and the XML backup round trip. Packets are built by hand with bytes only at the offsets
 * the decoder reads, and everything else stays zero. The folder fixture is disposed after each
 * test.
 */
using System.IO;
using System.Text;
using SoltaVio;
using Xunit;

public class DataProcessingTests : System.IDisposable
{
    private readonly UnitFolder _folder = new UnitFolder();

    /// <summary>The 50-byte answer to 31 06: bootloader digits at 8-17, firmware digits at 24-33.</summary>
    private static byte[] VersionPacket(string bootloader, string firmware)
    {
        // The ten ASCII digits are read as five two-digit pairs, so 0102020301 at offset 8 gives
        // 01 02 02 03 01, that is 1.2.2.3.1.
        byte[] packet = new byte[50];
        Encoding.ASCII.GetBytes(bootloader).CopyTo(packet, 8);
        Encoding.ASCII.GetBytes(firmware).CopyTo(packet, 24);
        return packet;
    }

    [Fact]
    public void VersionPacketIsLookedUpInTheTableWrittenByCreateDATFile()
    {
        // The device name, the model and a bulk count of 4 come from the table lookup. The current
        // file name is the firmware number wrapped as fw.3.2.2.3.1.mfw.
        DeviceInfo di = new DataProcessing().GetDeviceInfo(VersionPacket("0102020301", "0302020301"));

        Assert.Equal("1.2.2.3.1", di.BootloaderNumber);
        Assert.Equal("3.2.2.3.1", di.FirmwareNumber);
        Assert.Equal("ElbowTutor", di.DeviceName);
        Assert.Equal("ET100", di.GetFWInfo.FwDeviceModel);
        Assert.Equal(4, di.BulkCount);
        Assert.Equal("fw.3.2.2.3.1.mfw", di.CurrentFirmwareVersionFileName);
    }

    [Fact]
    public void OldOrOddPacketGetsTheDefaultNumbers()
    {
        DataProcessing dataProcessing = new DataProcessing();
        // Both lengths end before offset 8, where the first digit field starts, so each packet
        // falls back to the same default numbers and name.
        foreach (int length in new[] { 4, 7 })
        {
            DeviceInfo di = dataProcessing.GetDeviceInfo(new byte[length]);
            Assert.Equal("1.1.1.1.1", di.BootloaderNumber);
            Assert.Equal("3.1.1.1.1", di.FirmwareNumber);
            Assert.Equal("HandTutor", di.DeviceName);
        }
    }

    [Fact]
    public void UnparsableFirmwareFallsBackToTheBootloaderDigitsWithALeading3()
    {
        // The dashes do not parse, so the firmware number comes from the bootloader pairs 01 02 02
        // 03 01 with the first replaced by 3, giving 3.2.2.3.1.
        DeviceInfo di = new DataProcessing().GetDeviceInfo(VersionPacket("0102020301", "----------"));

        Assert.Equal("3.2.2.3.1", di.FirmwareNumber);
    }

    [Fact]
    public void NewestFileOfTheSameLineIsOffered()
    {
        foreach (string name in new[] { "fw.3.1.1.1.1.mfw", "fw.3.1.1.1.4.mfw", "fw.3.1.1.1.2.mfw", "fw.3.2.2.3.9.mfw", "fw.3.1.1.1.5.txt" })
            File.WriteAllText(Path.Combine("UpdateFW", name), "");
        DataProcessing dataProcessing = new DataProcessing();
        DeviceInfo di = new DeviceInfo { CurrentFirmwareVersionFileName = "fw.3.1.1.1.1.mfw" };

        dataProcessing.GetAvailableUpdateFileName(ref di);
        Assert.Equal("fw.3.1.1.1.4.mfw", di.AvailableFirmwareVersionFileName);

        di.CurrentFirmwareVersionFileName = "fw.3.1.1.1.4.mfw";
        dataProcessing.GetAvailableUpdateFileName(ref di);
        // When the current file is already the newest, the available name is set to empty rather
        // than left at 4.
        Assert.Equal("", di.AvailableFirmwareVersionFileName);
    }

    [Fact]
    public void FlashBulksGiveSerialsSideAndSize()
    {
        DataProcessing dataProcessing = new DataProcessing();
        // In the 67-byte layout the serial digits start at offset 3, with the side at 65 and the
        // size at 66. The 52-byte layout keeps side and size at 50 and 51.
        byte[] bulk1 = new byte[67];
        Encoding.ASCII.GetBytes("M600012345").CopyTo(bulk1, 3);
        bulk1[65] = 1;
        bulk1[66] = 3;
        byte[] newLayout = new byte[52];
        newLayout[50] = 0;
        newLayout[51] = 2;
        byte[] bulk2 = new byte[67];
        Encoding.ASCII.GetBytes("A003000030").CopyTo(bulk2, 3);

        Assert.Equal("M600012345", dataProcessing.GetDeviceMatrixSerial(bulk1));
        Assert.Equal("1", dataProcessing.GetDeviceTerminal(bulk1));
        Assert.Equal("3", dataProcessing.GetDeviceSize(bulk1));
        Assert.Equal("0", dataProcessing.GetDeviceTerminal(newLayout));
        Assert.Equal("2", dataProcessing.GetDeviceSize(newLayout));
        Assert.Equal("A003000030", dataProcessing.GetDeviceUSBSerial(bulk2));
        // A 5-byte bulk is too short to hold the serial, and it yields an empty string rather than
        // an exception.
        Assert.Equal("", dataProcessing.GetDeviceMatrixSerial(new byte[5]));
    }

    [Fact]
    public void OnlyBulk0OfTheOldLayoutGetsSideAndSizeMoved()
    {
        // The bytes at the old positions are moved to the new ones only for bulk 0. Bulk 1 gets
        // identical input but its new terminal byte stays 0.
        byte[] bulk = new byte[67];
        bulk[DeviceInfo.TerminalLocationOld] = 1;
        bulk[DeviceInfo.SizeLocationOld] = 3;
        DeviceInfo di = new DeviceInfo { BulkCount = 2 };

        di.FillFlashBackupBytesArrayEachBulk(0, bulk);
        di.FillFlashBackupBytesArrayEachBulk(1, bulk);

        Assert.Equal(1, di.FlashBackupBytesArray[0][DeviceInfo.TerminalLocationNew]);
        Assert.Equal(3, di.FlashBackupBytesArray[0][DeviceInfo.SizeLocationNew]);
        Assert.Equal(0, di.FlashBackupBytesArray[1][DeviceInfo.TerminalLocationNew]);
    }

    [Fact]
    public void BackupWrittenToTheBackupFileNameReadsBackEqual()
    {
        DeviceInfo di = new DeviceInfo { UsbSerial = UnitFolder.UsbSerial, FirmwareNumber = "3.1.1.1.1", BulkCount = 2, AvailableFirmwareVersionFileName = "fw.3.1.1.1.2.mfw" };
        di.FillFlashBackupBytesArrayEachBulk(1, new byte[] { 0x30, 0x12, 2, 9, 8, 7 });

        // The write uses the name GetBackupFileName builds, while the read uses the fixture's
        // BackupFile, so the test also checks that the two paths agree.
        Assert.True(new gwXML().SerializeObjectNoStatic(di, SoltaVio.Utils.GetBackupFileName(di)));
        DeviceInfo back = (DeviceInfo)new gwXML().DeserializeObjectNoStatic(_folder.BackupFile, typeof(DeviceInfo));

        Assert.Equal(di.UsbSerial, back.UsbSerial);
        Assert.Equal(di.FirmwareNumber, back.FirmwareNumber);
        Assert.Equal(di.AvailableFirmwareVersionFileName, back.AvailableFirmwareVersionFileName);
        // Assert.Equal compares the jagged array element by element, so every byte of every bulk
        // must survive serialization.
        Assert.Equal(di.FlashBackupBytesArray, back.FlashBackupBytesArray);
    }

    public void Dispose()
    {
        _folder.Dispose();
    }
}
