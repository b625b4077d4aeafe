namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ФН
    /// </summary>
    public class GetFnState
    {
        /// <summary>
        ///     Тип задания – Состояние ФН
        /// </summary>
        public string Type => "getFnStatus";
    }
}
