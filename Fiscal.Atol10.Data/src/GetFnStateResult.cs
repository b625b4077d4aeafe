namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Состояние ФН
    /// </summary>
    public class GetFnStateResult
    {
        /// <summary>
        ///     Состояние ФН
        /// </summary>
        public FnStatus FnStatus { get; set; }
    }
}
