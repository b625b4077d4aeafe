namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Кассир
    /// </summary>
    public class Cashier
    {
        /// <summary>
        ///     Имя кассира
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     ИНН кассира
        /// </summary>
        public string Vatin { get; set; }
    }
}
