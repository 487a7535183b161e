/*
 * Builds a fixed-size dialog over a k_cct900Settings object and edits that object in place. The
 * constructor copies the driver flag into a check box and gives each entry of DeviceConfigs its
 * own k_DevicePage tab, numbered from 1 in list order. Nothing reaches the settings while the user
 * edits. Only OkClick copies values back: first the driver flag, then each tab through Apply, in
 * tab order. Each tab keeps a reference to the same k_DeviceConfig that the list holds, so Apply
 * changes the caller's settings directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// The configuration dialog: whether the driver is enabled and, on one page per device, the
    /// device's settings and its 16 channels. OK writes the edits into the settings; Cancel leaves
    /// them as they were.
    /// </summary>
    public class k_MainConfigDlg : Form
    {
        private k_cct900Settings mk_Settings;

        private CheckBox mk_Enabled;

        private TabControl mk_Devices;

        public k_MainConfigDlg(k_cct900Settings ak_Settings, string as_Currency)
        {
            this.mk_Settings = ak_Settings;
            // If the resources lack the id, RetriveString returns its "missing" marker text
            // instead of throwing, so the dialog still opens with a title.
            this.Text = k_ResourceManager.RetriveString("IDS_DEVICENAME");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(640, 480);

            this.mk_Enabled = new CheckBox { Text = "Enabled", Checked = ak_Settings.mb_Enabled, Location = new Point(8, 8), AutoSize = true };
            this.mk_Devices = new TabControl { Location = new Point(8, 36), Size = new Size(624, 400) };
            // Tabs are added in list order, so the tab at index i edits DeviceConfigs[i]. Every
            // tab is a k_DevicePage, which the cast in OkClick's loop relies on.
            for (int i = 0; i < ak_Settings.DeviceConfigs.Count; i++)
            {
                this.mk_Devices.TabPages.Add(new k_DevicePage(ak_Settings.DeviceConfigs[i], i + 1, as_Currency));
            }

            // A click sets the form's result to OK and raises Click. OkClick therefore copies the
            // edits back before a modal ShowDialog returns.
            Button k_Ok = new Button { Text = "OK", Location = new Point(390, 446), DialogResult = DialogResult.OK };
            k_Ok.Click += new EventHandler(this.OkClick);
            // This button has no Click handler, so closing through it skips OkClick and nothing is
            // copied.
            Button k_Cancel = new Button { Text = "Cancel", Location = new Point(470, 446), DialogResult = DialogResult.Cancel };
            // The button is disabled when HelpPath is null or empty. The handler reads HelpPath
            // from the settings again at click time.
            Button k_Help = new Button { Text = "Help", Location = new Point(550, 446), Enabled = !string.IsNullOrEmpty(ak_Settings.HelpPath) };
            k_Help.Click += delegate { Help.ShowHelp(this, this.mk_Settings.HelpPath); };
            this.AcceptButton = k_Ok;
            this.CancelButton = k_Cancel;
            this.Controls.AddRange(new Control[] { this.mk_Enabled, this.mk_Devices, k_Ok, k_Cancel, k_Help });
        }

        /// <summary>
        /// Writes every control back, even ones the user left unchanged, so the settings end up
        /// matching exactly what the dialog shows.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            this.mk_Settings.mb_Enabled = this.mk_Enabled.Checked;
            foreach (k_DevicePage k_Page in this.mk_Devices.TabPages)
            {
                k_Page.Apply();
            }
        }

        /// <summary>
        /// One device: enabled, escrow, category, ccTalk address and the channel table. Channel
        /// values are shown in currency units.
        /// </summary>
        private class k_DevicePage : TabPage
        {
            /// <summary>
            /// This is the same object as the entry in the settings' list, so Apply writes into it
            /// directly.
            /// </summary>
            private k_cct900Settings.k_DeviceConfig mk_Config;

            private CheckBox mk_Enabled;

            private CheckBox mk_Escrow;

            private ComboBox mk_Category;

            private NumericUpDown mk_Address;

            private DataGridView mk_Channels;

            internal k_DevicePage(k_cct900Settings.k_DeviceConfig ak_Config, int ai_Number, string as_Currency)
            {
                this.mk_Config = ak_Config;
                // The caption is set once from the category read at load time. Choosing another
                // category in the combo box does not change it.
                this.Text = ai_Number + ": " + ak_Config.me_Category;
                this.mk_Enabled = new CheckBox { Text = "Enabled", Checked = ak_Config.mb_ConfigEnabled, Location = new Point(8, 8), AutoSize = true };
                this.mk_Escrow = new CheckBox { Text = "Escrow", Checked = ak_Config.mb_EscrowEnabled, Location = new Point(100, 8), AutoSize = true };
                this.mk_Category = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(200, 6), Width = 120 };
                // The items are boxed enum values. Setting SelectedItem to the config's category
                // finds the equal item, and Apply casts it back.
                foreach (object k_Category in Enum.GetValues(typeof(whCcTalkCategory)))
                {
                    this.mk_Category.Items.Add(k_Category);
                }
                this.mk_Category.SelectedItem = ak_Config.me_Category;
                Label k_AddressLabel = new Label { Text = "Address", Location = new Point(340, 10), AutoSize = true };
                // Addresses are limited to 0 through 255. A stored address outside that range
                // makes setting Value throw while the page is built.
                this.mk_Address = new NumericUpDown { Minimum = 0, Maximum = 255, Value = ak_Config.mi_Address, Location = new Point(400, 6), Width = 60 };

                // Rows cannot be added or deleted, so the grid keeps exactly one row per channel,
                // in channel order.
                this.mk_Channels = new DataGridView { Name = "Channels", Location = new Point(8, 36), Size = new Size(600, 330), AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
                this.mk_Channels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Channel", ReadOnly = true, Width = 60 });
                // The column is typed as decimal, so an edited cell is parsed as a number. The
                // header shows the currency passed in by the caller.
                this.mk_Channels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Value (" + as_Currency + ")", ValueType = typeof(decimal), Width = 90 });
                this.mk_Channels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Description", Width = 170 });
                this.mk_Channels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Image", Width = 130 });
                this.mk_Channels.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Enabled", Width = 60 });
                this.mk_Channels.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Available", Width = 70 });
                for (int i = 0; i < ak_Config.mk_CoinOrBillSettings.Length; i++)
                {
                    k_cct900Settings.k_DeviceConfig.k_CoinOrBill k_Item = ak_Config.mk_CoinOrBillSettings[i];
                    // Stored values are ten-thousandths of the unit, so dividing by 10000 shows
                    // them in units; for example, 5000 becomes 0.5. The first cell gets the
                    // 1-based channel number.
                    this.mk_Channels.Rows.Add(i + 1, k_Item.mr_Value / 10000, k_Item.ms_Description, k_Item.ms_ImageFilename, k_Item.mb_Enabled, k_Item.mb_Available);
                }
                this.Controls.AddRange(new Control[] { this.mk_Enabled, this.mk_Escrow, this.mk_Category, k_AddressLabel, this.mk_Address, this.mk_Channels });
            }

            internal void Apply()
            {
                this.mk_Config.mb_ConfigEnabled = this.mk_Enabled.Checked;
                this.mk_Config.mb_EscrowEnabled = this.mk_Escrow.Checked;
                this.mk_Config.me_Category = (whCcTalkCategory)this.mk_Category.SelectedItem;
                // The control's Maximum is 255 and it shows no decimal places, so the value fits
                // an int without loss.
                this.mk_Config.mi_Address = (int)this.mk_Address.Value;
                for (int i = 0; i < this.mk_Config.mk_CoinOrBillSettings.Length; i++)
                {
                    DataGridViewCellCollection k_Cells = this.mk_Channels.Rows[i].Cells;
                    k_cct900Settings.k_DeviceConfig.k_CoinOrBill k_Item = this.mk_Config.mk_CoinOrBillSettings[i];
                    // This reverses the constructor's scaling: 0.5 in the grid is stored as 5000.
                    k_Item.mr_Value = Convert.ToDecimal(k_Cells[1].Value) * 10000;
                    k_Item.ms_Description = Convert.ToString(k_Cells[2].Value);
                    k_Item.ms_ImageFilename = Convert.ToString(k_Cells[3].Value);
                    k_Item.mb_Enabled = Convert.ToBoolean(k_Cells[4].Value);
                    k_Item.mb_Available = Convert.ToBoolean(k_Cells[5].Value);
                }
            }
        }
    }
}
