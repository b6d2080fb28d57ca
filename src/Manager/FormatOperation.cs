/*
 * Thin wrappers over the host's COM application object. Every member gets it again through
 * Utilities.ComApp, so nothing is cached here.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;

namespace NorreNex.Manager
{
    /// <summary>
    /// 宿主程序的图纸操作
    /// </summary>
    public static class FormatOperation
    {
        /// <summary>
        /// 宿主程序对象
        /// </summary>
        public static Application MstNet
        {
            get { return Utilities.ComApp; }
        }

        /// <summary>
        /// 供程序使用打开图纸（不改变用户的活动文件），由调用者关闭
        /// </summary>
        public static DesignFile OpenDesignFileForProgram(string fullName, bool readOnly)
        {
            return MstNet.OpenDesignFileForProgram(fullName, readOnly);
        }

        /// <summary>
        /// 运行宏，如 "Dgnfilecheck.DgnFileCheckerFrameCheck.igc"（工程.模块.过程）
        /// </summary>
        public static void CallMacro(string macro)
        {
            // Builds the key-in text: CallMacro("A.B.C") sends "vba run A.B.C" through the host's
            // input queue.
            MstNet.CadInputQueue.SendKeyin("vba run " + macro);
        }
    }
}
