using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Reflection;
using NASDongle;
using NASWSServices;
using TalveTor;
using Xunit;
using ZenroMex.NASWSMaintenance;

namespace TalveTor.Tests
{
    /// <summary>The program keeps static state, so its tests run one after another.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection : ICollectionFixture<Program>
    {
    }

    /// <summary>What the tests need around the program: the services stand-in, attached dongles, the settings.</summary>
    public class Program
    {
        public static readonly string DongleFolder = Path.Combine(Path.GetTempPath(), "TalveTor.Tests.Dongles");

        public Program()
        {
            Environment.SetEnvironmentVariable(SiCASDongle.FolderVariable, DongleFolder);
            LanreLixGlobals.firmwareToCheck = new Version(ConfigurationManager.AppSettings["MinFirmwareVersion"]);
            // Mono finds the contract of a client endpoint by scanning the types of every loaded assembly;
            // the scan of TalveTor.exe fails on its WPF types and is skipped from then on, so one lookup
            // gets past it and the stand-in's contract of the same configuration name is found.
            typeof(NASWSServiceHosts).Assembly.GetTypes();
            try
            {
                new SiASIServiceStateClient().Abort();
            }
            catch (ReflectionTypeLoadException)
            {
            }
        }

        /// <summary>Hosts the licence and maintenance services at the App.config endpoints until disposed.</summary>
        public static IDisposable Services(string maintenanceMessage = "")
        {
            return new NASWSServiceHosts(maintenanceMessage);
        }

        /// <summary>Attaches one dongle per firmware version given, and pulls all others.</summary>
        public static void AttachDongles(params string[] firmwares)
        {
            if (Directory.Exists(DongleFolder))
            {
                Directory.Delete(DongleFolder, true);
            }
            Directory.CreateDirectory(DongleFolder);
            for (int i = 0; i < firmwares.Length; i++)
            {
                File.WriteAllLines(Path.Combine(DongleFolder, i + ".dongle"), new[] { "serial=3-100000" + i, "firmware=" + firmwares[i], "product=101:inLab Stack 4.0" });
            }
        }
    }

    /// <summary>Records the events of the dongle detection manager in the order they are raised.</summary>
    internal sealed class DetectionEvents : IDisposable
    {
        private readonly BlockingCollection<string> _raised = new BlockingCollection<string>();
        private readonly Action _succ, _fail, _update, _ask, _warning;

        public DetectionEvents()
        {
            var manager = LanreLixDongleDetectionManager.Instance;
            manager.DongleCheckSucc += _succ = () => _raised.Add("DongleCheckSucc");
            manager.DongleCheckFail += _fail = () => _raised.Add("DongleCheckFail");
            manager.doFirmwareUpdate += _update = () => _raised.Add("doFirmwareUpdate");
            manager.doAskFirmwareUpdate += _ask = () => _raised.Add("doAskFirmwareUpdate");
            manager.doFirmwareWarning += _warning = () => _raised.Add("doFirmwareWarning");
        }

        /// <summary>The next event raised, or null when none comes within a few seconds.</summary>
        public string Next(int milliseconds = 10000)
        {
            string name;
            return _raised.TryTake(out name, milliseconds) ? name : null;
        }

        public void Dispose()
        {
            var manager = LanreLixDongleDetectionManager.Instance;
            manager.DongleCheckSucc -= _succ;
            manager.DongleCheckFail -= _fail;
            manager.doFirmwareUpdate -= _update;
            manager.doAskFirmwareUpdate -= _ask;
            manager.doFirmwareWarning -= _warning;
        }
    }
}
