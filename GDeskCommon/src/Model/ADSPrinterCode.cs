/*
 * Declares a result container nested in ADSPrinterCode. It holds a success flag, a timestamp, an
 * error message and a printer code string, all plain settable properties with no logic.
 */
using System;

namespace G.DeskCommon.Model
{
    public class ADSPrinterCode
    {
        /// <summary>
        /// 错误码 全局默认
        /// </summary>
        public class CallbackModel
        {
            //是否完成
            public bool IsSuccess { get; set; }
            //返回时间
            public DateTime Time { get; set; }
            //错误信息
            public string ErrorMsg { get; set; }
            //错误码
            public string PrinterCode { get; set; }
        }
    }
}
