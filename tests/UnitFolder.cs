extern alias LoggerLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SoltaVio;
using Xunit;

// One process-wide stand-in unit and working folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A program folder of a test's own, made the working folder: FWI.dat written by the program,
/// UpdateFW, Save and the stand-in unit's state file device.txt.
/// </summary>
public sealed class UnitFolder : IDisposable
{
    public const string UsbSerial = "A003000030";
    public const string MatrixSerial = "M600012345";
    private readonly string _previous = Directory.GetCurrentDirectory();

    static UnitFolder()
    {
        // Both loggers keep the working folder of their first use for good: make it the tests'
        // own folder, which outlives every UnitFolder.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Assert.NotNull(global::Utils.Logger.LogFileBaseName);
        Assert.NotNull(LoggerLib::Logger.Logger.Instance);
    }

    public UnitFolder()
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soltavio-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(System.IO.Path.Combine(Path, "UpdateFW"));
        Directory.CreateDirectory(System.IO.Path.Combine(Path, "Save"));
        Directory.SetCurrentDirectory(Path);
        Assert.True(new DataProcessing().CreateDATFile());
    }

    public string Path { get; private set; }

    public string BackupFile
    {
        get { return System.IO.Path.Combine("Save", UsbSerial + ".xml"); }
    }

    /// <summary>
    /// Plugs in a six-sensor unit (eight bulks, right side, size 3) and waits until it is on the
    /// bus, as a unit restarted by an earlier test may still be off it.
    /// </summary>
    public void PlugIn(string mode = "application", string firmware = "0301010101")
    {
        var lines = new List<string> { "name BralaRex USB Device", "vid 04B4", "pid 1005", "serial " + UsbSerial,
            "mode " + mode, "bootloader 0101010101", "firmware " + firmware, "date 2013-09-03" };
        for (int n = 1; n <= 8; n++)
        {
            byte[] bulk = Enumerable.Range(0, 64).Select(i => (byte)(n * 31 + i)).ToArray();
            if (n == 1)
            {
                Encoding.ASCII.GetBytes(MatrixSerial).CopyTo(bulk, 0);
                bulk[47] = bulk[62] = 1;
                bulk[48] = bulk[63] = 3;
            }
            if (n == 2)
            {
                Encoding.ASCII.GetBytes(UsbSerial + "\0\0\0\0").CopyTo(bulk, 0);
            }
            lines.Add("bulk " + n + " " + Hex(bulk));
        }
        File.WriteAllLines("device.txt", lines);
        WaitForBus();
    }

    public void Unplug()
    {
        File.Delete("device.txt");
    }

    /// <summary>The stand-in unit's state: each line's first word (with the bulk number) to the rest.</summary>
    public Dictionary<string, string> Unit()
    {
        var unit = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines("device.txt").Where(l => !l.StartsWith("#")))
        {
            int split = line.IndexOf(' ', line.StartsWith("bulk ") ? 5 : 0);
            unit[line.Substring(0, split)] = line.Substring(split + 1);
        }
        return unit;
    }

    /// <summary>Writes a firmware image that starts with its version digits.</summary>
    public byte[] AddFirmware(string name, string digits, int length = 300)
    {
        byte[] image = Encoding.ASCII.GetBytes(digits).Concat(Enumerable.Range(0, length - digits.Length).Select(i => (byte)(i * 7))).ToArray();
        File.WriteAllBytes(System.IO.Path.Combine("UpdateFW", name), image);
        return image;
    }

    public static void WaitForBus()
    {
        for (int i = 0; i < 40 && DeviceHandler.GetDeviceCount() == 0; i++)
            Thread.Sleep(50);
    }

    public static string Hex(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_previous);
        Directory.Delete(Path, true);
    }
}
