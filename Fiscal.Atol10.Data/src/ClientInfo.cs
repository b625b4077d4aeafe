namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о клиенте
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        ///     Email или номер телефона клиента – покупателя
        /// </summary>
        public string EmailOrPhone { get; set; }

        /// <summary>
        ///     ИНН клиента – покупателя (ИНН физического лица – 12 цифр)
        /// </summary>
        public string Vatin { get; set; }

        /// <summary>
        ///     Имя клиента – покупателя
        /// </summary>
        public string Name { get; set; }
    }
}
