/*
 * Settable stream definition; Idx is an extra numeric index that IStreamDefinition does not
 * declare.
 */
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem
{
    public class k_StreamDefinition : IStreamDefinition
    {
        /// <summary>
        /// Name stays null and Idx stays 0; only ValueType gets a default, Int32.
        /// </summary>
        public k_StreamDefinition()
        {
            this.ValueType = e_StatisticsValueType.Int32;
        }

        /// <summary>
        /// Idx stays 0; IStatisticsManagerExt builds its automatic definitions with this
        /// constructor.
        /// </summary>
        public k_StreamDefinition( string as_Name, e_StatisticsValueType ae_ValueType )
        {
            this.Name = as_Name;
            this.ValueType = ae_ValueType;
        }

        public k_StreamDefinition(long al_Idx, string as_Name, e_StatisticsValueType ae_ValueType)
        {
            this.Idx = al_Idx;
            this.Name = as_Name;
            this.ValueType = ae_ValueType;
        }

        public long Idx { get; set; }
        public string Name { get; set; }
        public e_StatisticsValueType ValueType {get; set; }
    }
}
