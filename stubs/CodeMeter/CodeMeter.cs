// Stand-in for the CodeMeter runtime's API (WIBU-SYSTEMS) and the containers plugged in: a device,
// not rebuilt here. It holds only what CmDemoCode.cs calls. The plugged-in containers are read from
// the text file that the environment variable CODEMETER_STANDIN names, one container a line:
// "<BoxMask>-<SerialNumber>" then none or more "<FirmCode>=<FirmUpdateCounter>" items, for example
// "3-1234 101818=5". No variable or no file: no container. A remote-update file for this stand-in
// holds one such line; executing it sets that container's counters and writes the file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CodeMeter
{
    public enum CmAccessOption { }
    public enum CmGetBoxesOption { CM_GBX_NONE = 0 }
    [Flags] public enum CmGetBoxContentsOption { CM_GBC_PEN_DEM = 1, CM_GBC_FIRMCODE = 2 }
    public enum CmExecuteRemoteUpdateOption { UPDATE_REMOTE_DIRECT = 0 }

    public class CmBoxInfo { public ushort BoxMask; public uint SerialNumber; }
    public class CmBoxEntry { public uint FirmUpdateCounter; }
    public class CmFas { }
    public class HCMSysEntry { }

    public class CmAccess
    {
        [Flags] public enum Option : uint { CM_AC_BOX_SERIAL = 1, CM_AC_NO_LOCAL = 2, CM_AC_CONTAINERS = 4 }
        public Option Ctrl;
        public uint FirmCode;
        public CmBoxInfo BoxInfo;
    }

    public class Api
    {
        private uint lastError;

        /// <summary>
        /// This stub ignores the option and the access settings and hands out a new handle on every
        /// call, unlike the CodeMeter runtime, which returns null when the entry can't be accessed.
        /// </summary>
        public HCMSysEntry CmAccess(CmAccessOption option, CmAccess access) { return new HCMSysEntry(); }
        public bool CmRelease(HCMSysEntry entry) { return entry != null; }
        /// <summary>
        /// This stub records an error only in CmGetBoxes, so failures of the other calls never show
        /// here, unlike the runtime, which keeps the code of each failing call.
        /// </summary>
        public uint CmGetLastErrorCode() { return lastError; }

        public CmBoxInfo[] CmGetBoxes(HCMSysEntry entry, CmGetBoxesOption option)
        {
            CmBoxInfo[] boxes = Container.ReadAll().Select(c => c.Box).ToArray();
            lastError = boxes.Length == 0 ? 201u : 0u; // 201: no container found
            return boxes;
        }

        public CmBoxEntry[] CmGetBoxContents(HCMSysEntry entry, CmGetBoxContentsOption option, uint firmCode, CmBoxInfo box)
        {
            uint fuc;
            Container c = Container.ReadAll().FirstOrDefault(x => x.Is(box));
            if (c == null || !c.Counters.TryGetValue(firmCode, out fuc))
                return new CmBoxEntry[0];
            return new[] { new CmBoxEntry { FirmUpdateCounter = fuc } };
        }

        public bool CmExecuteRemoteUpdate(HCMSysEntry entry, CmExecuteRemoteUpdateOption option, byte[] update, byte[] receipt, out CmFas[] fas)
        {
            fas = new CmFas[0];
            List<Container> all = Container.ReadAll();
            Container u = Container.Parse(Encoding.UTF8.GetString(update));
            Container target = u == null ? null : all.FirstOrDefault(x => x.Is(u.Box));
            if (target == null)
                return false;
            foreach (var kv in u.Counters)
                target.Counters[kv.Key] = kv.Value;
            File.WriteAllLines(Container.FileName, all.Select(x => x.ToString()));
            return true;
        }
    }

    internal class Container
    {
        public CmBoxInfo Box = new CmBoxInfo();
        public Dictionary<uint, uint> Counters = new Dictionary<uint, uint>();

        public static string FileName { get { return Environment.GetEnvironmentVariable("CODEMETER_STANDIN"); } }

        public static List<Container> ReadAll()
        {
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
                return new List<Container>();
            return File.ReadAllLines(FileName).Select(Parse).Where(c => c != null).ToList();
        }

        public static Container Parse(string line)
        {
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] serial = parts.Length > 0 ? parts[0].Split('-') : new string[0];
            Container c = new Container();
            if (serial.Length != 2 || !ushort.TryParse(serial[0], out c.Box.BoxMask) || !uint.TryParse(serial[1], out c.Box.SerialNumber))
                return null;
            foreach (string item in parts.Skip(1))
            {
                string[] kv = item.Split('=');
                uint firm, fuc;
                if (kv.Length != 2 || !uint.TryParse(kv[0], out firm) || !uint.TryParse(kv[1], out fuc))
                    return null;
                c.Counters[firm] = fuc;
            }
            return c;
        }

        public bool Is(CmBoxInfo box)
        {
            return box != null && box.BoxMask == Box.BoxMask && box.SerialNumber == Box.SerialNumber;
        }

        public override string ToString()
        {
            return Box.BoxMask + "-" + Box.SerialNumber + string.Concat(Counters.Select(kv => " " + kv.Key + "=" + kv.Value));
        }
    }
}
