using System;
using System.Collections.Generic;
using System.Globalization;
using MSXML2;
using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// The driver's settings: whether the driver is enabled and one configuration per ccTalk
    /// device, each with 16 channels. They are read from and written to the XML node the cash host
    /// keeps for the device:
    /// &lt;node Enabled="1"&gt;&lt;Device Category="Coin" Enabled="1" Escrow="0" Address="2"&gt;
    /// &lt;Channel Value="5000" Description="50 Cent" Image="" Enabled="1" Available="1"/&gt; (16 of
    /// them) &lt;/Device&gt;...&lt;/node&gt;
    /// </summary>
    public class k_cct900Settings
    {
        public class k_DeviceConfig
        {
            /// <summary>
            /// One channel of a device: the coin or note it takes and what it is worth.
            /// </summary>
            public class k_CoinOrBill
            {
                /// <summary>
                /// In ten-thousandths of the currency unit, as COM's CURRENCY: 5000 is 0.50.
                /// </summary>
                public decimal mr_Value;
                public string ms_Description = "";
                public string ms_ImageFilename = "";
                public bool mb_Enabled = true;
                /// <summary>
                /// The device knows a coin or note on this channel.
                /// </summary>
                public bool mb_Available;
            }

            public whCcTalkCategory me_Category;
            public bool mb_ConfigEnabled;
            public bool mb_EscrowEnabled;
            /// <summary>
            /// The device's ccTalk address on the bus.
            /// </summary>
            public int mi_Address;
            public k_CoinOrBill[] mk_CoinOrBillSettings = new k_CoinOrBill[16];

            public k_DeviceConfig(whCcTalkCategory ae_Category, bool ab_ConfigEnabled, bool ab_EscrowEnabled, int ai_Address)
            {
                me_Category = ae_Category;
                mb_ConfigEnabled = ab_ConfigEnabled;
                mb_EscrowEnabled = ab_EscrowEnabled;
                mi_Address = ai_Address;
                for (int i = 0; i < mk_CoinOrBillSettings.Length; i++)
                {
                    mk_CoinOrBillSettings[i] = new k_CoinOrBill();
                }
            }

            /// <summary>
            /// Coin acceptors and note validators take money; peripherals do not.
            /// </summary>
            public bool IsPaymentDevice()
            {
                return me_Category == whCcTalkCategory.Coin || me_Category == whCcTalkCategory.Note;
            }
        }

        public string ms_BasePath;
        public bool mb_Enabled = true;

        /// <summary>
        /// The host's help file, set before the configuration dialog opens.
        /// </summary>
        public string HelpPath { get; set; }

        public List<k_DeviceConfig> DeviceConfigs { get; private set; }

        /// <summary>
        /// The defaults: a coin acceptor at ccTalk's usual address 2 and a note validator at 40
        /// (off), their channels empty.
        /// </summary>
        public k_cct900Settings(string as_BasePath)
        {
            ms_BasePath = as_BasePath;
            DeviceConfigs = new List<k_DeviceConfig>();
            DeviceConfigs.Add(new k_DeviceConfig(whCcTalkCategory.Coin, true, false, 2));
            DeviceConfigs.Add(new k_DeviceConfig(whCcTalkCategory.Note, false, true, 40));
        }

        /// <summary>
        /// Reads the settings from the node. Values the node lacks keep their defaults; devices in
        /// the node replace the default devices.
        /// </summary>
        public k_cct900Settings(IXMLDOMNode ak_Node, string as_BasePath) : this(as_BasePath)
        {
            IXMLDOMElement k_Root = (IXMLDOMElement)ak_Node;
            mb_Enabled = GetBool(k_Root, "Enabled", mb_Enabled);
            List<k_DeviceConfig> k_Configs = new List<k_DeviceConfig>();
            foreach (IXMLDOMElement k_Device in k_Root.selectNodes("Device"))
            {
                whCcTalkCategory e_Category;
                Enum.TryParse(Get(k_Device, "Category", "Unknown"), out e_Category);
                k_DeviceConfig k_Config = new k_DeviceConfig(e_Category, GetBool(k_Device, "Enabled", true), GetBool(k_Device, "Escrow", false), int.Parse(Get(k_Device, "Address", "0"), CultureInfo.InvariantCulture));
                int i = 0;
                foreach (IXMLDOMElement k_Channel in k_Device.selectNodes("Channel"))
                {
                    if (i == k_Config.mk_CoinOrBillSettings.Length)
                    {
                        break;
                    }
                    k_DeviceConfig.k_CoinOrBill k_Item = k_Config.mk_CoinOrBillSettings[i++];
                    k_Item.mr_Value = decimal.Parse(Get(k_Channel, "Value", "0"), CultureInfo.InvariantCulture);
                    k_Item.ms_Description = Get(k_Channel, "Description", "");
                    k_Item.ms_ImageFilename = Get(k_Channel, "Image", "");
                    k_Item.mb_Enabled = GetBool(k_Channel, "Enabled", true);
                    k_Item.mb_Available = GetBool(k_Channel, "Available", false);
                }
                k_Configs.Add(k_Config);
            }
            if (k_Configs.Count > 0)
            {
                DeviceConfigs = k_Configs;
            }
        }

        /// <summary>
        /// Writes the settings into the node, in place of the devices it held.
        /// </summary>
        public void Save(IXMLDOMNode ak_Node)
        {
            IXMLDOMElement k_Root = (IXMLDOMElement)ak_Node;
            foreach (IXMLDOMNode k_Old in k_Root.selectNodes("Device"))
            {
                k_Root.removeChild(k_Old);
            }
            k_Root.setAttribute("Enabled", mb_Enabled ? "1" : "0");
            foreach (k_DeviceConfig k_Config in DeviceConfigs)
            {
                IXMLDOMElement k_Device = (IXMLDOMElement)k_Root.appendChild(k_Root.ownerDocument.createElement("Device"));
                k_Device.setAttribute("Category", k_Config.me_Category.ToString());
                k_Device.setAttribute("Enabled", k_Config.mb_ConfigEnabled ? "1" : "0");
                k_Device.setAttribute("Escrow", k_Config.mb_EscrowEnabled ? "1" : "0");
                k_Device.setAttribute("Address", k_Config.mi_Address.ToString(CultureInfo.InvariantCulture));
                foreach (k_DeviceConfig.k_CoinOrBill k_Item in k_Config.mk_CoinOrBillSettings)
                {
                    IXMLDOMElement k_Channel = (IXMLDOMElement)k_Device.appendChild(k_Root.ownerDocument.createElement("Channel"));
                    k_Channel.setAttribute("Value", k_Item.mr_Value.ToString(CultureInfo.InvariantCulture));
                    k_Channel.setAttribute("Description", k_Item.ms_Description);
                    k_Channel.setAttribute("Image", k_Item.ms_ImageFilename);
                    k_Channel.setAttribute("Enabled", k_Item.mb_Enabled ? "1" : "0");
                    k_Channel.setAttribute("Available", k_Item.mb_Available ? "1" : "0");
                }
            }
        }

        /// <summary>
        /// A missing attribute reads as null (or DBNull through COM), and gives the default.
        /// </summary>
        static string Get(IXMLDOMElement ak_Element, string as_Name, string as_Default)
        {
            string s_Value = ak_Element.getAttribute(as_Name) as string;
            return s_Value ?? as_Default;
        }

        static bool GetBool(IXMLDOMElement ak_Element, string as_Name, bool ab_Default)
        {
            return Get(ak_Element, as_Name, ab_Default ? "1" : "0") == "1";
        }
    }
}
