using System;
using System.Net;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// A client of the gateway: the address it comes from, the code it pays with, and what the
/// gateway server last said about it.
/// </summary>
public class Client
{
    public enum LoginMode
    {
        Code
    }

    public Client(IPAddress ak_Ip, string as_Code)
    {
        Ip = ak_Ip;
        Code = as_Code;
        Browser = HttpContext.Current.Request.Browser.Browser;
    }

    public IPAddress Ip { get; private set; }
    public string Code { get; set; }
    public HttpSessionState Session { get; set; }
    public string Browser { get; private set; }
    public bool Detached { get; set; }
    public string Message { get; set; }
    public double Credit { get; private set; }

    public string Mac
    {
        get { return Global.SiteCafe.Server[Ip.ToString()]; }
    }

    public TimeSpan TimeLeft
    {
        get { return TimeSpan.FromSeconds(Math.Floor(Math.Max(Credit, 0) / Global.PerHour * 3600)); }
    }

    public bool IsSCClientConnected()
    {
        if (Global.SiteCafe.Server.IsConnected())
            return true;
        Message = Global.SiteCafe.Server.LoadErrorString((int)k_SCClient.r_Error.NOT_CONNECTED);
        return false;
    }

    /// <summary>
    /// Logs the client in at the gateway server with its code and returns the server's result
    /// (k_SCClient.r_Error); Message tells a failure.
    /// </summary>
    public int VerifyExt()
    {
        int i_Result = Global.SiteCafe.Server.LoginCode(Code, Ip.ToString());
        if (i_Result == (int)k_SCClient.r_Error.SUCCESS)
            Ping();
        else
            Message = Global.SiteCafe.Server.LoadErrorString(i_Result);
        return i_Result;
    }

    public bool Verify(LoginMode ae_Mode)
    {
        return VerifyExt() == (int)k_SCClient.r_Error.SUCCESS;
    }

    /// <summary>
    /// Takes the credit that the gateway server has left for the client.
    /// </summary>
    public void Ping()
    {
        Credit = Global.SiteCafe.Server.CurrentCredit(Ip.ToString());
    }
}
