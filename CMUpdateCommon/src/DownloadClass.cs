/*
 * Finds the attached CodeMeter containers, fetches per-container update packages and applies the
 * remote update files whose counter range matches each container's current firm update counter.
 * UpdateTool holds the container list and the base path: InitInternet downloads and unpacks each
 * container's zip into the temp folder and loads its XML list, while InitLocal followed by
 * ReadLocalUpdateFiles loads lists already on disk. Each ClsCodeMeter wraps one container, keeps
 * its update entries sorted by StartFUC, and picks the pending ones by comparing them with the
 * counter read through CmDemoCode. GetInfo and PlayUpdate only see containers collected by an Init
 * method.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;

namespace CMUpdateCommon
{ 
  public class ClsCodeMeter
  {
    /// <summary>
    /// Firm code GetCurrentFUC passes when reading the container's update counter.
    /// </summary>
    private const UInt32 FIRMCODE = 101818;
    private CodeMeter.CmBoxInfo m_currentBoxInfo;

    private List<CMUpdateFileInfo> m_CMUpdateListAll = new List<CMUpdateFileInfo>();

    /// <summary>
    /// Not reachable from outside, so instances must be created through the box-info constructor.
    /// </summary>
    private ClsCodeMeter()
    {
    }

    /// <summary>
    /// Deletes the update files of the list
    /// </summary>
    public void DeleteUpdateFiles(string basePath)
    {
      // Each entry's named file is deleted on its own; a failure on one file is swallowed so the
      // rest are still tried.
      foreach (CMUpdateFileInfo updateFileIfo in m_CMUpdateListAll)
      {
        string outPath = Path.Combine(basePath, updateFileIfo.UpdateFileName);
        try
        {
          if (File.Exists(outPath))
            File.Delete(outPath);
        }
        catch (Exception) { }
      }
    }

    public ClsCodeMeter(CodeMeter.CmBoxInfo currentBoxInfo)
    {
      m_currentBoxInfo = currentBoxInfo;
    }

    public string Folder
    {
      get
      {
        // Without box info both Folder and Serial are empty, so callers building paths or URIs get
        // an empty segment.
        if (m_currentBoxInfo == null)
        {
          return string.Empty;
        }
        // The serial plus a salted MD5 suffix from CMFtpFolder, which UpdateTool uses as the
        // download subfolder.
        return CMFtpFolder.MakeCMFolderName(Serial);
      }
    }

    public string Serial
    {
      get
      {
        if (m_currentBoxInfo == null)
        {
          return string.Empty;
        }
        // Same BoxMask-SerialNumber form as CMUpdateFileInfo.Serial and the listing string, e.g.
        // "3-1234".
        return m_currentBoxInfo.BoxMask.ToString() + "-" + m_currentBoxInfo.SerialNumber.ToString();
      }
    }

    public void ReadCMUpdateListFile(string InfoFile)
    {
      // The list is reset first, so a missing or malformed file leaves it empty and
      // GetAveliableUpdates then reports nothing pending.
      m_CMUpdateListAll = new List<CMUpdateFileInfo>();

      System.Xml.Serialization.XmlSerializer xslizer = new System.Xml.Serialization.XmlSerializer(typeof(List<CMUpdateFileInfo>));
      try
      {
        using (TextReader reader = new StreamReader(InfoFile))
        {
          m_CMUpdateListAll = (List<CMUpdateFileInfo>)xslizer.Deserialize(reader);
          reader.Close();
        }

        // CmUpdates nach StartFUC sortieren !!!
        m_CMUpdateListAll = m_CMUpdateListAll.OrderBy(cmu => cmu.StartFUC).ToList<CMUpdateFileInfo>();
      }
      catch (Exception) { }
    }

    public void ExtractUpdateFiles(string InfoFile, string basePath)
    {
      // Only loads the update list from the info file that UpdateTool has already extracted.
      ReadCMUpdateListFile(InfoFile);
    }

    /// <summary>
    /// Apply Updates
    /// </summary>
    /// <param name="pathBase"></param>
    public bool PlayAveliableUpdates(string pathBase)
    {
      List<CMUpdateFileInfo> CMUpdateListPending = new List<CMUpdateFileInfo>();
      // Nothing is applied, and false is returned, when the list is empty or no entry covers the
      // current counter.
      if (GetAveliableUpdates(out CMUpdateListPending) == false)
      {
        return false;
      }

      // Entries run in sorted StartFUC order, each through a new CmDemoCode; the return value
      // shows only that updates were pending.
      foreach (CMUpdateFileInfo updateFileIfo in CMUpdateListPending)
      {
        string outPath = Path.Combine(pathBase, updateFileIfo.UpdateFileName);
        CmDemo3x.CmDemoCode cm = new CmDemo3x.CmDemoCode();
        cm.ExecuteRemoteUpdateFile(outPath);
      }
      return true;
    }

    public bool CheckForAveliableUpdates(ref int Count)
    {
      List<CMUpdateFileInfo> CMUpdateListPending = new List<CMUpdateFileInfo>();
      bool b = GetAveliableUpdates(out CMUpdateListPending);
      // Count gets the pending number even when b is false, and in that case it is 0.
      Count = CMUpdateListPending.Count;
      return b;
    }

    private bool GetAveliableUpdates(out List<CMUpdateFileInfo> CMUpdateListPending)
    {
      bool Result = false;
      CMUpdateListPending = new List<CMUpdateFileInfo>();

      if (m_CMUpdateListAll.Count == 0)
      {
        return false;
      }

      // Read once, so every entry is compared against the same counter value.
      UInt32 currentFUC = GetCurrentFUC();

      foreach (CMUpdateFileInfo updateFileIfo in m_CMUpdateListAll)
      {
        if (updateFileIfo.ValidFileName == true)
        {
          // The first valid entry with StartFUC <= counter < EndFUC turns Result on, and it and
          // each later valid entry are queued; e.g. counter 5 with [3-5],[5-7],[7-9] queues [5-7]
          // and [7-9].
          if (currentFUC >= updateFileIfo.StartFUC && currentFUC < updateFileIfo.EndFUC)
          {
            Result = true;
          }
          if (Result == true)
          {
            CMUpdateListPending.Add(updateFileIfo);
          }
        }
      }
      return Result;
    }

    public UInt32 GetCurrentFUC()
    {
      UInt32 FUC = 0;
      CmDemo3x.CmDemoCode cm = new CmDemo3x.CmDemoCode();

      // Missing box info and a failed counter read both give 0, which IsEllelorCM reports as
      // false.
      if (m_currentBoxInfo == null)
      {
        return 0;
      }
      if (cm.GetFirmUpdateCounter(m_currentBoxInfo, FIRMCODE, out FUC))
      {
        return FUC;
      }
      return 0;
    }

    public bool IsEllelorCM()
    {
      // A real counter of 0 cannot be told apart from a failed read, so that container also counts
      // as false.
      return GetCurrentFUC() != 0;
    }
  }

  /// <summary>
  /// Updater base
  /// </summary>
  public class UpdateTool
  {
    /// <summary>
    /// Name of Upload Folder
    /// </summary>
    public const string myBaseUri = "https://updates.example/cmlicenseupdate/dongles/";

    /// <summary>
    /// Verion informations
    /// </summary>
    private UInt32 Version = 1;

    private string m_basePath = string.Empty;

    /// <summary>
    /// Containers from the last collection, sorted by serial; it stays null until an Init method
    /// runs, and the readers below return early on null.
    /// </summary>
    private ClsCodeMeter[] s_arrCM;

    /// <summary>
    /// Check existance of the cm-update-host by downloading the info file
    /// </summary>
    /// <returns></returns>
    public bool CheckInternet()
    {
      return CheckWebFolderConnection();
    }

    /// <summary>
    /// Download & Init CM's
    /// </summary>
    public void InitInternet()
    {
      m_basePath = System.IO.Path.GetTempPath();
      // On a first call the list is still null, so this cleanup does nothing; on later calls it
      // removes the files of the previously collected containers before collecting again.
      CleanUp(m_basePath);
      ColectConnectedCM();
      DownloadUpdateFiles(m_basePath);
    }

    /// <summary>
    /// Init local
    /// </summary>
    /// <param name="basePath"></param>
    public void InitLocal(string basePath)
    {
      m_basePath = basePath;
      ColectConnectedCM();
    }

    /// <summary>
    /// Sends one 32-byte ping with a one-second timeout; any exception, such as an unresolvable
    /// host, counts as unreachable.
    /// </summary>
    private bool CheckServerConnection(string host = "updates.example")
    {
      try
      {
        Ping pingSender = new Ping();

        byte[] buffer = new byte[32];
        int timeout = 1000;
        PingOptions options = new PingOptions();

        PingReply reply = pingSender.Send(host, timeout, buffer, options);

        return (reply.Status == IPStatus.Success);
      }
      catch (Exception)
      {
        // errors
        return false;
      }
    }

    private bool CheckWebFolderConnection()
    {
      // GetTempFileName creates an empty file, so the finally block deletes it whether or not the
      // download works.
      string localFile = System.IO.Path.GetTempFileName();
      try
      {
        // Success only means info.xml downloaded without an exception; its content is not read
        // here.
        OnlineUpdate.Tools.DownloadFile(new Uri(string.Format("{0}/{1}", myBaseUri, "info.xml")), localFile);
      }
      catch (Exception)
      {
        // errors
        return false;
      }
      finally
      {
        if (File.Exists(localFile))
        {
          File.Delete(localFile);
        }
      }
      return true;
    }

    /// <summary>
    /// Check wether it is desired version
    /// </summary>
    /// <param name="Message"></param>
    /// <returns></returns>
    public bool CheckDownloadVersion(out string Message)
    {
      bool Result = true;
      Message = string.Empty;
      string localFile = System.IO.Path.GetTempFileName();
      try
      {
        OnlineUpdate.Tools.DownloadFile(new Uri(string.Format("{0}/{1}", myBaseUri, "info.xml")), localFile);
        // A failed download or an unreadable file gives false with an empty Message; only a
        // version mismatch fills Message.
        Result = CheckVersion(localFile, out Message);
      }
      catch (Exception)
      {
        Result = false;
      }
      finally
      {
        if (File.Exists(localFile))
        {
          File.Delete(localFile);
        }
      }
      return Result;
    }
    /// <summary>
    /// Check Version 
    /// </summary>
    /// <param name="localFile"></param>
    /// <param name="Message"></param>
    /// <returns></returns>
    public bool CheckVersion(string localFile, out string Message)
    {
      bool Result = true;
      DownloadInfo info = new DownloadInfo();
      System.Xml.Serialization.XmlSerializer xslizer = new System.Xml.Serialization.XmlSerializer(typeof(DownloadInfo));
      Message = string.Empty;

      try
      {
        using (TextReader reader = new StreamReader(localFile))
        {
          info = (DownloadInfo)xslizer.Deserialize(reader);
          reader.Close();
        }
        // The server version must equal the built-in value exactly; higher and lower values are
        // both rejected, e.g. 2 gives false along with the server's message.
        if (Version != info.Version)
        {
          Message = info.Message;
          Result = false;
        }
      }
      catch (Exception)
      {
        Result = false;
      }
      return Result;
    }

    private void ColectConnectedCM()
    {
      s_arrCM = GetConnectedCM();
    }

    private ClsCodeMeter[] GetConnectedCM()
    {
      // Starts as an empty array, so a failed listing gives zero containers instead of null.
      ClsCodeMeter[] arrCM = new ClsCodeMeter[0];
      string serials = string.Empty;
      CodeMeter.CmBoxInfo[] currentBoxInfo = null;

      CmDemo3x.CmDemoCode cm = new CmDemo3x.CmDemoCode();
      // get all info to all boxes (Containers)
      cm.GetBoxListingLocal(out serials, out currentBoxInfo);

      if (currentBoxInfo != null)
      {
        arrCM = new ClsCodeMeter[currentBoxInfo.Length];
        for (int i = 0; i < currentBoxInfo.Length; i++)
        {
          arrCM[i] = new ClsCodeMeter(currentBoxInfo[i]);
        }
        // Sorting by serial string keeps the order repeatable, which the index-wise comparison in
        // CheckNewConnectedCM depends on.
        arrCM = arrCM.OrderBy(c => c.Serial).ToArray<ClsCodeMeter>();
      }
      return arrCM;
    }

    public bool CheckNewConnectedCM()
    {
      ClsCodeMeter[] arrCM = GetConnectedCM();

      // A missing stored list counts as unchanged, so true is returned before any comparison.
      if (arrCM == null || s_arrCM == null)
      {
        return true;
      }

      // True results only when the same serials sit in the same sorted positions; an added,
      // removed or swapped container gives false.
      if (arrCM.Length != s_arrCM.Length)
      {
        return false;
      }

      for (int i = 0; i < arrCM.Length; i++)
      {
        if (arrCM[i].Serial != s_arrCM[i].Serial)
        {
          return false;
        }
      }

      return true;
    }

    private void DownloadUpdateFiles(string basePath)
    {
      if (s_arrCM == null)
      {
        return;
      }

      foreach (ClsCodeMeter cm in s_arrCM)
      {
        // Only containers with a nonzero counter are downloaded; the zip path is the base URI, the
        // hashed Folder, then the serial plus ".zip".
        if (cm.IsEllelorCM())
        {
          string zipName = cm.Serial + ".zip";
          string myUri = myBaseUri + cm.Folder + "/" + zipName;
          string localPath = Path.Combine(basePath, zipName);

          DownloadFile(myUri, localPath);

          // Unpack us
          using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(localPath))
          {
            // Existing files are overwritten, so a repeated download replaces the earlier
            // extraction; ExtractEntries does the path checks.
            ExtractEntries(zip, basePath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
          }

          if (File.Exists(localPath))
          {
            File.Delete(localPath);
          }
          // The zip must contain <serial>.xml for the update list; without it the container just
          // has no pending updates.
          cm.ExtractUpdateFiles(Path.Combine(basePath, cm.Serial + ".xml"), m_basePath);
        }
      }
    }

    public void ReadRaUPakage(string ZIPFileName, out string ExtractPath)
    {
      // A fixed temp subfolder, removed recursively first so stale files from an earlier package
      // do not mix in.
      ExtractPath = Path.Combine(Path.GetTempPath(), "~galsaraRaUPakage~");
      if (Directory.Exists(ExtractPath))
        Directory.Delete(ExtractPath, true);

      System.IO.Directory.CreateDirectory(ExtractPath);

      ExtractZipFile(ZIPFileName, ExtractPath);
    }

    /// <summary>
    /// Entpackt eine Einzeldatei Zip mit MIME Typ *.currator
    /// </summary>
    /// <param name="ZIPFileName"></param>
    /// <param name="DestPath"></param>
    private void ExtractZipFile(string ZIPFileName, string DestPath)
    {
      // The initial empty ZipFile gives the finally block an object to dispose if opening the
      // named file throws.
      Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();

      try
      {
        zip = new Ionic.Zip.ZipFile(ZIPFileName);
        try
        {
          // With the Throw action, the first entry that already exists stops extraction, and the
          // catch hides it.
          ExtractEntries(zip, DestPath, Ionic.Zip.ExtractExistingFileAction.Throw);
        }
        catch (Exception)
        {
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        zip.Dispose();
      }
    }

    /// <summary>
    /// Extracts all entries of the zip whose target lies inside destPath
    /// </summary>
    private static void ExtractEntries(Ionic.Zip.ZipFile zip, string destPath, Ionic.Zip.ExtractExistingFileAction action)
    {
      string baseFull = Path.GetFullPath(destPath);
      // The trailing separator keeps the prefix test from matching a sibling, e.g. base "C:\tmp"
      // against "C:\tmp2\a".
      if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
        baseFull += Path.DirectorySeparatorChar;

      foreach (Ionic.Zip.ZipEntry entry in zip)
      {
        string target = Path.GetFullPath(Path.Combine(baseFull, entry.FileName));
        // Entries whose full path falls outside destPath, e.g. "../x.txt", are skipped silently
        // instead of extracted.
        if (!target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
          continue;
        entry.Extract(destPath, action);
      }
    }

    public void ReadLocalUpdateFiles(string basePath)
    {
      if (s_arrCM == null)
      {
        return;
      }

      foreach (ClsCodeMeter cm in s_arrCM)
      {
        // Only containers with a nonzero counter load their list from basePath; the others keep
        // their existing list.
        if (cm.IsEllelorCM())
        {
          string fileName = cm.Serial + ".xml";
          string infoFilePath = Path.Combine(basePath, fileName);
          cm.ReadCMUpdateListFile(infoFilePath);
        }
      }
    }


    public void CleanUp()
    {
      CleanUp(m_basePath);
    }

    public void CleanUp(string basePath)
    {
      if (s_arrCM == null)
      {
        return;
      }
      // Deletes each container's info XML and then each update file its loaded list names; an
      // error on the XML delete does not stop the update-file deletes.
      foreach (ClsCodeMeter cm in s_arrCM)
      {
        try
        {
          string fileName = cm.Serial + ".xml";
          string infoFilePath = Path.Combine(basePath, fileName);
          if (File.Exists(infoFilePath))
          {
            File.Delete(infoFilePath);
          }
        }
        catch (Exception) { }

        if (cm != null)
          cm.DeleteUpdateFiles(basePath);

      }
    }

    public int Count()
    {
      if (s_arrCM == null)
      {
        return 0;
      }
      return s_arrCM.Length;
    }
    // Für Grid
    public struct CMInfoStruct
    {
      public string Serial;
      public bool EllelorCM;
      public UInt32 CurrFUC;
      public int AveliableUpdates;
    }

    public CMInfoStruct[] GetInfo()
    {
      if (Count() == 0)
      {
        return new CMInfoStruct[0];
      }

      // Each row reads the counter three times, through IsEllelorCM, GetCurrentFUC and
      // CheckForAveliableUpdates.
      CMInfoStruct[] Info = new CMInfoStruct[Count()];
      for (int i = 0; i < s_arrCM.Length; i++)
      {
        Info[i].Serial = s_arrCM[i].Serial;
        Info[i].EllelorCM = s_arrCM[i].IsEllelorCM();
        Info[i].CurrFUC = s_arrCM[i].GetCurrentFUC();

        // The boolean result is dropped; only the pending count is written into the row.
        s_arrCM[i].CheckForAveliableUpdates(ref Info[i].AveliableUpdates);
      }
      return Info;
    }

    public void PlayUpdate(int Index)
    {
      if (s_arrCM == null)
      {
        return;
      }

      // Out-of-range indexes are ignored without notice; the index follows the same serial-sorted
      // order as GetInfo rows.
      if (Index < 0 || Index > s_arrCM.Length - 1)
      {
        return;
      }

      s_arrCM[Index].PlayAveliableUpdates(m_basePath);
    }

    /// <summary>
    /// System.Net Version
    /// </summary>
    /// <param name="myUri"></param>
    /// <param name="localPath"></param>
    public void DownloadFile(string myUri, string localPath)
    {
      WebClient wc = new WebClient();

      try
      {
        // Errors are swallowed, so a caller can only tell a failed download by checking for the
        // local file.
        wc.DownloadFile(myUri, localPath);
      }
      catch (Exception)
      {
      }
      finally
      {
        wc.Dispose();
      }
    }

    public bool CheckCMRuntimeInstalled()
    {
      // GetValue gives the "*" default when the value is absent and null when the key is absent;
      // both mean no runtime.
      string Ver = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WIBU-SYSTEMS\CodeMeter", "RuntimeVersion", "*");
      if (Ver == null || Ver == "*")
      {
        return false;
      }

      System.Version ver = new System.Version(Ver);
      if (ver < new System.Version(5, 0, 0, 0))
      {
        return false;
      }

      return true;
    }
  }
}
