/*
 * HENSU_PRINT_DISCOUNT_NAME and the tax-type codes "0", "1" and "2", held as string constants.
 */
namespace MideRia
{
    class Global
    {
        public static string HENSU_PRINT_DISCOUNT_NAME = "90013";
        public static string TAX_TYPE_INCLUSIVE = "0";      // 内税
        public static string TAX_TYPE_EXCLUSIVE = "1";      // 外税
        public static string TAX_TYPE_FREE = "2";           // 非課税
    }
}
