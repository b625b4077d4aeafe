/*
 * Receipt kinds for the ATOL driver: sale, its return, four corrections.
 */
namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Тип чека
    /// </summary>
    public enum Atol10CheckType
    {
        Sell,
        SellReturn,
        SellCorrection,
        SellReturnCorrection,
        BuyCorrection,
        BuyReturnCorrection
    }
}
