namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Чтение фискального документа по номеру
    /// </summary>
    public class GetFnDocument
    {
        /// <summary>
        ///     Тип задания – Чтение фискального документа по номеру
        /// </summary>
        public string Type => "getFnDocument";

        /// <summary>
        ///     Номер документа
        /// </summary>
        public int FiscalDocumentNumber { get; set; }
    }
}
