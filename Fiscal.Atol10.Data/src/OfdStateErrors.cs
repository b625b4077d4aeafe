namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Ошибка обмена с ОФД
    /// </summary>
    public class OfdStateErrors
    {
        /// <summary>
        ///     Код последней ошибки ФН
        /// </summary>
        public int FnCommandCode { get; set; }

        /// <summary>
        ///     Номер кассового документа (ФД), на котором сформирована последняя ошибка ФН
        /// </summary>
        public int DocumentNumber { get; set; }

        /// <summary>
        ///     Ошибка ФН
        /// </summary>
        public OfdStateError Fn { get; set; }

        /// <summary>
        ///     Ошибка информационного обмена с ОФД
        /// </summary>
        public OfdStateError Network { get; set; }

        /// <summary>
        ///     Ошибка ОФД
        /// </summary>
        public OfdStateError Ofd { get; set; }
    }
}
