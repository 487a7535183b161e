using System;
using System.Resources;

namespace cct900
{
    /// <summary>
    /// Reads the driver's UI strings and icons from the resources built into the assembly, and
    /// returns a visible marker string for a missing string.
    /// </summary>
    class k_ResourceManager
    {
        static ResourceManager mk_Resources = new ResourceManager("cct900.Strings", typeof(k_ResourceManager).Assembly);

        /// <summary>
        /// The icon is the embedded file with the id as its name; null when missing.
        /// </summary>
        public static System.Drawing.Icon RetriveIcon(String as_Id)
        {
            using (System.IO.Stream k_Stream = typeof(k_ResourceManager).Assembly.GetManifestResourceStream(as_Id))
            {
                return k_Stream == null ? null : new System.Drawing.Icon(k_Stream);
            }
        }

        public static String RetriveString(String as_Id)
        {
            try
            {
                String s_String = mk_Resources.GetString(as_Id);
                if (s_String != null)
                    return s_String;
            }
            catch { }

            // A visible placeholder instead of null, so missing ids show up in the UI and never
            // cause a null reference.
            return "String Id {" + as_Id + "} missing.";
        }
    }
}
