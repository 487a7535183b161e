/// <summary>
/// A master page class that adds no members or behaviour of its own.
/// </summary>
public class MasterPages_LorsatroMasterPage : System.Web.UI.MasterPage
{
}
