namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Предупреждения
    /// </summary>
    public class FiscalWarnings
    {
        /// <summary>
        ///     Пробитый оффлайн-чек не был напечатан
        /// </summary>
        public bool NotPrinted { get; set; }
    }
}
