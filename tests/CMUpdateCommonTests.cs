/*
 * Tests UpdateTool's CodeMeter licence-update handling against the CodeMeter stub. The stub reads
 * the plugged-in containers from the file that ContainerState writes: 3-77 without firm code
 * 101818, and 3-1234 with counter 5. Most tests call WriteUpdates to put a container's XML list
 * and its update files into Folder, then call InitLocal before ReadLocalUpdateFiles. Each update
 * file, when played, sets the counter to the end of its range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CMUpdateCommon;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class CMUpdateCommonTests : ContainerState
    {
        private UpdateTool LocalTool()
        {
            WriteUpdates(Folder, "3-1234", "3-1234[7-9].WibuCmRaU", "3-1234[3-5].WibuCmRaU", "3-1234[5-7].WibuCmRaU");
            var tool = new UpdateTool();
            tool.InitLocal(Folder);
            tool.ReadLocalUpdateFiles(Folder);
            return tool;
        }

        [Fact]
        public void LocalUpdateFilesOfConnectedContainers()
        {
            UpdateTool tool = LocalTool();
            // Count gives the two plugged-in containers, not the number of update files.
            Assert.Equal(2, tool.Count());
            UpdateTool.CMInfoStruct[] info = tool.GetInfo();
            // The containers file lists 3-77 first, yet 3-1234 is expected at index 0.
            Assert.Equal("3-1234", info[0].Serial);
            Assert.True(info[0].EllelorCM);
            Assert.Equal(5u, info[0].CurrFUC);
            // Counter 5 lies in [3-5], the first range that holds it, so the two files after it,
            // [5-7] and [7-9], are expected to be pending.
            Assert.Equal(2, info[0].AveliableUpdates);
        }

        [Fact]
        public void PendingUpdatesRules()
        {
            // From the first file whose range holds the counter, every valid file after it.
            WriteUpdates(Folder, "3-1234", "3-1234[3-5].WibuCmRaU", "3-1234[4-6].WibuCmRaU", "3-1234[9-11].WibuCmRaU");
            // A container without the firm code gets none, even with a list.
            WriteUpdates(Folder, "3-77", "3-77[0-2].WibuCmRaU");
            var tool = new UpdateTool();
            tool.InitLocal(Folder);
            tool.ReadLocalUpdateFiles(Folder);
            UpdateTool.CMInfoStruct[] info = tool.GetInfo();
            // Counter 5 lies in [3-5] and [4-6]; after the first of these come [4-6] and [9-11],
            // which gives 2, although [9-11] does not start at 6.
            Assert.Equal(2, info[0].AveliableUpdates);
            Assert.Equal("3-77", info[1].Serial);
            // 3-77 has only firm code 5000, so EllelorCM is false and its list for [0-2] gives no
            // pending update.
            Assert.False(info[1].EllelorCM);
            Assert.Equal(0, info[1].AveliableUpdates);

            // No container plugged in.
            File.Delete(Containers);
            // With the containers file gone the stub reports no box, so a new InitLocal drops the
            // containers read before.
            tool.InitLocal(Folder);
            Assert.Equal(0, tool.Count());
        }

        [Fact]
        public void PlayUpdateRunsPendingFilesInOrder()
        {
            UpdateTool tool = LocalTool();
            // Plays both pending files of container 0 in turn: [5-7] sets the counter to 7, then
            // [7-9] sets it to 9.
            tool.PlayUpdate(0);
            UpdateTool.CMInfoStruct info = tool.GetInfo()[0];
            Assert.Equal(9u, info.CurrFUC);
            Assert.Equal(0, info.AveliableUpdates);
            // The stub writes each executed update back to the containers file, so the new counter
            // shows on disk.
            Assert.Contains("3-1234 101818=9", File.ReadAllLines(Containers));
        }

        [Fact]
        public void RaUPackageIsExtractedToItsFolder()
        {
            string zipFile = Path.Combine(Folder, "package.zip");
            using (var zip = new ZipFile())
            {
                // This entry's name climbs out of the extraction folder; the test expects it not
                // to land among that folder's files.
                zip.AddEntry("../outside.txt", "no");
                zip.AddEntry("3-1234.xml", "list");
                zip.Save(zipFile);
            }
            string extracted;
            // The extraction folder comes back through the out parameter, and only the files
            // directly inside it are checked.
            new UpdateTool().ReadRaUPakage(zipFile, out extracted);
            Assert.Equal("list", File.ReadAllText(Path.Combine(extracted, "3-1234.xml")));
            Assert.Equal(new[] { "3-1234.xml" }, Directory.GetFiles(extracted).Select(Path.GetFileName));
        }

        [Fact]
        public void NewConnectedContainerIsNoticed()
        {
            UpdateTool tool = LocalTool();
            // Right after InitLocal the plugged-in containers match those read, and true is
            // expected; once 3-9 is appended to the containers file, false is expected.
            Assert.True(tool.CheckNewConnectedCM());
            File.AppendAllText(Containers, "3-9 101818=1\n");
            Assert.False(tool.CheckNewConnectedCM());
        }

        [Fact]
        public void CleanUpRemovesListsAndTheirFiles()
        {
            UpdateTool tool = LocalTool();
            File.WriteAllText(Path.Combine(Folder, "other.txt"), "");
            // CleanUp is expected to delete the list 3-1234.xml and the three update files, but to
            // leave an unrelated file in the same folder.
            tool.CleanUp();
            Assert.Equal(new[] { "other.txt" }, Directory.GetFiles(Folder).Select(Path.GetFileName));
        }

        [Fact]
        public void CodeMeterRuntimeVersion()
        {
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WIBU-SYSTEMS\CodeMeter";
            var tool = new UpdateTool();
            Registry.SetValue(key, "RuntimeVersion", "4.50.906.502");
            Assert.False(tool.CheckCMRuntimeInstalled());
            Registry.SetValue(key, "RuntimeVersion", "6.90");
            Assert.True(tool.CheckCMRuntimeInstalled());
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WIBU-SYSTEMS");
            Assert.False(tool.CheckCMRuntimeInstalled());
        }

        [Fact]
        public void CheckVersionOfLocalInfoFile()
        {
            string file = Path.Combine(Folder, "info.xml");
            var serializer = new XmlSerializer(typeof(DownloadInfo));
            using (var writer = new StreamWriter(file))
                serializer.Serialize(writer, new DownloadInfo(2, "Please update the tool"));
            string message;
            // Version 2 in the info file is expected to fail the check and pass its message on; an
            // empty DownloadInfo element passes with an empty message.
            Assert.False(new UpdateTool().CheckVersion(file, out message));
            Assert.Equal("Please update the tool", message);
            File.WriteAllText(file, "<DownloadInfo />");
            Assert.True(new UpdateTool().CheckVersion(file, out message));
            Assert.Equal("", message);
        }

        [Fact]
        public void Helpers()
        {
            var info = new CMUpdateFileInfo("3-1234[5-7].WibuCmRaU", "AB", false);
            // The serial is the part before the bracket, and the start and end counters are inside
            // it; UpdateFileName gives the name back unchanged.
            Assert.Equal("3-1234", info.Serial);
            Assert.Equal(new[] { 5, 7 }, new[] { info.StartFUC, info.EndFUC });
            Assert.Equal("3-1234[5-7].WibuCmRaU", info.UpdateFileName);
            // A bracket with a single counter is not a valid update-file name.
            Assert.False(CMUpdateFileInfo.CheckFilename("3-1234[5].WibuCmRaU"));
            // The folder name is the serial, a hyphen and 32 upper-case hex digits.
            Assert.Matches("^3-1234-[0-9A-F]{32}$", CMFtpFolder.MakeCMFolderName("3-1234"));

            string file = Path.Combine(Folder, "a.txt");
            File.WriteAllText(file, "content");
            // Compare accepts the upper-case form of the file's MD5, although GetMD5 gives lower
            // case; changing the last digit makes it fail.
            Assert.True(CheckSum.Compare(file, "9A0364B9E99BB480DD25E1F0284C8555"));
            Assert.False(CheckSum.Compare(file, "9A0364B9E99BB480DD25E1F0284C8556"));
        }
    }
}
