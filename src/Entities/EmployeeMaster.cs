namespace MideRia.Entities
{
    /// <summary>
    /// The class is named EmployeeMaster even though its file is named StaffMaster.
    /// </summary>
    class EmployeeMaster
    {
        public string EmployeeCode { get; set; }
        public string TenpoCode { get; set; }
        public string EmployeeName { get; set; }
        public string CommonName { get; set; }
    }
}
