/*
 * A customer code paired with a long point total that defaults to 0.
 */
namespace MideRia.Entities
{
    class PointRuikei
    {
        public string CustomerCode { get; set; }
        public long  TotalPoint{ get; set; }
    }
}
