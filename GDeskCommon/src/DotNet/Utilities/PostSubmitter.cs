using System;
using System.Net;

namespace DotNet.Utilities
{
    /// <summary>
    /// 结果格式
    /// </summary>
    public enum ResultType
    {
        String,
        Byte
    }

    /// <summary>
    /// 传入POST数据格式,可以传二进制数据哦
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// FilePath means the post data is taken as a path to a file rather than the content
        /// itself.
        /// </summary>
        String,
        Byte,
        FilePath
    }

    /// <summary>
    /// Cookie返回格式
    /// </summary>
    public enum ResultCookieType
    {
        String,
        CookieCollection
    }
}
