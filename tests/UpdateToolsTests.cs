/*
 * Tests the program-update side of the OnlineUpdate library: file names, the update info file, the
 * update mode in the registry, the marker and wait-time files, the check whether a downloaded
 * revision may be installed, and the dialogs that offer it. ProductState resets that state around
 * each test and puts a copy of the test assembly under the main program's name, so the installed
 * program counts as version 34, revision 100. Handle plays the service's end of the named pipe,
 * and Ui.Answer answers each dialog that a call opens, so the real dialogs run without a user.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NamedPipeWrapper;
using OnlineUpdate;
using Xunit;

namespace Tests
{
    public class UpdateToolsTests : ProductState
    {
        /// <summary>
        /// The download folder in the temp directory; DownloadedUpdate puts its setup file here,
        /// and Available writes the info file beside it.
        /// </summary>
        private static string TempFolder { get { return Path.Combine(Path.GetTempPath(), Constants.TempFolderName); } }
        private static string InfoFile { get { return Path.Combine(TempFolder, Constants.LocalUpdateFile); } }

        /// <summary>
        /// A new folder named by a GUID on each call, so tests don't share files.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void AssertNear(DateTime expected, DateTime actual)
        {
            // Five seconds either way allow for the time between the call that stores a time and
            // this check.
            Assert.InRange((actual - expected).TotalSeconds, -5, 5);
        }

        [Fact]
        public void UpdateFileNamesAndAddresses()
        {
            // All three names carry 34, the version of the program copy that ProductState places
            // beside the test.
            Assert.Equal("isbcad34sale.xml", Tools.UpdateFileNameRelease());
            Assert.Equal("isbcad34sale_beta.xml", Tools.UpdateFileNameBeta());
            Assert.Equal("isbcad34sale_test.xml", Tools.UpdateFileNameTest());
            Assert.Equal("https://www.updates.example/onlineupdate/isbcad34sale_beta.xml", Constants.UriUpdateFileBeta.ToString());
            Assert.False(Tools.IsBeta());
            // A file named betamarker beside the program switches to beta; ProductState deletes it
            // again after the test.
            File.WriteAllText(Path.Combine(BaseDir, "betamarker"), "");
            Assert.True(Tools.IsBeta());
            Assert.False(Tools.IsHomeLan());
        }

        [Fact]
        public void UpdateInfoFileIsWrittenAndRead()
        {
            string file = Path.Combine(NewFolder(), "info.xml");
            var ui = new UpdateInfo { Version = 34, Revision = 7, ForceBackstep = true };
            ui.SetupFileList.Add(new UpdateInfo.SetupFileInfo("setup.exe", "abc", 3));
            // The object goes in by ref; the read-back is checked down to the setup file's
            // checksum.
            Assert.True(Tools.WriteUpdateInfo(file, ref ui));
            UpdateInfo read;
            Assert.True(Tools.ReadUpdateInfoWithMutex(file, out read));
            Assert.Equal(7, read.Revision);
            Assert.Equal("abc", read.SetupFileList.Single().CheckSum);
            read.Revision = 8;
            Assert.True(Tools.WriteUpdateInfoWithMutex(file, ref read));
            Assert.True(Tools.ReadUpdateInfo(file, out read));
            Assert.Equal(8, read.Revision);
            // A missing file gives false rather than throwing.
            Assert.False(Tools.ReadUpdateInfo(file + ".missing", out read));

            // A file that can't be read leaves the mutex free for another process (here a thread).
            File.WriteAllText(file, "<UpdateInfo>");
            // If the failed read kept the mutex, the other thread's write would wait on it and
            // Join would not return, because a mutex belongs to the thread that took it.
            Assert.False(Tools.ReadUpdateInfoWithMutex(file, out read));
            bool written = false;
            var other = new Thread(() => written = Tools.WriteUpdateInfoWithMutex(file, ref ui));
            other.Start();
            other.Join();
            Assert.True(written);
        }

        /// <summary>
        /// A downloaded update, ready to install, with one good setup file.
        /// </summary>
        private static UpdateInfo DownloadedUpdate(int version, int revision)
        {
            Directory.CreateDirectory(TempFolder);
            string setup = Path.Combine(TempFolder, "setup.exe");
            File.WriteAllText(setup, "setup");
            // The download is ready, and its install time lies one hour ahead, so UpdateAvailable
            // reports a wait time.
            var ui = new UpdateInfo { Version = version, Revision = revision, ReadyToInstall = true, InstallWaitUntil = DateTime.Now.AddHours(1) };
            // The sum is stored in upper case although GetMD5 gives lower case; the size 5 matches
            // the five characters written.
            ui.SetupFileList.Add(new UpdateInfo.SetupFileInfo("setup.exe", CheckSum.GetMD5(setup).ToUpper(), 5));
            return ui;
        }

        private static bool Available(UpdateInfo ui, out int revision, out bool waitTime, out string backstepMessage)
        {
            int version;
            string localFile;
            // Writes the info to InfoFile, the file UpdateAvailable reads and then reports back as
            // localFile.
            Assert.True(Tools.WriteUpdateInfo(InfoFile, ref ui));
            bool available = Tools.UpdateAvailable(out version, out revision, out localFile, out waitTime, out backstepMessage);
            Assert.Equal(InfoFile, localFile);
            // The version comes back as 34 only when an update is available, and as 0 otherwise.
            Assert.Equal(available ? 34 : 0, version);
            return available;
        }

        [Fact]
        public void UpdateAvailableForNewerRevision()
        {
            int revision;
            bool waitTime;
            string backstep;
            // Revision 101 is newer than the installed 100, and the install time lies ahead, so a
            // wait time is reported with no step-back message.
            Assert.True(Available(DownloadedUpdate(34, 101), out revision, out waitTime, out backstep));
            Assert.Equal(101, revision);
            Assert.True(waitTime);
            Assert.Equal("", backstep);
        }

        [Fact]
        public void UpdateAvailableRules()
        {
            int revision;
            bool waitTime;
            string backstep;
            // The installed revision 100, another version or a download not ready: nothing to install.
            Assert.False(Available(DownloadedUpdate(34, 100), out revision, out waitTime, out backstep));
            // Version 35 differs from the installed 34 and is rejected even with a newer revision.
            Assert.False(Available(DownloadedUpdate(35, 101), out revision, out waitTime, out backstep));
            UpdateInfo notReady = DownloadedUpdate(34, 101);
            notReady.ReadyToInstall = false;
            Assert.False(Available(notReady, out revision, out waitTime, out backstep));

            // A forced step back to an older revision brings its message.
            UpdateInfo back = DownloadedUpdate(34, 90);
            back.ForceBackstep = true;
            back.ForceBackstepMessage = "back";
            back.InstallWaitUntil = DateTime.Now.AddHours(-1);
            // Revision 90 is older than 100 yet is accepted because of ForceBackstep; an install
            // time one hour past gives no wait time.
            Assert.True(Available(back, out revision, out waitTime, out backstep));
            Assert.Equal(90, revision);
            Assert.False(waitTime);
            Assert.Equal("back", backstep);

            // A bad setup file marks the download not ready.
            UpdateInfo bad = DownloadedUpdate(34, 101);
            bad.SetupFileList[0].CheckSum = "0123";
            // The stored sum no longer matches setup.exe, so the check fails, and, as the read
            // below shows, the info file is rewritten with ReadyToInstall false.
            Assert.False(Available(bad, out revision, out waitTime, out backstep));
            UpdateInfo read;
            Assert.True(Tools.ReadUpdateInfo(InfoFile, out read));
            Assert.False(read.ReadyToInstall);
        }

        [Fact]
        public void CheckSetupFilesChecksEachFileAndItsSum()
        {
            string dir = NewFolder();
            string file = Path.Combine(dir, "a.msi");
            File.WriteAllText(file, "content");
            // GetMD5 gives lower-case hex.
            Assert.Equal("9a0364b9e99bb480dd25e1f0284c8555", CheckSum.GetMD5(file));
            var list = new List<UpdateInfo.SetupFileInfo> { new UpdateInfo.SetupFileInfo("a.msi", "9A0364B9E99BB480DD25E1F0284C8555", 7) };
            // The list's sum in upper case still matches, so the comparison ignores case.
            Assert.True(Tools.CheckSetupFiles(list, dir));
            list[0].CheckSum = "9a0364b9e99bb480dd25e1f0284c8556";
            // One wrong digit makes the whole list fail.
            Assert.False(Tools.CheckSetupFiles(list, dir));
            list[0] = new UpdateInfo.SetupFileInfo("b.msi", "9a0364b9e99bb480dd25e1f0284c8555", 7);
            // A listed file that is not in the folder also fails.
            Assert.False(Tools.CheckSetupFiles(list, dir));
        }

        [Fact]
        public void CopyUpdaterFilesCopiesWithNormalAttributes()
        {
            string source = NewFolder(), destination = NewFolder();
            // UpdaterFiles is private, so it is read by reflection; if the field is renamed,
            // GetField gives null and the test throws here.
            var names = (string[])typeof(Tools).GetField("UpdaterFiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (string name in names)
            {
                File.WriteAllText(Path.Combine(source, name), name);
                // The read-only sources show that the copies do not keep that attribute.
                File.SetAttributes(Path.Combine(source, name), FileAttributes.ReadOnly);
            }
            Tools.CopyUpdaterFiles(source, destination);
            foreach (string name in names)
            {
                Assert.Equal(name, File.ReadAllText(Path.Combine(destination, name)));
                Assert.Equal(FileAttributes.Normal, File.GetAttributes(Path.Combine(destination, name)));
            }
        }

        [Fact]
        public void UpdateModeInRegistry()
        {
            // NoUpdate is written and read back, then the mode is set back to WinService through
            // the int setter.
            Tools.SetRegValue(UpdateMode.NoUpdate);
            Assert.Equal(UpdateMode.NoUpdate, Tools.GetRegValue());
            Assert.True(Tools.SetValueToRegistry((int)UpdateMode.WinService));
            int value = -1;
            Assert.True(Tools.GetValueFromRegistry(ref value));
            // WinService is stored as 0.
            Assert.Equal(0, value);
            Assert.Equal(UpdateMode.WinService, Tools.GetRegValue());
        }

        [Fact]
        public void MarkerAndWaitTimeFiles()
        {
            int version, revision;
            // ProductState has deleted the marker, so the first read fails.
            Assert.False(Tools.LeseUpdateMarkerDatei(Marker, out version, out revision));
            Tools.SchreibeUpdateMarkerDatei(Marker, 34, 101);
            Assert.True(Tools.LeseUpdateMarkerDatei(Marker, out version, out revision));
            Assert.Equal(new[] { 34, 101 }, new[] { version, revision });

            Tools.SchreibeUpdateWarteZeit(3);
            // Three hours are stored as a point in time about three hours from now.
            AssertNear(DateTime.Now.AddHours(3), Tools.LeseUpdateWarteZeit());
            Tools.LoescheUpdateWarteZeit();
            // After the delete, the wait time reads as about now.
            AssertNear(DateTime.Now, Tools.LeseUpdateWarteZeit());
        }

        /// <summary>
        /// What one HandleServerMessage call did: the message type the service got, the out flag,
        /// whether the form was closed, and the dialog texts in order.
        /// </summary>
        private class Handled
        {
            public MsgType Pushed;
            public bool NoP10Start;
            public bool FormClosed;
            public List<string> Shown;
        }

        /// <summary>
        /// The service's "update available" message for revision 101, handled by a program with a
        /// form and a pipe to the service; a pipe server stands for the service.
        /// </summary>
        private static Handled Handle(Action<Form> answer, int revision = 101)
        {
            // Set by the service thread to the one message it accepts.
            IsbPipeMessage received = null;
            var service = new Thread(() =>
            {
                // The server takes a single connection, so one message ends the thread.
                using (var pipe = new NamedPipeServerStream(Constants.strServerPipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    received = (IsbPipeMessage)new BinaryFormatter().Deserialize(pipe);
                }
            });
            service.Start();
            var handled = new Handled();
            var form = new Form();
            // The form goes to HandleServerMessage, which may close it; FormClosed records whether
            // it did.
            form.Show();
            var client = new NamedPipeClient<IsbPipeMessage>(Constants.strServerPipeName);
            // Revision 101 of version 34, one above the installed revision 100, unless the caller
            // passes another revision.
            var message = new IsbPipeMessage(IsbProgram.IsbCadFullPackage, MsgType.ResponseUpdatAvailableInitialMessage, 34, revision);
            // The client goes in by ref, and the out flag is written straight into handled.
            handled.Shown = Ui.Answer(() => Tools.HandleServerMessage(form, ref client, form, message, out handled.NoP10Start), answer);
            // Read before the Dispose below, which would make it true in every case.
            handled.FormClosed = form.IsDisposed;
            form.Dispose();
            if (!handled.NoP10Start)
            {
                // Nothing was pushed: an empty message ends the service thread.
                new NamedPipeClient<IsbPipeMessage>(Constants.strServerPipeName).PushMessage(new IsbPipeMessage());
            }
            service.Join();
            // With no push from the handler, this is the empty message's type, which the tests
            // expect to be MsgType.None.
            handled.Pushed = received._type;
            return handled;
        }

        [Fact]
        public void HandleServerMessageInstallNow()
        {
            // Option 0 of AskForInstallDlg2 installs now.
            Handled handled = Handle(f => Ui.Choose(f, 0));
            Assert.Contains("Revision 101 zur Installation bereit", handled.Shown.Single());
            // Installing now is expected to send CommandStartUpdate to the service, set the out
            // flag, close the form and write the marker with revision 101.
            Assert.Equal(MsgType.CommandStartUpdate, handled.Pushed);
            Assert.True(handled.NoP10Start);
            Assert.True(handled.FormClosed);
            int version, revision;
            Assert.True(Tools.LeseUpdateMarkerDatei(Marker, out version, out revision));
            Assert.Equal(101, revision);
        }

        [Fact]
        public void HandleServerMessageWithNoUpdateModeDoesNothing()
        {
            Tools.SetRegValue(UpdateMode.NoUpdate);
            // With NoUpdate no dialog is expected; the answer only counts if one opens anyway.
            Handled handled = Handle(f => f.Close());
            Assert.Empty(handled.Shown);
            Assert.Equal(MsgType.None, handled.Pushed);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void HandleServerMessageOnServerOsGivesNoticeAndWaits()
        {
            // Server Core starts with Server, so the call runs as on a server OS.
            Registry.SetValue(CurrentVersionKey, "InstallationType", "Server Core");
            Handled handled = Handle(f => Ui.Press(f, "OK"));
            Assert.Contains("Server-Betriebssystemen manuell", handled.Shown.Single());
            Assert.Equal(MsgType.None, handled.Pushed);
            // The wait is expected to last exactly until the coming midnight, today plus 24 hours.
            Assert.Equal(DateTime.Today.AddHours(24), Tools.LeseUpdateWarteZeit());
        }

        [Fact]
        public void HandleServerMessageLaterWaitsUntilNewRevision()
        {
            // Option 3 asks again in about a day; nothing is sent, the form stays open and the out
            // flag stays false.
            Handled handled = Handle(f => Ui.Choose(f, 3));
            Assert.Equal(MsgType.None, handled.Pushed);
            Assert.False(handled.NoP10Start);
            Assert.False(handled.FormClosed);
            AssertNear(DateTime.Now.AddDays(1), Tools.LeseUpdateWarteZeit());

            // The same revision waits; a new one clears the wait time and asks again.
            Assert.Empty(Handle(f => Ui.Choose(f, 1)).Shown);
            Assert.Single(Handle(f => Ui.Choose(f, 1), 102).Shown);
            // Option 1 for revision 102 postpones by about one hour.
            AssertNear(DateTime.Now.AddHours(1), Tools.LeseUpdateWarteZeit());
        }

        [Fact]
        public void HandleServerMessageWhileMDTsRunsPostpones()
        {
            // A copy of sleep named MDTs, which MDTsExistsAndRuns finds by process name.
            Process mdts = RunProgram("MDTs");
            try
            {
                Assert.Empty(Handle(f => f.Close()).Shown);
                // While it runs, no dialog opens and the wait is set to exactly today plus 28
                // days.
                Assert.Equal(DateTime.Today.AddDays(28), Tools.LeseUpdateWarteZeit());
            }
            finally
            {
                Stop(mdts);
            }
        }

        [Fact]
        public void HandleServerMessageWithOtherInstanceGivesNotice()
        {
            // A second process under the main program's name, without extension, as
            // ProductProcesses searches for it.
            Process other = RunProgram("Zeichenprogramm");
            try
            {
                // The answer chooses install in the offer dialog and confirms any other box; the
                // notice about further instances is expected last, and nothing reaches the
                // service.
                Handled handled = Handle(f => { if (f is AskForInstallDlg2) Ui.Choose(f, 0); else Ui.Press(f, "OK"); });
                Assert.Contains("weitere Instanzen", handled.Shown.Last());
                Assert.Equal(MsgType.None, handled.Pushed);
                Assert.False(handled.NoP10Start);
            }
            finally
            {
                Stop(other);
            }
        }

        [Fact]
        public void AskForInstallDlg2TextsAndWaitTime()
        {
            // Entry 18 is expected to label the OK button and entry 20 the first option; entries
            // not in the file keep their German text, as option 5 shows.
            File.WriteAllLines(UbsFile, new[] { "!18!Yes", "!20!Install now" }, Encoding.UTF8);
            var dlg = new AskForInstallDlg2("text", "caption");
            List<string> options = null;
            string ok = null;
            Ui.Answer(() => dlg.ShowDialog(), f =>
            {
                options = ((ComboBox)f.Controls["comboOption"]).Items.Cast<string>().ToList();
                ok = f.Controls["btnOK"].Text;
                // Option 2 is expected to set m_bWarten and postpone by about three hours.
                Ui.Choose(f, 2);
            });
            Assert.Equal("Yes", ok);
            Assert.Equal("Install now", options[0]);
            Assert.Equal("Frühestens in 7 Tagen erneut fragen", options[5]);
            Assert.True(dlg.m_bWarten);
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            AssertNear(DateTime.Now.AddHours(3), Tools.LeseUpdateWarteZeit());
        }

        [Fact]
        public void OfferUpdateInstallationWhenUpToDate()
        {
            // A marker for revision 100, the installed one, gives the up-to-date message.
            Tools.SchreibeUpdateMarkerDatei(Marker, 34, 100);
            List<string> shown = Ui.Answer(Tools.OfferUpdateInstallation, f => Ui.Press(f, "OK"));
            Assert.Contains("aktuellen Stand", shown.Single());
        }

        [Fact]
        public void OfferUpdateInstallationWhileProgramRuns()
        {
            Tools.SchreibeUpdateMarkerDatei(Marker, 34, 101);
            // With an update to 101 marked, a running program stops the offer, and a message asks
            // to close all programs.
            Process other = RunProgram("Zeichenprogramm");
            try
            {
                List<string> shown = Ui.Answer(Tools.OfferUpdateInstallation, f => Ui.Press(f, "OK"));
                Assert.Contains("beenden Sie bitte alle -isb cad- Programme", shown.Single());
            }
            finally
            {
                Stop(other);
            }
        }

        [Fact]
        public void OfferUpdateInstallationYesStartsLauncher()
        {
            string started = Path.Combine(NewFolder(), "started");
            string launcher = Path.Combine(BaseDir, Constants.LauncherName);
            // A shell script in place of the launcher touches a file, so its start can be seen.
            File.WriteAllText(launcher, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x \"" + launcher + "\"").WaitForExit();
            Tools.SchreibeUpdateMarkerDatei(Marker, 34, 101);
            // A wait of five hours, which pressing Yes is expected to clear.
            Tools.SchreibeUpdateWarteZeit(5);

            List<string> shown = Ui.Answer(Tools.OfferUpdateInstallation, f => Ui.Press(f, "Yes"));
            Assert.Contains("Soll die Aktualisierung jetzt installiert werden?", shown.Single());
            AssertNear(DateTime.Now, Tools.LeseUpdateWarteZeit());
            // The launcher runs apart from this process; wait up to 50 × 100 ms = 5 s for its
            // file.
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        [Fact]
        public void CloseFormThreadSafeFromAnotherThread()
        {
            var form = new Form();
            form.Show();
            var other = new Thread(() => Tools.CloseFormThreadSafe(form));
            other.Start();
            // This thread created the form, so it pumps the form's messages while the other
            // thread's call runs, for up to 100 × 50 ms = 5 s, and stops early once that thread
            // ends.
            for (int i = 0; i < 100 && other.IsAlive; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void MyLogWritesLineByLine()
        {
            string file = Path.Combine(NewFolder(), "update.log");
            var log = new MyLog(file);
            log.Add("one");
            log.Add("two");
            // The log is read before CloseLog, while it may still hold the file, so the reader
            // allows read and write sharing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string[] lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Each Add writes its own line, which ends in ": " and the text.
                Assert.EndsWith(": one", lines[0]);
                Assert.EndsWith(": two", lines[1]);
            }
            log.CloseLog();
            // A folder below a file can't be created; Add and CloseLog are expected not to throw.
            var broken = new MyLog(Path.Combine(file, "no", "folder.log"));
            broken.Add("nothing");
            broken.CloseLog();
        }

        [Fact]
        public void IsbPipeMessageCrossesAsBinary()
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new IsbPipeMessage(IsbProgram.IsbView, MsgType.ResponseUpdatAvailable, 34, 5));
            stream.Position = 0;
            var message = (IsbPipeMessage)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(5, message._revision);
            // ToString gives the type's full name, the program and the message type, but not
            // version or revision.
            Assert.Equal("OnlineUpdate.IsbPipeMessage IsbView ResponseUpdatAvailable", message.ToString());
        }
    }
}
