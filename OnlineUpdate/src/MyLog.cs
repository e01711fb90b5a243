/*
 * Writes timestamped lines to one log file opened by OpenLog or the constructor and closed by
 * CloseLog; every method catches and discards exceptions, so if opening fails, later Add and
 * CloseLog calls silently do nothing.
 */
using System;
using System.IO;

namespace OnlineUpdate
{
  public class MyLog
  {
    #region private
    private StreamWriter m_MyLog;
    #endregion

    #region public
    public MyLog()
    {
      // Standardkonstruktor
    }

    public MyLog(string LogFileName)
    {
      // Konstruktor mit Logdateinamen
      try { OpenLog(LogFileName); }
      catch (Exception) { }
    }

    public void OpenLog(string LogFileName)
    {
      // Logdatei öffnen
      try
      {
        // Passing false truncates any existing file instead of appending to it.
        m_MyLog = new StreamWriter(LogFileName, false); // nicht anhängen
      }
      catch (Exception) { }
    }

    public void CloseLog()
    {
      // Logdatei schliessen
      try
      {
        m_MyLog.Close(); m_MyLog.Dispose();
      }
      catch (Exception) { }
    }

    public void Add(string s)
    {
      // Zeile in Logdatei schreiben, Buffer anschliessend entleeren
      try
      {
        m_MyLog.WriteLine(DateTime.Now.ToString() + ": " + s);
        // Flushing after each line puts every entry on disk even if CloseLog is never called.
        m_MyLog.Flush();
      }
      catch (Exception) { }
    }
    #endregion
  }

}
