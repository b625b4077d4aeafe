namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о текущем состоянии ФН
    /// </summary>
    public class GetFnInfo
    {
        /// <summary>
        ///     Тип задания – Информация о текущем состоянии ФН
        /// </summary>
        public string Type => "getFnInfo";
    }
}
