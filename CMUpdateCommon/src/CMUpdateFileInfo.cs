using System;
using System.IO;
using System.Linq;

namespace CMUpdateCommon
{
  /// <summary>
  /// Steuerdatei mit Informationen zu einem Updatefile
  /// </summary>
  [Serializable]
  public class CMUpdateFileInfo
  {
    /// <summary>
    /// BoxMask des Zielcontainers
    /// </summary>
    public ushort BoxMask;
    /// <summary>
    /// Seriennummer des Zielcontainers
    /// </summary>
    public UInt32 SerialNumber;
    /// <summary>
    /// Start FUC
    /// </summary>
    public int startFUC;
    /// <summary>
    /// End FUC
    /// </summary>
    public int endFUC;

    /// <summary>
    /// Constructor nur für Serialisierung erforderlich
    /// </summary>
    public CMUpdateFileInfo() { }

    /// <summary>
    /// Constructor from updatefile name
    /// </summary>
    /// <param name="fn">filename      CMUpdateFileInfo::ValidFileName set as return</param>
    /// <param name="cs">checksum      CMUpdateFileInfo::CheckSum as return</param>
    /// <param name="receipt">CmContainerReceipt needed      CMUpdateFileInfo::ReceiptNeeded as return</param>
    public CMUpdateFileInfo(string fn, string cs, bool receipt)
    {
      // The filename is parsed into BoxMask, SerialNumber and the FUC range; the checksum and
      // receipt flag are stored as given.
      ValidFilename = DismantleUpdateFileName(fn, out BoxMask, out SerialNumber, out startFUC, out endFUC);
      this.CheckSum = cs;
      ReceiptNeeded = receipt;
    }

    /// <summary>
    /// True, if filename is to a valid updatefile
    /// </summary>
    public bool ValidFilename = true;


    /// <summary>
    /// Read-only view of ValidFilename, which the XML serializer fills as a public field.
    /// </summary>
    public bool ValidFileName { get { return ValidFilename; } }

    /// <summary>
    /// Start FUC muss <StartFUC && <= EndFUC
    /// </summary>
    public int StartFUC { get { return startFUC; } }
    /// <summary>
    /// Start FUC muss <StartFUC && <= EndFUC
    /// </summary>
    public int EndFUC { get { return endFUC; } }

    /// <summary>
    /// Serial des Zielcontainers, Format muss BoxMask-SerialNumber sein
    /// </summary>
    public string Serial { get { return BoxMask.ToString() + "-" + SerialNumber.ToString(); } }

#region CmUpdateFile_Incoming/Outgoing Rueckschlüsse auf den Dateinamen der Updatedatei im *.zip
    /// <summary>
    /// Name der Updatedatei
    /// </summary>
    public string UpdateFileName { get { return Serial + "[" + StartFUC.ToString() + "-" + EndFUC.ToString() + "].WibuCmRaU"; } }
#endregion

    /// <summary>
    /// Cehcksum of file, definitiv MD5 (This is Overkill or Wasn't Enough)
    /// </summary>
    public string CheckSum;

    /// <summary>
    /// zeigt ob im OficialServerModus eine Containerreceipt benötigt wird
    /// </summary>
    public Boolean ReceiptNeeded = false; // No need for OficialServerModus

    /// <summary>
    /// Split the cmup filename into its parts
    /// </summary>
    /// <param name="BoxMask"></param>
    /// <param name="SerialNumber"></param>
    /// <param name="startFUC"></param>
    /// <param name="endFUC"></param>
    private static bool DismantleUpdateFileName(string filename, out ushort BoxMask, out UInt32 SerialNumber, out int startFUC, out int endFUC)
    {
      BoxMask = 0;
      SerialNumber = 0;
      startFUC = 0;
      endFUC = 0;

      // The extension is stripped first, so "3-1234[5-7].WibuCmRaU" splits on '[', '-' and ']'
      // into "3", "1234", "5", "7" and a trailing empty string, which makes five parts.
      filename = System.IO.Path.GetFileNameWithoutExtension(filename);

      string[] b = filename.Split('[', '-', ']');

      // Any other part count marks the name invalid and leaves all four outputs at zero.
      if (b.Length != 5)
      {
        return false;
      }

      // Non-numeric parts or values out of range, for example a BoxMask above 65535, mark the
      // name invalid as well.
      return UInt16.TryParse(b[0], out BoxMask) && UInt32.TryParse(b[1], out SerialNumber)
        && int.TryParse(b[2], out startFUC) && int.TryParse(b[3], out endFUC);
    }

    /// <summary>
    /// returns true if corresponding to a valid CmUp
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static bool CheckFilename(string filename)
    {
      ushort BoxMask;
      UInt32 SerialNumber;
      int startFUC;
      int endFUC;

      // Returns only the validity of the name; the parsed values are discarded.
      return DismantleUpdateFileName(filename, out BoxMask, out SerialNumber, out startFUC, out endFUC);
    }
  }
}
