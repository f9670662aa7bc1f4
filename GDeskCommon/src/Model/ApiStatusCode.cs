namespace G.DeskCommon.Model
{
    /// <summary>
    /// Codes for API-level results; argument errors use 301.
    /// </summary>
    public class ApiStatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static readonly int Success = 0;

        /// <summary>
        /// 参数错误
        /// </summary>
        public static readonly int ArgumentsError = 301;
    }
}
