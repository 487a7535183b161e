/*
 * Job script languages; JavaScript and Powershell alias JScript and PowerShell.
 */
namespace SiteKiosk.Remote.Client.Jobs
{
    public enum Language
    {
        JScript,
        VisualBasic,
        CSharp,
        PowerShell,
        JavaScript = JScript,
        Powershell = PowerShell
    }
}
