/*
 * Holds four settable values for one application behind IApplicationInfo: an executable, a unique
 * name, the ScrSvrForUsage flag and an e_ApplicationState, each a plain property over a private
 * field.
 */
namespace Dralevio.Longinus.Client.Application
{
  public class k_ApplicationInfo : IApplicationInfo
  {
    private string ms_Executable;
    private string ms_UniqueName;
    private bool mb_ScrSvrForUsage;
    private e_ApplicationState me_State;

    /// <summary>
    /// The constructor assigns through the properties and checks nothing, so null or empty strings
    /// are stored exactly as passed in.
    /// </summary>
    public k_ApplicationInfo(string as_Executable,
                  string as_UniqueName,
                  bool ab_ScrSvrForUsage,
                  e_ApplicationState ae_State)
    {
      Executable = as_Executable;
      UniqueName = as_UniqueName;
      ScrSvrForUsage = ab_ScrSvrForUsage;
      State = ae_State;
    }

    public string Executable
    {
      get { return ms_Executable; }
      set { ms_Executable = value; }
    }

    public string UniqueName
    {
      get { return ms_UniqueName; }
      set { ms_UniqueName = value; }
    }

    public bool ScrSvrForUsage
    {
      get { return mb_ScrSvrForUsage; }
      set { mb_ScrSvrForUsage = value; }
    }

    public e_ApplicationState State
    {
      get { return me_State; }
      set { me_State = value; }
    }
  }
}
