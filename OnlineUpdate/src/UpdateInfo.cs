using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OnlineUpdate
{
    [Serializable()]
    public class UpdateInfo
    {
        [Serializable()]
        public class SplitFileInfo
        {
            public string Name = string.Empty;
            public string CheckSum = string.Empty;
            public long Size;

            public SplitFileInfo()
            {
            }

            public SplitFileInfo(string FileName_, string CheckSum_, long FileSize_)
            {
                this.Name = FileName_;
                this.CheckSum = CheckSum_;
                this.Size = FileSize_;
            }

        }

        [Serializable]
        public class SetupFileInfo : SplitFileInfo
        {
            public SetupFileInfo()
            {
            }

            public SetupFileInfo(string FileName_, string CheckSum_, long FileSize_)
                : base(FileName_, CheckSum_, FileSize_)
            {
            }
        }

        public string GUID = string.Empty;
        public int Version = 0;              //  current online available version number
        public int Revision = 0;             //  current online available patch number
        public int Region = 0;               //  Deutschland:    306
        public int Language = 0;             //  Deutsch:        1031
        public DateTime Date = DateTime.Now;             //  Date of upload
        public string Product = "-isb cad-";
        public string Title = string.Empty;
        public string Info = string.Empty;   //  Short release information
        public List<String> BugList = new List<string>();      //  List of bugs asfixed in current version
        public string Variation = string.Empty;
        public bool ForceBackstep = false;   //  in case of company changes, an older version should be installed
        public string ForceBackstepMessage = string.Empty;
        public DateTime InstallWaitUntil = DateTime.Now;   //  wait time until updated must be installed
        public bool ReadyToInstall = false;  //  False, wenn Download unvollständig!
        public string ZipFileName = string.Empty;
        public string SplitFileUri = string.Empty;
        public List<SplitFileInfo> SplitFileList = new List<SplitFileInfo>();
        public List<SetupFileInfo> SetupFileList = new List<SetupFileInfo>();

        public UpdateInfo()
        {
        }

        internal void SerializeMe(String strXmlFile)
        {
            // Einen XML-Serializer erzeugen.
            XmlSerializer ser = new XmlSerializer(typeof(UpdateInfo));
            // Die Textdatei erzeugen.
            using (TextWriter writer = new StreamWriter(strXmlFile))
            {
                // Den Inhalt serialisieren und in die Datei schreiben.
                ser.Serialize(writer, this);
                // Datei schließen.
                writer.Close();
            }
        }

        internal static UpdateInfo DeserializeMe(String strXmlFile)
        {
            // Einen XML-Serializer erzeugen.
            XmlSerializer ser = new XmlSerializer(typeof(UpdateInfo));
            // Die Textdatei zum Lesen öffnen.
            using (TextReader reader = new StreamReader(strXmlFile))
            {
                // Aus der Datei lesen und deserialisieren.
                UpdateInfo tmpClass = (UpdateInfo)ser.Deserialize(reader);
                // Datei schließen.
                reader.Close();
                return tmpClass;
            }
        }
    }
}
