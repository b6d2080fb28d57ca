/*
 * Loads a native library by path and turns its exported functions into delegates; also reads
 * registry values from the 64-bit view. DllInvoke keeps the module handle from its constructor,
 * and each Invoke looks up the export in that handle. A failed load leaves hLib at IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NorreNex
{
    /// <summary>
    /// 动态加载外部DLL并取其导出函数
    /// </summary>
    public class DllInvoke
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        /// <summary>
        /// GetProcAddress takes export names as ANSI strings, which is why this import uses
        /// CharSet.Ansi while LoadLibrary uses Unicode.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);

        /// <summary>
        /// 模块句柄；IntPtr.Zero表示加载失败
        /// </summary>
        public IntPtr hLib;

        public DllInvoke(string dllPath)
        {
            hLib = LoadLibrary(dllPath);
        }

        /// <summary>
        /// 取导出函数，转换为指定的委托类型
        /// </summary>
        public Delegate Invoke(string functionName, Type delegateType)
        {
            IntPtr api = GetProcAddress(hLib, functionName);
            // Marshal.GetDelegateForFunctionPointer throws ArgumentNullException for a zero
            // pointer, so an export name that is not found fails here.
            return Marshal.GetDelegateForFunctionPointer(api, delegateType);
        }
    }

    /// <summary>
    /// 读取64位注册表
    /// </summary>
    public static class Reg32To64
    {
        /// <summary>
        /// 从64位注册表视图读取值，如 ("HKEY_LOCAL_MACHINE", @"SOFTWARE\...", "Path")；不存在时为空串
        /// </summary>
        public static string Get64BitRegistryKey(string hive, string subKey, string valueName)
        {
            // Turns a hive name into the enum by removing "HKEY_" and the underscores, ignoring
            // case. For example, "HKEY_LOCAL_MACHINE" becomes "LOCALMACHINE", which parses as
            // RegistryHive.LocalMachine. An unknown name makes Enum.Parse throw.
            RegistryHive regHive = (RegistryHive)Enum.Parse(typeof(RegistryHive), hive.Replace("HKEY_", "").Replace("_", ""), true);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(regHive, RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                // A missing key or value gives the empty string; other value kinds are turned into
                // text by Convert.ToString.
                return key == null ? "" : Convert.ToString(key.GetValue(valueName, ""));
            }
        }
    }
}
