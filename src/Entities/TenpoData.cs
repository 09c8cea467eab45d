/*
 * Six string fields used through the Tenpo property of ReceiptData and SeisanReceiptData, with no
 * logic.
 */
namespace MideRia.Entities
{
    class TenpoData
    {
        public string TenpoCode { get; set; }
        public string TenpoName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string TellNumber { get; set; }
        public string Comment { get; set; }
    }
}
