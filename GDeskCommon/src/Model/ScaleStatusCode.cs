namespace G.DeskCommon.Model
{
    /// <summary>
    /// Scale codes use the 200 range, with zero meaning success, so they can be told apart from the
    /// card reader's 600s.
    /// </summary>
    public static class ScaleStatusCode
    {
        /// <summary>
        /// 无法连接电子秤
        /// </summary>
        public static readonly int ConnectFailed = 203;

        /// <summary>
        /// 正在读取电子秤数据
        /// </summary>
        public static readonly int GettingDataMode = 232;

        /// <summary>
        /// 电子秤未开始工作
        /// </summary>
        public static readonly int NotWorkMode = 231;

        /// <summary>
        /// 数据无法下载到电子秤
        /// </summary>
        public static readonly int ReadOrWriteFailed = 204;

        /// <summary>
        /// 成功
        /// </summary>
        public static readonly int Success = 0;

        /// <summary>
        /// 未知错误
        /// </summary>
        public static readonly int UnknownError = 200;
	}
}
