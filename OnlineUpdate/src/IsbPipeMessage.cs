using System;

namespace OnlineUpdate
{
  /// <summary>
  /// Both ends of the pipe read these numeric values, so existing numbers must stay fixed and new
  /// members need new numbers.
  /// </summary>
  public enum MsgType
  {
    None = 0,
    RequestForUpdate = 1,          // from Update-Server to Update-Tool
    ResponseUpdatAvailable = 2,    // from Update-Tool to Update-Server
    ResponseUpdatAvailableInitialMessage = 3,    // from Update-Tool to Update-Server
    ResponseUpdatNotAvailable = 4, // from Update-Tool to Update-Server
    CommandStartUpdate = 5,        // from Update-Server to Update-Tool
  }

  public enum IsbProgram
  {
    None = 0,
    IsbCadFullPackage = 1,
    IsbView = 2,
  }

  public enum UpdateType
  {
    None = 0,
    ExternalRelease = 1,
    ExternalBeta = 2,
    InternalTest = 3,
  }

  public enum UpdateMode  // Updatemodus
  {
    WinService = 0,  // Update with onlineupdate as windowsdienst
    NoUpdate = 1,    // No Update allowed
  }

  /// <summary>
  /// Both ends serialize this type, so renaming, retyping or removing its public fields can break
  /// messages between service and tool.
  /// </summary>
  [Serializable]
  public class IsbPipeMessage
  {
    public IsbProgram _clientProg = IsbProgram.None;
    public MsgType _type = MsgType.None;

    /// <summary>
    /// These stay 0 when the two-argument constructor is used.
    /// </summary>
    public int _version = 0;
    public int _revision = 0;

    public IsbPipeMessage()
    {
      // Standardkonstruktor
    }

    public IsbPipeMessage(IsbProgram prog, MsgType type)
    {
      _clientProg = prog;
      _type = type;
    }

    public IsbPipeMessage(IsbProgram prog, MsgType type, int version, int revision)
    {
      _clientProg = prog;
      _type = type;
      _version = version;
      _revision = revision;
    }
    /// <summary>
    /// Version and revision are left out of this text.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + " " + _clientProg.ToString() + " " + _type.ToString();
    }
  }
}
