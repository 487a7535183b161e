using System.Windows.Forms;

namespace SiteRemoteDll.Forms
{
    /// <summary>
    /// The page the host's configuration wizard shows for the plug-in (SiteRemote.WizardPage): a
    /// link that opens the plug-in's help file (SiteRemote.GetHelpFilePath).
    /// </summary>
    public class WP_SiteRemote : UserControl
    {
        public WP_SiteRemote()
        {
            LinkLabel k_Help = new LinkLabel { Name = "Help", Text = "Help", Dock = DockStyle.Top };
            k_Help.LinkClicked += delegate { Help.ShowHelp(this, SiteRemote.GetHelpFilePath()); };
            Controls.Add(k_Help);
        }
    }
}
