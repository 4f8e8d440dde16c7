using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using belsatra.Models;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using Xunit;

namespace belsatra.Tests
{
    /// <summary>
    /// The native stand-in (stubs/native) holds one world per process, so every test that uses it
    /// is in this collection and runs alone. Its file format is described in stubs/native/world.h.
    /// </summary>
    [CollectionDefinition("native world", DisableParallelization = true)]
    public class NativeWorld
    {
        public const string UsbClass = "{36fc9e60-c465-11cf-8056-444553540000}";
        public const string QueueClass = "{1ed2bbf9-11f0-4084-b21f-ad83a8e6dcdc}";

        // The stand-in reads NATIVE_WORLD with getenv, which Environment.SetEnvironmentVariable
        // does not reach on Linux.
        [DllImport("libc", CharSet = CharSet.Ansi)]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Writes the world, names it to the stand-in and has Install read it, as the program
        /// does at its start.
        /// </summary>
        public static Install Load(IEnumerable<string> lines)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "world.txt");
            File.WriteAllLines(path, lines);
            setenv("NATIVE_WORLD", path, 1);
            Install install = new Install();
            install.InstallInit();
            return install;
        }

        /// <summary>
        /// What a wsd or usb record brings, put into the world already.
        /// </summary>
        public static IEnumerable<string> Installed(IEnumerable<string> lines)
        {
            return lines.Select(l => l.TrimStart('+'));
        }

        public static List<string> Queues()
        {
            List<string> names = new List<string>();
            new Install().CreatePrinter().EnumPrinter("", p => names.Add(p.PrinterName));
            return names;
        }

        /// <summary>
        /// Every device, through each enumeration that Install uses.
        /// </summary>
        public static List<DEVICE_INFOR> Devices()
        {
            List<DEVICE_INFOR> devices = new List<DEVICE_INFOR>();
            IDevice device = new Install().CreateDevice();
            device.EnumPrinterDevice(devices.Add);
            device.EnumWSDPrintDevice(devices.Add);
            device.EnumWSDPrintSystemDevice(devices.Add);
            device.EnumScanner(devices.Add);
            device.EnumDevice(UsbClass, devices.Add);
            device.EnumDevice(QueueClass, devices.Add);
            return devices;
        }
    }
}
