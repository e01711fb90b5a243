using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using CMUpdateCommon;
using DotNETAllgemein;
using Microsoft.Win32;
using OnlineUpdate;
using Xunit;

// The tests share the registry, the product's data folder, the temp folder and the display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Puts the product's state back before and after each test: no marker, wait-time or language
    /// file, update mode WinService, a client OS; Zeichenprogramm.exe (version 34, revision 100)
    /// beside the program.
    /// </summary>
    public abstract class ProductState : IDisposable
    {
        protected static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        protected static string Marker { get { return Path.Combine(CInstWrapper.getDataPath(), Constants.strUpdateMarkerFileName); } }
        protected static string UbsFile { get { return Path.Combine(BaseDir, Constants.UbsFileName); } }
        protected const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        protected ProductState()
        {
            File.Copy(typeof(ProductState).Assembly.Location, Path.Combine(BaseDir, Constants.ZeichenprogrammName), true);
            Reset();
        }

        public void Dispose()
        {
            Reset();
        }

        private static void Reset()
        {
            File.Delete(Marker);
            File.Delete(UbsFile);
            File.Delete(Path.Combine(BaseDir, "betamarker"));
            Tools.LoescheUpdateWarteZeit();
            Tools.SetRegValue(UpdateMode.WinService);
            Registry.SetValue(CurrentVersionKey, "InstallationType", "Client");
        }

        /// <summary>
        /// A copy of sleep named as the program, so that it runs under that name.
        /// </summary>
        protected static Process RunProgram(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", path, true);
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return Process.Start(path, "60");
        }

        protected static void Stop(Process p)
        {
            p.Kill();
            p.WaitForExit();
        }
    }

    public abstract class ContainerState : IDisposable
    {
        /// <summary>
        /// Plugged in: 3-1234 with counter 5 for the firm code, 3-77 without it.
        /// </summary>
        protected readonly string Containers = Path.GetTempFileName();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected ContainerState()
        {
            File.WriteAllLines(Containers, new[] { "3-77 5000=2", "3-1234 101818=5" });
            Environment.SetEnvironmentVariable("CODEMETER_STANDIN", Containers);
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CODEMETER_STANDIN", null);
        }

        /// <summary>
        /// Writes the container's list file and an update file for each name, which sets the
        /// container's counter to the end of its range.
        /// </summary>
        protected static void WriteUpdates(string folder, string serial, params string[] names)
        {
            var list = new List<CMUpdateFileInfo>();
            foreach (string name in names)
            {
                var info = new CMUpdateFileInfo(name, "", false);
                list.Add(info);
                File.WriteAllText(Path.Combine(folder, name), serial + " 101818=" + info.EndFUC);
            }
            using (var writer = new StreamWriter(Path.Combine(folder, serial + ".xml")))
                new XmlSerializer(typeof(List<CMUpdateFileInfo>)).Serialize(writer, list);
        }
    }

    /// <summary>
    /// The update-server stand-in, started once for the test run on a folder of its own.
    /// </summary>
    public static class UpdateServer
    {
        private static readonly Lazy<string> root = new Lazy<string>(Start);

        /// <summary>
        /// The folder served as https://updates.example/.
        /// </summary>
        public static string Root { get { return root.Value; } }

        private static string Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "update-server-www");
            Directory.CreateDirectory(dir);
            string top = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(top, "stubs/update-server/start.sh")))
                top = Path.GetDirectoryName(top);
            Process start = Process.Start("bash", "\"" + Path.Combine(top, "stubs/update-server/start.sh") + "\" \"" + dir + "\"");
            start.WaitForExit();
            Assert.Equal(0, start.ExitCode);
            return dir;
        }
    }

    /// <summary>
    /// Answers the dialogs and message boxes that a call opens on this thread.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Runs the call while a timer hands each modal window that opens to answer; returns
        /// "caption|text" of each.
        /// </summary>
        public static List<string> Answer(Action call, Action<Form> answer)
        {
            var seen = new List<Form>();
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !seen.Contains(f)).ToArray())
                    {
                        seen.Add(f);
                        texts.Add(f.Text + "|" + Body(f));
                        answer(f);
                    }
                };
                timer.Start();
                call();
            }
            return texts;
        }

        private static string Body(Form f)
        {
            // Mono's MessageBox keeps its text in this field.
            FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(f) : f.Controls["labelText"].Text;
        }

        public static void Press(Form f, string button)
        {
            f.Controls.OfType<Button>().First(b => b.Text == button || b.Name == button).PerformClick();
        }

        /// <summary>
        /// Picks an option of AskForInstallDlg2 and presses its OK button.
        /// </summary>
        public static void Choose(Form f, int option)
        {
            ((ComboBox)f.Controls["comboOption"]).SelectedIndex = option;
            Press(f, "btnOK");
        }
    }
}
