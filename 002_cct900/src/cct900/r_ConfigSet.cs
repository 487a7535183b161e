/*
 * Holds one device configuration: product, manufacturer and type strings, a device type defaulting
 * to 2, and a 16-entry coin or bill table.
 */
namespace cct900
{
    internal class r_ConfigSet
    {

        public r_ConfigSet()
        {
            // Only the array is sized here; this constructor does not fill its 16 entries.
            mr_CoinSettings = new k_cct900Settings.k_DeviceConfig.k_CoinOrBill[16];

        }

        internal bool mb_Standard;

        internal k_cct900Settings.k_DeviceConfig.k_CoinOrBill[] mr_CoinSettings;

        internal int mi_Index = -1;

        internal string ms_ProductCode = "";
        internal string ms_ConfigType = "";
        internal string ms_ManufacturerID = "";
        internal int mi_DeviceType = 2;

        /// <summary>
        /// The set's text form is its configuration type, which is empty by default.
        /// </summary>
        public override string ToString()
        {
            return ms_ConfigType;
        }

    }
}
