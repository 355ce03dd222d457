/*
 * Three members numbered 0 to 2 in the order declared.
 */
namespace EZCommon
{
    public enum eNoVat_t
    {
        vat_is_category,
        vat_is_categoy_and_before_first_get_category,
        vat_is_vat
    }
}
