using System.Collections.Generic;
using System.IO;
using System.Web;

public static class k_Tools
{
    private static Dictionary<string, string> mk_Strings;

    /// <summary>
    /// A text of the site's string table (App_Data/Strings.txt: language id, string id and text,
    /// tab-separated) in the current language, else in English, else the id itself.
    /// </summary>
    public static string LoadString(int ai_Id)
    {
        if (mk_Strings == null)
        {
            var k_Strings = new Dictionary<string, string>();
            foreach (string s_Line in File.ReadAllLines(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Strings.txt")))
            {
                string[] k_Columns = s_Line.Split('\t');
                if (k_Columns.Length == 3)
                    k_Strings[k_Columns[0] + ":" + k_Columns[1]] = k_Columns[2];
            }
            mk_Strings = k_Strings;
        }
        string s_Text;
        if (mk_Strings.TryGetValue(Global.SiteCafe.CurrentLanguage + ":" + ai_Id, out s_Text) || mk_Strings.TryGetValue("9:" + ai_Id, out s_Text))
            return s_Text;
        return ai_Id.ToString();
    }
}
