/*
 * Old and new tax rates and the new rate's start date, all nullable.
 */
using System;

namespace MideRia.Entities
{
    class ManagementTable
    {
        public Nullable<int> OldSalesTaxRate { get; set; }
        public Nullable<int> NewSalesTaxRate { get; set; }
        public Nullable<DateTime> NewSalesTaxStartDate { get; set; }
    }
}
