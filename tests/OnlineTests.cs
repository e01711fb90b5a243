/*
 * Tests the downloads of Tools and UpdateTool against the update-server stub, which serves
 * UpdateServer.Root and is started once for the test run. Files put under that folder show up on
 * the server: onlineupdate holds the program-update files, and cmlicenseupdate/dongles holds the
 * licence updates. There, info.xml carries the tool version, and each container has a folder named
 * by CMFtpFolder.MakeCMFolderName that holds a zip of its list and update files.
 */
using System;
using System.IO;
using System.Net;
using CMUpdateCommon;
using Ionic.Zip;
using OnlineUpdate;
using Xunit;

namespace Tests
{
    public class OnlineTests : ContainerState
    {
        private static string Dongles
        {
            // Creates the folder on each access, so tests can write into it without setting it up;
            // an existing folder is left as it is.
            get { return Directory.CreateDirectory(Path.Combine(UpdateServer.Root, "cmlicenseupdate", "dongles")).FullName; }
        }

        [Fact]
        public void DownloadFileChecksTheServerCertificate()
        {
            Directory.CreateDirectory(Path.Combine(UpdateServer.Root, "onlineupdate"));
            File.WriteAllText(Path.Combine(UpdateServer.Root, "onlineupdate", Tools.UpdateFileNameRelease()), "release");
            string local = Path.Combine(Folder, "download.xml");
            Tools.DownloadFile(Constants.UriUpdateFileRelease, local);
            Assert.Equal("release", File.ReadAllText(local));

            // The same file, asked for under the name localhost, is expected to fail the
            // certificate check with TrustFailure.
            var e = Assert.Throws<WebException>(() => Tools.DownloadFile(new Uri("https://localhost/onlineupdate/" + Tools.UpdateFileNameRelease()), local));
            Assert.Equal(WebExceptionStatus.TrustFailure, e.Status);
        }

        [Fact]
        public void CheckInternetAndDownloadVersion()
        {
            string info = Path.Combine(Dongles, "info.xml");
            File.Delete(info);
            var tool = new UpdateTool();
            string message;
            // Without info.xml on the server both checks are expected to fail, so CheckInternet
            // depends on that file being reachable.
            Assert.False(tool.CheckInternet());
            Assert.False(tool.CheckDownloadVersion(out message));

            File.WriteAllText(info, "<DownloadInfo><Version>1</Version></DownloadInfo>");
            Assert.True(tool.CheckInternet());
            Assert.True(tool.CheckDownloadVersion(out message));
            File.WriteAllText(info, "<DownloadInfo><Version>2</Version><Message>New tool</Message></DownloadInfo>");
            // Version 1 passes; version 2 fails and hands back the file's message.
            Assert.False(tool.CheckDownloadVersion(out message));
            Assert.Equal("New tool", message);

            string local = Path.Combine(Folder, "info.xml");
            tool.DownloadFile(UpdateTool.myBaseUri + "info.xml", local);
            Assert.Equal(File.ReadAllText(info), File.ReadAllText(local));
        }

        [Fact]
        public void InitInternetFetchesEachContainersUpdates()
        {
            WriteUpdates(Folder, "3-1234", "3-1234[5-7].WibuCmRaU", "3-1234[7-9].WibuCmRaU");
            string serverFolder = Path.Combine(Dongles, CMFtpFolder.MakeCMFolderName("3-1234"));
            Directory.CreateDirectory(serverFolder);
            using (var zip = new ZipFile())
            {
                // The zip holds the list 3-1234.xml and both update files, which InitInternet is
                // expected to fetch and read for the plugged-in 3-1234.
                zip.AddDirectory(Folder);
                zip.Save(Path.Combine(serverFolder, "3-1234.zip"));
            }

            var tool = new UpdateTool();
            tool.InitInternet();
            // Counter 5 with [5-7] and [7-9] gives two pending files, and playing them leaves the
            // counter at 9.
            Assert.Equal(2, tool.GetInfo()[0].AveliableUpdates);
            tool.PlayUpdate(0);
            Assert.Equal(9u, tool.GetInfo()[0].CurrFUC);
            tool.CleanUp();
            // CleanUp is expected to remove the list that InitInternet unpacked into the temp
            // folder.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "3-1234.xml")));
        }
    }
}
