/*
 * A string ShopCode alongside string settings properties, with no behavior or defaults.
 */
namespace MideRia.Entities
{
    class KomokuSettingTable
    {
        public string ShopCode { get; set; }
        /// <summary>
        /// These share names with SalesData's Nullable&lt;int&gt; properties but are strings here.
        /// </summary>
        public string G1 { get; set; }
        public string G2 { get; set; }
        public string G3 { get; set; }
        public string G4 { get; set; }
        public string G5 { get; set; }
        public string S1 { get; set; }
        public string S2 { get; set; }
        public string H3 { get; set; }
    }
}
