/*
 * A tax rate with its start date, and neither field is nullable.
 */
using System;

namespace MideRia.Entities
{
    class SalesTaxMaster
    {
        public DateTime StartDate { get; set; }
        public decimal TaxRate { get; set; }
    }
}
