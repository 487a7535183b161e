using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml.Serialization;

/// <summary>
/// The gateway's settings, read once from App_Data/Config.xml.
/// </summary>
public class k_Config
{
    public static readonly k_Config Instance = Load();

    public bool CodeAccess, PayPalAccess, LoginAccess, ShowTermsOfUse, ShowLanguages;
    public string Title, CompanyLogo, FreeTOU, CurrencySign, Currency;
    public int Language;
    public List<string> FreeSites = new List<string>();

    /// <summary>
    /// How many ways in the login page offers.
    /// </summary>
    public int AccessCount
    {
        get { return (CodeAccess ? 1 : 0) + (PayPalAccess ? 1 : 0) + (LoginAccess ? 1 : 0); }
    }

    private static k_Config Load()
    {
        using (var k_File = File.OpenRead(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Config.xml")))
            return (k_Config)new XmlSerializer(typeof(k_Config)).Deserialize(k_File);
    }
}
