/*
 * Plain data holder for one employee row: four string properties and no behavior.
 */
namespace MideRia.Entities
{
    class EmployeeMaster
    {
        public string EmployeeCode { get; set; }
        public string TenpoCode { get; set; }
        public string EmployeeName { get; set; }
        public string CommonName { get; set; }
    }
}
