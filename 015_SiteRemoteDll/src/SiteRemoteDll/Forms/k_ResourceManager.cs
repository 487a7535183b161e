/*
 * Looks up localized strings, bitmaps and icons by id. Strings come first from one static manager,
 * which is built once when the class is first used. If that fails, a fresh
 * ComponentResourceManager over the same Strings type is tried. Bitmaps and icons come from the
 * project's Properties resources.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Resources;

namespace SiteRemoteDll.Forms
{
    class k_ResourceManager
    {
        /// <summary>
        /// The static initialiser runs once per AppDomain. If it throws, every later use of the
        /// class fails with a TypeInitializationException.
        /// </summary>
        static NonSatteliteResourceManager mk_Resources = InitNonSatteliteResourceManager();

        static NonSatteliteResourceManager InitNonSatteliteResourceManager()
        {
            NonSatteliteResourceManager k_NewMgr = new NonSatteliteResourceManager(typeof(SiteRemoteDll.Forms.Strings));
            k_NewMgr.ApplyResources(new SiteRemoteDll.Forms.Strings(), "$this");

            return k_NewMgr;
        }

        public static System.Drawing.Bitmap RetriveBitmap(String as_Id)
        {
            // The `as` cast returns null both for an unknown id and for a resource stored as
            // another type.
            return Properties.Resources.ResourceManager.GetObject(as_Id) as System.Drawing.Bitmap;
        }

        public static System.Drawing.Icon RetriveIcon(String as_Id)
        {
            return Properties.Resources.ResourceManager.GetObject(as_Id) as System.Drawing.Icon;
        }

        /// <summary>
        /// Every failure is swallowed, so this never throws and never returns null; for example, id
        /// "Title" with no match gives "String Id {Title} missing.".
        /// </summary>
        public static String RetriveString(String as_Id)
        {
            // First try the non-satellite resource manager
            try
            {
                String s_String = mk_Resources.GetString(as_Id);
                if (s_String != null)
                    return s_String;
            }
            catch { }

            // Try the second time with the resource instance
            try
            {
                // A new manager is built on each fallback call, so repeated misses pay the
                // construction cost every time.
                ComponentResourceManager k_UIResources = new ComponentResourceManager(typeof(SiteRemoteDll.Forms.Strings));
                String s_String = k_UIResources.GetString(as_Id);
                if (s_String != null)
                    return s_String;
            }
            catch { }

            return "String Id {" + as_Id + "} missing.";
        }
    }
}
