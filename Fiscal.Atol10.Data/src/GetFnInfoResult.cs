namespace Fiscal.Atol10.Data
{
    /// <summary>
    ///     Информация о текущем состоянии ФН
    /// </summary>
    public class GetFnInfoResult
    {
        /// <summary>
        ///     Информация о текущем состоянии ФН
        /// </summary>
        public FnInfo FnInfo { get; set; }
    }
}
