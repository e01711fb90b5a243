/*
 * Supplies static helpers around the update cycle. UpdateAvailable decides whether a downloaded
 * update may be installed by comparing its UpdateInfo with the drawing program's file version and
 * verifying setup-file checksums. The XML is read and written under a named mutex, the update mode
 * is kept in the registry, and downloads use a custom certificate callback. Two small data-folder
 * files work together: the marker holds the last announced version and revision, and the wait-time
 * file holds the earliest time to prompt again. HandleServerMessage uses both to decide between a
 * notice, the AskForInstallDlg2 prompt or a start command over the pipe. OfferUpdateInstallation
 * is the manual path, driven only by the marker file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using DotNETAllgemein;
using Microsoft.Win32;
using NamedPipeWrapper;
using UbsUtils;
using OSHelperUtils;


namespace OnlineUpdate
{
    public static class Tools
    {
        public static bool IsHomeLan()
        {
            // True only when the machine's domain name, lowercased, equals the fixed string.
            return "corp.example" == IPGlobalProperties.GetIPGlobalProperties().DomainName.ToLower();
        }

        public static bool IsBeta()
        {
            // Only the presence of the file matters; its content is never read.
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "betamarker"));
        }

        //-------------------------------------------------------------
        //  Name:   UpdateFileNameTest()
        //  Returns:    UpdateInfo-File name for Test versions
        //-------------------------------------------------------------
        public static string UpdateFileNameTest()
        {
            return UpdateFileName(UpdateType.InternalTest);
        }
        //-------------------------------------------------------------
        //  Name:   UpdateFileNameRelease()
        //  Returns:    UpdateInfo-File name for Release versions
        //-------------------------------------------------------------
        public static string UpdateFileNameRelease()
        {
            return UpdateFileName(UpdateType.ExternalRelease);
        }
        //-------------------------------------------------------------
        //  Name:   UpdateFileNameBeta()
        //  Returns:    UpdateInfo-File name for Beta versions
        //-------------------------------------------------------------
        public static string UpdateFileNameBeta()
        {
            return UpdateFileName(UpdateType.ExternalBeta);
        }

        /// <summary>
        /// Release gets no suffix, beta gets "_Beta" and test gets "_Test". Any other value also
        /// gets no suffix. The whole name is lowercased, so the beta name ends in "_beta.xml".
        /// </summary>
        private static string UpdateFileName(UpdateType TestMarker)
        {
            string Suffix = string.Empty;
            switch (TestMarker)
            {
                case UpdateType.ExternalRelease:
                    Suffix = string.Empty;
                    break;

                case UpdateType.ExternalBeta:
                    Suffix = "_Beta";
                    break;

                case UpdateType.InternalTest:
                    Suffix = "_Test";
                    break;
            }

            string FileName = "isbcad" + 34.ToString() + "Sale" + Suffix + ".xml";

            return FileName.ToLower();
        }


        //-------------------------------------------------------------
        //  Name:   UpdateAvailable
        //  Checks the availability of a valid update of isbcad.
        //  Returns:    true if there is a update, otherwise false
        //  Outputs (only in case of an update):
        //      version     - new Update version-number
        //      revision    - new Update revision-number
        //      localInfoFile   - on local Computer updatable isbcad-Dateien with information
        //-------------------------------------------------------------
        public static bool UpdateAvailable(out int nVer, out int nRev, out string strLocalInfoFile, out bool bWaitTime, out string strForceBackstepMessage)
        {
            // Every output is set first, so callers get defined values on each false return.
            nVer = 0;
            nRev = 0;
            strForceBackstepMessage = string.Empty;
            strLocalInfoFile = string.Empty;
            bWaitTime = false;
            UpdateInfo ui;
            // The installed version comes from the drawing program's file version: FileMajorPart
            // is compared with ui.Version and FilePrivatePart with ui.Revision.
            FileVersionInfo ZeichenInfo = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.ZeichenprogrammName));

            String strTempPath = Path.Combine(Path.GetTempPath(), Constants.TempFolderName);
            strLocalInfoFile = Path.Combine(strTempPath, Constants.LocalUpdateFile);

            // Requires a successful read under the mutex, a completed download, the same major
            // version, and either a higher revision or ForceBackstep with a lower one. For
            // example, with installed 5.x.x.120, Revision 125 qualifies, while Revision 118
            // qualifies only with ForceBackstep. The mutex is not awaited, so if another process
            // holds it, the result is false.
            if (ReadUpdateInfoWithMutex(strLocalInfoFile, out ui) && ui.ReadyToInstall
                && ZeichenInfo.FileMajorPart == ui.Version
                && (ZeichenInfo.FilePrivatePart < ui.Revision || (ui.ForceBackstep && ZeichenInfo.FilePrivatePart > ui.Revision)))
            {
                // Vorhandene Datei Prüfsummen prüfen.
                if (CheckSetupFiles(ui.SetupFileList, strTempPath) == false)
                {
                    // Marking the info not ready and saving it makes later calls stop at the
                    // ReadyToInstall test instead of hashing the files again.
                    ui.ReadyToInstall = false;
                    WriteUpdateInfoWithMutex(strLocalInfoFile, ref ui);
                    return false;
                }

                // Update Wait Time    
                bWaitTime = (ui.InstallWaitUntil - DateTime.Now).TotalMinutes > 0;

                nVer = ui.Version;
                nRev = ui.Revision;
                // Only the backstep branch above gets here, because an equal revision fails the
                // test. The message is therefore passed on only for a downgrade.
                if (ZeichenInfo.FilePrivatePart >= ui.Revision)
                {
                    strForceBackstepMessage = ui.ForceBackstepMessage;
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// The files CopyUpdaterFiles copies. Each one must exist in the source, otherwise
        /// File.Copy throws and the files copied before it remain.
        /// </summary>
        private static string[] UpdaterFiles = new string[]
        {
            Constants.UpdaterName,
            "UpdateTools.dll",
            "UbsUtils.dll",
            "Ionic.Zip.dll",
            "DotNETAllgemein40.dll",
            "isbConst.dll",
            "CSInst.dll",
            "UnicodeFileUtils.dll",
            "isbSprache.dll",
            "isbSpracheUBS.dll",
            "isbControlTools.dll",
            Constants.UbsFileName
        };

        public static void CopyUpdaterFiles(string SourcePath, string DestinationPath)
        {
            foreach (var f in UpdaterFiles)
            {
                string spath = Path.Combine(SourcePath, f);
                string dpath = Path.Combine(DestinationPath, f);
                File.Copy(spath, dpath, true);
                // Resets attributes such as read-only on the copy, so a later overwrite succeeds.
                File.SetAttributes(dpath, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// WaitOne(0) does not block. If the mutex is held elsewhere, this returns false and ui is
        /// a fresh default instance, so ui is never null.
        /// </summary>
        public static bool ReadUpdateInfoWithMutex(string FileName, out UpdateInfo ui)
        {
            bool bRet = false;
            Mutex UpdMutex = null;
            ui = new UpdateInfo();
            try
            {
                UpdMutex = new Mutex(false, Constants.strMutexNameUpdateInfo);

                if (UpdMutex.WaitOne(0))
                {
                    bRet = true;
                    // If deserialization throws, the catch releases the owned mutex and returns
                    // false, and ui keeps its default instance.
                    ui = UpdateInfo.DeserializeMe(FileName);
                    UpdMutex.ReleaseMutex();
                }
            }
            catch (System.Exception)
            {
                if (bRet)
                {
                    UpdMutex.ReleaseMutex();
                }
                bRet = false;
            }
            finally
            {
                if (UpdMutex != null)
                {
                    // Close frees the handle only. Ownership was already released above.
                    UpdMutex.Close();
                }
            }
            return bRet;
        }
        /// <summary>
        /// Uses the same non-blocking locking as the read. If the mutex is busy, nothing is written
        /// and the result is false.
        /// </summary>
        public static bool WriteUpdateInfoWithMutex(string FileName, ref UpdateInfo ui)
        {
            bool bRet = false;
            Mutex UpdMutex = null;
            try
            {
                UpdMutex = new Mutex(false, Constants.strMutexNameUpdateInfo);

                if (UpdMutex.WaitOne(0))
                {
                    bRet = true;
                    ui.SerializeMe(FileName);
                    UpdMutex.ReleaseMutex();
                }
            }
            catch (Exception)
            {
                if (bRet)
                {
                    UpdMutex.ReleaseMutex();
                }
                bRet = false;
            }
            finally
            {
                if (UpdMutex != null)
                {
                    UpdMutex.Close();
                }
            }
            return bRet;
        }

        /// <summary>
        /// Unlocked variants. On failure, ui is a default instance and the result is false.
        /// </summary>
        public static bool ReadUpdateInfo(string FileName, out UpdateInfo ui)
        {
            ui = new UpdateInfo();
            try
            {
                ui = UpdateInfo.DeserializeMe(FileName);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool WriteUpdateInfo(string FileName, ref UpdateInfo ui)
        {
            try
            {
                ui.SerializeMe(FileName);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public static void SetRegValue(UpdateMode val)
        {
            // Registry.SetValue uses the process's default registry view and creates the key if it
            // is missing, whereas the two helpers below open the 64-bit view explicitly.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ellelor Programmsysteme GmbH\isbcad", Constants.RegKeyName, (int)val);
            return;
        }

        public static UpdateMode GetRegValue()
        {
            int ret = 0;

            // A missing value or any read error yields UpdateMode.WinService.
            if (GetValueFromRegistry(ref ret))
            {
                return (UpdateMode)ret;
            }
            return UpdateMode.WinService;
        }

        /// <summary>
        /// Any failure returns false, including a missing product key, where OpenSubKey gives null.
        /// The key is never created here.
        /// </summary>
        public static bool SetValueToRegistry(int value)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var productKey = baseKey.OpenSubKey(@"SOFTWARE\Ellelor Programmsysteme GmbH\isbcad", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        productKey.SetValue(Constants.RegKeyName, value);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// On false, value keeps what the caller passed. Convert.ToInt32 accepts a DWORD or a
        /// numeric string.
        /// </summary>
        public static bool GetValueFromRegistry(ref int value)
        {
            try
            {
                object val = null;

                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var productKey = baseKey.OpenSubKey(@"SOFTWARE\Ellelor Programmsysteme GmbH\isbcad", RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        val = productKey.GetValue(Constants.RegKeyName);
                    }
                }
                if (val != null)
                {
                    value = Convert.ToInt32(val);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DownloadFile(Uri u, string pathname)
        {
            using (WebClient c = new WebClient())
            {
                c.Headers.Add(HttpRequestHeader.UserAgent, "Other");
                c.Headers.Add(HttpRequestHeader.Accept, "application/pdf");
                // ServicePointManager holds a process-wide callback, so this validation also
                // applies to every later HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                c.DownloadFile(u, pathname);
            }
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string subject = "";
            DateTime expirationDate = new DateTime();
            bool allIsValid = true;  //this flag is set to false if something is wrong
            allIsValid = allIsValid && (sslPolicyErrors == SslPolicyErrors.None);
            if (!allIsValid) return false;

            // Splits the subject on commas and then on '='. If several CN parts occur, the last
            // one wins.
            var subjectInfo = certificate.Subject.Split(',').Select(x => new KeyValuePair<string, string>(x.Split('=')[0], x.Split('=')[1])).ToList();
            foreach (var item in subjectInfo)
            {
                if (item.Key == "CN") subject = item.Value;
            }

            allIsValid = allIsValid && subject.Length > 0; //the certificate must have a CN attribute
            if (!allIsValid) return false;
            var CN = subject.ToLower().IndexOf("updates.example");
            allIsValid = allIsValid && CN != -1; //the certificate must have a CN attribute containing the update host
            if (!allIsValid) return false;
            allIsValid = allIsValid && CN == (subject.Length - "updates.example".Length); //the certificate must have a CN attribute ending with the update host
            if (!allIsValid) return false;
            // The expiration string is in local time and is parsed with the current culture.
            allIsValid = allIsValid && DateTime.TryParse(certificate.GetExpirationDateString(), out expirationDate); //the certificate date most be correct
            if (!allIsValid) return false;
            allIsValid = allIsValid && DateTime.Now <= expirationDate; //the certificate date most be valid
            return allIsValid;
        }

        /// <summary>
        /// Stops at the first missing or mismatching file. An empty list returns true.
        /// </summary>
        public static bool CheckSetupFiles(List<UpdateInfo.SetupFileInfo> list, string path)
        {
            foreach (var setupfile in list)
            {
                string fn = Path.Combine(path, setupfile.Name);
                if (!File.Exists(fn))
                {
                    return false;
                }
                if (!CheckSum.Compare(fn, setupfile.CheckSum))
                {
                    return false;
                }
            }
            return true;
        }

        private delegate void CloseMethod(Form form);

        /// <summary>
        /// When called from a non-UI thread, this re-invokes itself on the form's thread through
        /// Invoke, which waits for completion. A disposed form is ignored.
        /// </summary>
        public static void CloseFormThreadSafe(Form form)
        {
            if (form.IsDisposed)
            {
                // Form already disposed.

            }
            else
            {
                if (form.InvokeRequired)
                {
                    CloseMethod d = new CloseMethod(CloseFormThreadSafe);
                    form.Invoke(d, new object[] { form });
                }
                else
                {
                    form.Close();
                }
            }
        }


        /// <summary>
        /// Expects two lines, version then revision. A missing file or a parse error returns false.
        /// If only the second line fails to parse, version keeps the first value.
        /// </summary>
        public static bool LeseUpdateMarkerDatei(string filepath, out int version, out int revision)
        {
            version = 0;
            revision = 0;

            try
            {
                if (File.Exists(filepath))
                {
                    using (StreamReader reader = new StreamReader(filepath, false))
                    {
                        version = int.Parse(reader.ReadLine());
                        revision = int.Parse(reader.ReadLine());

                        return true;
                    }
                }
                else
                {

                    return false;
                }
            }
            catch (Exception)
            {

                return false;
            }

        }

        public static void SchreibeUpdateMarkerDatei(string filepath, int version, int revision)
        {
            try
            {
                if (File.Exists(filepath))
                {
                    // The old file is removed before the two lines are written. Errors are
                    // swallowed, so callers cannot tell whether the write succeeded.
                    File.Delete(filepath);
                }

                using (StreamWriter writer = new StreamWriter(filepath, false))
                {
                    writer.WriteLine(version.ToString());
                    writer.WriteLine(revision.ToString());

                    writer.Close();
                }

            }
            catch (Exception)
            {


            }
        }


        public static void SchreibeUpdateWarteZeit(double addHours)
        {
            // Stores now plus the given hours. For example, 3 gives three hours from now.
            SchreibeUpdateWarteZeit(DateTime.Now.AddHours(addHours));
        }

        public static void SchreibeUpdateWarteZeit(DateTime time)
        {
            string path = CInstWrapper.getDataPath();
            string filepath = Path.Combine(path, Constants.strUpdateWaitTimeFileName);

            if (!File.Exists(filepath))
            {
                File.Delete(filepath);
            }

            using (StreamWriter writer = new StreamWriter(filepath, false))
            {
                // DateTime.ToString uses the current culture, which LeseUpdateWarteZeit's TryParse
                // also uses.
                writer.WriteLine(time.ToString());
                writer.Close();
            }
        }

        public static DateTime LeseUpdateWarteZeit()
        {
            string path = CInstWrapper.getDataPath();
            string filepath = Path.Combine(path, Constants.strUpdateWaitTimeFileName);

            // Returns now when the file is missing or unreadable. If TryParse fails, time becomes
            // DateTime.MinValue. In both cases, callers testing DateTime.Now >= result prompt at
            // once.
            DateTime time = DateTime.Now;

            try
            {
                if (File.Exists(filepath))
                {
                    using (StreamReader reader = new StreamReader(filepath, false))
                    {
                        DateTime.TryParse(reader.ReadLine(), out time);
                        reader.Close();
                    }
                }
            }
            catch (Exception)
            {


            }
            return time;
        }

        /// <summary>
        /// Without the file, the next check sees no wait time and prompts immediately.
        /// </summary>
        public static void LoescheUpdateWarteZeit()
        {
            string path = CInstWrapper.getDataPath();
            string filepath = Path.Combine(path, Constants.strUpdateWaitTimeFileName);

            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// noP10Start becomes true only after the start command is pushed and the form is closed.
        /// Nothing happens when the registry mode is NoUpdate.
        /// </summary>
        public static void HandleServerMessage(IWin32Window window, ref NamedPipeClient<IsbPipeMessage> pipeClient, Form myForm, IsbPipeMessage message, out bool noP10Start)
        {
            int OldVersion;
            int OldRevision;

            UbsSupport ubsobj = new UbsSupport();

            ubsobj.LoadUBS(Constants.UbsFileName);

            noP10Start = false;

            if (GetRegValue() == UpdateMode.NoUpdate)
            {
                return;
            }
            switch (message._type)
            {

                case MsgType.ResponseUpdatAvailableInitialMessage:

                    // Exceptions anywhere in this branch are swallowed, so a failure silently ends
                    // the handling.
                    try
                    {
                        // A different announced version or revision drops an earlier postponement,
                        // so a new revision prompts at once. Without a marker, the wait time is
                        // kept. The marker is then overwritten with the announced values.
                        if (LeseUpdateMarkerDatei(Path.Combine(CInstWrapper.getDataPath(), Constants.strUpdateMarkerFileName), out OldVersion, out OldRevision))
                        {
                            if (message._version != OldVersion || message._revision != OldRevision)
                            {
                                LoescheUpdateWarteZeit();
                            }
                        }

                        SchreibeUpdateMarkerDatei(Path.Combine(CInstWrapper.getDataPath(), Constants.strUpdateMarkerFileName), message._version, message._revision);

                        DateTime updateTime = LeseUpdateWarteZeit();

                        // Server systems only get a notice, at most once a day. Today plus 24
                        // hours is the next midnight, so a notice at 15:00 is repeated no earlier
                        // than 00:00 the next day.
                        if (OSVersionHelper.IsWindowsServer)
                        {
                            if (DateTime.Now >= updateTime)
                            {
                                Tools.SchreibeUpdateWarteZeit(DateTime.Today.AddHours(24));

                                MessageBox.Show(ubsobj.UBSS("!8!Auf unserem Server steht eine Aktualisierung auf die Revision") + " " + message._revision.ToString() + " " + ubsobj.UBSS("!9!bereit.") + "\n\n" + ubsobj.UBSS("!33!Aktualisierungen müssen auf Server-Betriebssystemen manuell herunter geladen und installiert werden. Bitte informieren Sie Ihren System-Administrator!"),
                                    ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                            }
                        }
                        else
                        {
                            if (DateTime.Now >= updateTime)
                            {
                                // When MDTs.MDTsExistsAndRuns is true, the prompt is postponed 28
                                // days from today's midnight without asking.
                                if (MDTs.MDTsExistsAndRuns())
                                {
                                    Tools.SchreibeUpdateWarteZeit(DateTime.Today.AddDays(28));
                                }
                                else
                                {
                                    AskForInstallDlg2 dlg = new AskForInstallDlg2(ubsobj.UBSS("!2!Es steht eine neue Aktualisierung auf die Revision") + " " + message._revision.ToString() + " " + ubsobj.UBSS("!3!zur Installation bereit.") + " " + ubsobj.UBSS("!4!Soll die Aktualisierung jetzt installiert werden?"),
                                    ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"));

                                    dlg.ShowDialog(window);
                                    // Only install-now continues. A postponement was already
                                    // stored by the dialog, and Cancel leaves the stored wait time
                                    // as it was.
                                    if (dlg.DialogResult == DialogResult.OK && !dlg.m_bWarten)
                                    {
                                        // Before starting, other running instances and a Remote
                                        // Desktop session each block the installation with a
                                        // message.
                                        if (CSInst.Installation.LaeuftNochIrgendEtwas())
                                        {
                                            MessageBox.Show(window, ubsobj.UBSS("!37!Zur Zeit werden weitere Instanzen von -isb cad- Programmen ausgeführt. Die Aktualisierung kann nicht gestartet werden."),
                                                ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Asterisk);
                                        }
                                        else
                                        if (SystemInformation.TerminalServerSession)
                                        {
                                            MessageBox.Show(window, ubsobj.UBSS("!34!Die Automatische Aktualisierung kann nicht in einer Remote-Desktop (Terminal-Server) Sitzung gestartet werden.") + "\n\n" + ubsobj.UBSS("!35!Bitte laden Sie die Aktualisierung auf die Revision") + " " + message._revision.ToString() + " " + ubsobj.UBSS("!36!von unserer Webseite herunter und installieren diese manuell. Zur Installation sind Administrator-Rechte notwendig."),
                                                ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Asterisk);
                                        }
                                        else
                                        {
                                            // Sends the start command to the server over the pipe,
                                            // then closes the caller's form and tells the caller
                                            // through noP10Start.
                                            IsbPipeMessage msg = new IsbPipeMessage(IsbProgram.IsbCadFullPackage, MsgType.CommandStartUpdate);
                                            pipeClient.PushMessage(msg);
                                            noP10Start = true;
                                            CloseFormThreadSafe(myForm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                // These message types need no handling here.
                case MsgType.ResponseUpdatAvailable:
                    break;

                case MsgType.ResponseUpdatNotAvailable:
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Manual path. It clears any postponement, compares the marker file with the installed
        /// drawing program and offers to start the launcher. ProcessID is switched to CONTROL for
        /// the duration and restored at the end.
        /// </summary>
        public static void OfferUpdateInstallation()
        {
            int version = 0;
            int revision = 0;

            UbsSupport ubsobj = new UbsSupport();
            CSInst.Pfade.CALLERID pID = CSInst.Pfade.ProcessID;

            CSInst.Pfade.ProcessID = CSInst.Pfade.CALLERID.CONTROL;

            ubsobj.LoadUBS(Constants.UbsFileName);

            LoescheUpdateWarteZeit();

            if (LeseUpdateMarkerDatei(Path.Combine(CInstWrapper.getDataPath(), Constants.strUpdateMarkerFileName), out version, out revision))
            {
                var ZeichenInfo = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.ZeichenprogrammName));
                // Only a newer revision of the same major version counts here; a backstep does
                // not. For example, installed 120 with marker 125 offers the update, while a
                // marker of 120 reports up to date.
                if (ZeichenInfo.FileMajorPart == version && ZeichenInfo.FilePrivatePart < revision)
                {
                    string text = ubsobj.UBSS("!2!Es steht eine neue Aktualisierung auf die Revision") + " " + revision.ToString() + " " + ubsobj.UBSS("!3!zur Installation bereit.") + "\n\n";

                    // While any program is running, the user only gets instructions and no
                    // installation is offered.
                    if (CInstWrapper.getEllelorIsRunning())
                    {
                        MessageBox.Show(text + ubsobj.UBSS("!6!Zur Installation der Aktualisierung beenden Sie bitte alle -isb cad- Programme und starten anschließend das Allgemeine Konstruktionsprogramm."),
                            ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        if (DialogResult.Yes == MessageBox.Show(text + ubsobj.UBSS("!7!Soll die Aktualisierung jetzt installiert werden?"),
                            ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                        {
                            // The launcher starts from the base directory, and this method does
                            // not wait for it.
                            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.LauncherName));
                        }
                    }
                }
                else
                {
                    // Same message as for a missing or unreadable marker file.
                    MessageBox.Show(ubsobj.UBSS("!12!Ihre Programmversion ist auf dem aktuellen Stand."),
                        ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                        MessageBoxButtons.OK);
                }
            }
            else
            {
                MessageBox.Show(ubsobj.UBSS("!12!Ihre Programmversion ist auf dem aktuellen Stand."),
                    ubsobj.UBSS("!1!-isb cad- Automatische Aktualisierung"),
                    MessageBoxButtons.OK);
            }

            CSInst.Pfade.ProcessID = pID;
        }
    }
}
