/*
 * Holds a title, the Tenpo, seven name/count/sum triples (G1 to G5, S1, S2), and overall tax,
 * payment and count totals. Unlike ReceiptData, every number is a non-nullable int or decimal, so
 * unset values read 0 instead of null. The class only holds values, so totals such as SouGoKei
 * match their parts only if the code that fills them in makes them match.
 */
namespace MideRia.Entities
{
    class SeisanReceiptData
    {
        public string Title { get; set; }
        public TenpoData Tenpo { get; set; }
        public string G1Name { get; set; }
        public string G2Name { get; set; }
        public string G3Name { get; set; }
        public string G4Name { get; set; }
        public string G5Name { get; set; }
        public string S1Name { get; set; }
        public string S2Name { get; set; }
        /// <summary>
        /// Because counts are int and sums are decimal, a group with no entries shows 0 and 0
        /// rather than null.
        /// </summary>
        public int G1Count { get; set; }
        public int G2Count { get; set; }
        public int G3Count { get; set; }
        public int G4Count { get; set; }
        public int G5Count { get; set; }
        public int S1Count { get; set; }
        public int S2Count { get; set; }
        public decimal G1Sum { get; set; }
        public decimal G2Sum { get; set; }
        public decimal G3Sum { get; set; }
        public decimal G4Sum { get; set; }
        public decimal G5Sum { get; set; }
        public decimal S1Sum { get; set; }
        public decimal S2Sum { get; set; }
        public decimal GiSum { get; set; }
        public decimal TenPanSum { get; set; }
        public decimal GiTenSum { get; set; }
        public decimal SotoZei { get; set; }
        public decimal ShouHiZei { get; set; }
        /// <summary>
        /// The _10 and _8 fields sit beside the combined tax values, and nothing in the class adds
        /// them together.
        /// </summary>
        public decimal ShouHiZei_10 { get; set; }
        public decimal ShouHiZei_8 { get; set; }
        public decimal UchiZei { get; set; }
        public decimal UchiShouHiZei { get; set; }
        public decimal UchiShouHizei_10 { get; set; }
        public decimal UchiShouHizei_8 { get; set; }
        public decimal GenKin { get; set; }
        public decimal Card { get; set; }
        public decimal ShouHinKen { get; set; }
        public decimal SouGoKei { get; set; }
        public decimal UchiSouGoKei { get; set; }
        public decimal UchiSou_10 { get; set; }
        public decimal UchiSou_8 { get; set; }
        public int KyakuSuu { get; set; }
        public int TenpanSuu { get; set; }
        public int NaoShiSuu { get; set; }
        /// <summary>
        /// CodeStart and CodeEnd are plain strings, and nothing here checks their order.
        /// </summary>
        public string CodeStart { get; set; }
        public string CodeEnd { get; set; }
    }
}
