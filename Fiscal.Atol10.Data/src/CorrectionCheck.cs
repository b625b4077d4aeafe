using System;
using System.Collections.Generic;

namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Коррекция (чек)
    /// </summary>
    public class CorrectionCheck
    {
        /// <summary>
        ///     Тип операции – Коррекция (чек)
        /// </summary>
        public CorrectionTaskType Type { get; set; }

        /// <summary>
        ///     Пробивать чек (бланк строгой отчетности), зарезервированный под оффлайн-чек, при возникновении ошибок печати
        ///     (таких как: нет бумаги, неверный шрифт и т.д.)
        /// </summary>
        public bool IgnoreNonFiscalPrintErrors { get; set; }

        /// <summary>
        ///     Оператор
        /// </summary>
        public Cashier Operator { get; set; }

        /// <summary>
        ///     Тип коррекции
        /// </summary>
        public CorrectionType CorrectionType { get; set; }

        /// <summary>
        ///     Основание для коррекции: наименование
        /// </summary>
        public string CorrectionBaseName { get; set; }

        /// <summary>
        ///     Основание для коррекции: дата документа (в формате DD.MM.YYYY)
        /// </summary>
        public string CorrectionBaseDate { get; set; }

        /// <summary>
        ///     Основание для коррекции: номер документа
        /// </summary>
        public string CorrectionBaseNumber { get; set; }

        /// <summary>
        ///     Электронно. Если true – отправить чек в ОФД, иначе чек не отправляется.<para />
        ///     Если ОФД включен в кассовый аппарат (и лицензия активна), то значение свойства автоматически устанавливается как
        ///     true. В обратном случае (ОФД выключен) свойство устанавливается в false.
        /// </summary>
        public bool Electronically { get; set; }

        /// <summary>
        ///     Применяемая система налогообложения (если не задано, за основу берется значение, указанное при регистрации
        ///     по свойству taxationType объекта companyInfo)
        /// </summary>
        public TaxationType TaxationType { get; set; }

        /// <summary>
        ///     Адрес расчетов (если не задано, за основу берется значение, указанное при регистрации по свойству paymentsPlace
        ///     объекта companyInfo)
        /// </summary>
        public string PaymentsPlace { get; set; }

        /// <summary>
        ///     Информация о клиенте
        /// </summary>
        public ClientInfo ClientInfo { get; set; }

        /// <summary>
        ///     Информация об организации
        /// </summary>
        public SellerInfo CompanyInfo { get; set; }

        /// <summary>
        ///     Информация о поставщике если это агентский чек
        /// </summary>
        public Supplier SupplierInfo { get; set; }

        /// <summary>
        ///     Предметы расчета
        /// </summary>
        public List<CheckElement> Items { get; set; }

        /// <summary>
        ///     Расчеты.<para />
        ///     При возврате с несколькими видами расчетов, сначала выполняется расчет по беспоиковой оплате (все типы за исключением
        ///     cash),
        ///     затем – наличностью (type = cash); для всех типов расчетов параметр sum обязателен (0.00 в случае отсутствия типа
        ///     расчета в чеке).
        /// </summary>
        public List<CheckPayment> Payments { get; set; }

        /// <summary>
        ///     НДС
        /// </summary>
        public List<Tax> Taxes { get; set; }

        /// <summary>
        ///     Итог чека
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать до чека
        /// </summary>
        public List<CheckElement> PreItems { get; set; }

        /// <summary>
        ///     Функциональные блоки, печать после чека
        /// </summary>
        public List<CheckElement> PostItems { get; set; }
    }
}
