/*
 * Declares Unicode, sequentially laid-out structures for group names, group details, group member
 * domains and user account details. It also declares ClFuncs, a set of Win32 imports plus a shell
 * helper. The imports switch WOW64 file-system redirection off and back on, and open, create,
 * write, close and delete registry keys and values, including switching registry reflection;
 * GetLastError reads the error code that the last of them left. DoCommand runs one command line
 * in a hidden cmd.exe and echoes what it printed; EnableFrameWork uses it to enable each extension
 * file it picks.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace IISConfig
{
    /// <summary>
    /// 组信息结构体。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GROUP_INFO_NAME
    {
        /// <summary>
        /// 组名。
        /// </summary>
        public string m_strGroupName;
    }

    /// <summary>
    /// 组详细信息信息结构体。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GROUP_INFO_DETIL
    {
        /// <summary>
        /// 组名。
        /// </summary>
        public string m_strGroupName;
        /// <summary>
        /// 注释。
        /// </summary>
        public string m_strComment;
    }

    /// <summary>
    /// 组成员结构体。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GROUP_MEMBERS_INFO
    {
        /// <summary>
        /// 域名。
        /// </summary>
        public string m_strDomainName;
    }

    /// <summary>
    /// 用户详细信息结构体。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct USER_INFO_DETIL
    {
        /// <summary>
        /// 用户名称。
        /// </summary>
        public string m_strUserName;
        /// <summary>
        /// 密码。
        /// </summary>
        public string m_strUserPwd;
        /// <summary>
        /// 最小密码有效时间值。
        /// </summary>
        public int m_iPwdAge;
        /// <summary>
        /// 权限，0指不是管理员，1指管理员。
        /// </summary>
        public int m_iPriv;
        /// <summary>
        /// 用户主目录。
        /// </summary>
        public string m_strHomeDir;
        /// <summary>
        /// 注释。
        /// </summary>
        public string m_strComment;
        /// <summary>
        /// 控制标志。
        /// </summary>
        public int m_iFlags;
        /// <summary>
        /// 登陆脚本程序路径。
        /// </summary>
        public string m_StrScriptPath;
    }

/// <summary>
/// All members are static, and every import sets SetLastError, so the runtime keeps each call's
/// Win32 error code for Marshal.GetLastWin32Error.
/// </summary>
class ClFuncs
{
	//支持在64位系统下访问windows/system32目录，重定向目录
    //The function returns a simple, compound value that indicates whether the function succeeded and, if it did, a cookie value that can be passed to Wow64RevertWow64FsRedirection to restore the previous state.
     [DllImport("Kernel32.dll", SetLastError = true,CharSet = CharSet.Auto,EntryPoint="Wow64DisableWow64FsRedirection")]
    public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

    /// <summary>
    /// Takes the value that Wow64DisableWow64FsRedirection wrote through its ref argument. Code run
    /// between the two calls sees the native system32 directory from a 32-bit process on 64-bit
    /// Windows.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true,CharSet = CharSet.Auto,EntryPoint="Wow64RevertWow64FsRedirection")]
    public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

    /// <summary>
    /// Returns, as an unsigned code, the Win32 error that the runtime kept from the last import
    /// called here.
    /// </summary>
    public static UInt32 GetLastError() { return (UInt32)Marshal.GetLastWin32Error(); }

    /// <summary>
    /// Returns a Win32 status where 0 means success; the handle given back through phkResult stays
    /// open until it is passed to RegCloseKey.
    /// </summary>
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegOpenKeyEx")]
    public static extern UInt32 RegOpenKeyEx( UIntPtr hKey, string lpSubKey, UInt32 ulOptions, UInt32 uSamDesired, out UIntPtr phkResult);
    /// <summary>
    /// uDataSize is the size of strValue in bytes including the terminating null. With Unicode
    /// marshalling, "abc" takes (3 + 1) * 2 = 8.
    /// </summary>
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegSetValueEx")]
    public static extern UInt32 RegSetValueEx( UIntPtr hKey,string strValueName, uint ulReserved, UInt32 uType, string strValue, uint uDataSize);

    /// <summary>
    /// Both RegCreateKeyEx overloads bind the same export; the second takes the root key as a
    /// 32-bit value and returns the disposition through lpdwDisposition.
    /// </summary>
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegCreateKeyEx")]
    public static extern UInt32 RegCreateKeyEx(UIntPtr hKey, string strSubKey, UInt32 ulReserved, string oClass, UInt32 uOptions, UInt32 uSamDesired, IntPtr oSec, out UIntPtr phkResult, IntPtr lpdwDisposition);
    //Windows 2000/XP/2003/Vista/Windows 7 定义:
    //LONG RegCreateKeyEx(
    //  __in          HKEY hKey,
    //  __in          LPCTSTR lpSubKey,
    //  DWORD Reserved,
    //  __in          LPTSTR lpClass,
    //  __in          DWORD dwOptions,
    //  __in          REGSAM samDesired,
    //  __in_opt      const LPSECURITY_ATTRIBUTES lpSecurityAttributes,
    //  __out         PHKEY phkResult,
    //  __out         LPDWORD lpdwDisposition
    //);
    [DllImport("Advapi32.dll", SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegCreateKeyEx")]
    public static extern UInt32 RegCreateKeyEx(UInt32 hKey, string strSubKey, UInt32 ulReserved, string oClass, UInt32 uOptions, UInt32 uSamDesired, IntPtr oSec, out UIntPtr phkResult, out UInt32 lpdwDisposition);
    /// <summary>
    /// Closes a handle from the open or create calls here.
    /// </summary>
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegCloseKey")]
    public static extern UInt32 RegCloseKey(UIntPtr hKey);
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegDeleteValue")]
    public static extern UInt32 RegDeleteValue(UIntPtr hKey,string strValueName);
    /// <summary>
    /// Reflection is switched per key, so the handle must come from one of the open or create calls
    /// above.
    /// </summary>
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegDisableReflectionKey")]
    public static extern UInt32 RegDisableReflectionKey(UIntPtr hKey);
    [DllImport("Advapi32.dll",  SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegEnableReflectionKey")]
    public static extern UInt32 RegEnableReflectionKey(UIntPtr hKey);

    /// <summary>
    /// Opens the subkey if it exists, otherwise creates it, and hands the handle back through
    /// phkResult.
    /// </summary>
    [DllImport("Advapi32.dll", SetLastError = true,CharSet = CharSet.Auto,EntryPoint="RegCreateKey")]
    public static extern UInt32 RegCreateKey(UIntPtr hKey,string strSubKey,out UIntPtr phkResult);

    /// <summary>
    /// 执行CMD命令
    /// </summary>
    /// <param name="v_strCmd">命令信息</param>
    public static void DoCommand(string v_strCmd)
    {
        // A failure to start cmd.exe throws to the caller; no exit code or status comes back.
        Process process = new Process();
        process.StartInfo.FileName = "cmd.exe";
        process.StartInfo.RedirectStandardOutput = true;
        //以下两行通过管道方式输入命令,成功
        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;
        process.Start();
        // Writing exit after the command makes the shell end, which lets ReadToEnd return. Reading
        // everything before WaitForExit keeps a full pipe from stalling the child. The printed
        // text includes the prompts and echoed command lines as well as the command's own output.
        process.StandardInput.WriteLine(v_strCmd);
        process.StandardInput.WriteLine("exit");
        string strResult = process.StandardOutput.ReadToEnd();
        Console.WriteLine(strResult+"\n");
        process.WaitForExit();
        process.Close();
    }
}
}
