using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Caches machine facts (OS bitness) and the hosting configuration in static fields, each
    /// computed lazily on first use.
    /// </summary>
    class Settings 
    {
        #region WinAPI

        /// <summary>
        /// Determines whether the specified process is running under WOW64.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool IsWow64Process([In] IntPtr hProcess, [Out] out bool wow64Process);

        /// <summary>
        /// Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL).
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError=true)]
        static extern IntPtr GetProcAddress(IntPtr hModule, String procName);

        /// <summary>
        /// Retrieves a module handle for the specified module. The module must have been loaded by the calling process.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);
        #endregion

        #region Data Members
        private static bool systemInfoInited;
        static bool hostingInfoInited;
        static bool isHostingEnvironment;
        static Uri sldUri;
        
        /// <summary>
        /// Indicates the logger.
        /// </summary>
        static ILog logger = LogManager.Instance.GetLogger();

        static bool is64BitOS;
        #endregion

        #region Methods
        /// <summary>
        /// Runs once; later calls return immediately because systemInfoInited stays true.
        /// </summary>
        private static void InitSystemInfo()
        {
            if (!systemInfoInited)
            {
                //detect 64-bit os
                if (Is64BitProcess())
                {
                    is64BitOS = true;
                }
                else
                {
                    bool isWow64 = false;
                    // The existence check guards against calling IsWow64Process on a kernel32 that
                    // lacks it; the && short-circuits so the import is never resolved there.
                    bool resultOK = DoesWin32MethodExist("kernel32.dll", "IsWow64Process") && IsWow64Process(System.Diagnostics.Process.GetCurrentProcess().Handle, out isWow64);
                    // A 32-bit process is under WOW64 only on a 64-bit OS; any failure counts as
                    // 32-bit.
                    is64BitOS = resultOK && isWow64;
                }

                systemInfoInited = true;
            }
        }

        /// <summary>
        /// If the SLD address is not a valid URI, this returns before setting hostingInfoInited, so
        /// the next call repeats the registry reads and the hosting flag stays false.
        /// </summary>
        private static void InitHostingInfo()
        {
            if (!hostingInfoInited)
            {
                logger.Info("Check whether it's running in the hosting environment.");
                object val;
                // A 64-bit process reads the Wow6432Node view explicitly so both bitnesses see the
                // same 32-bit registry values.
                if (Is64BitProcess())
                {
                    val = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP\SAP Manage", "Hosting", null);
                }
                else
                {
                    val = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SAP Manage", "Hosting", null);
                }
                // Convert.ToBoolean throws on a value such as "yes"; only true/false strings or
                // numbers convert.
                bool isHosting = val != null && Convert.ToBoolean(val);
                logger.Info(String.Format("Done. It's {0}running in hosting environment.", isHosting ? string.Empty : "not "));
                if (isHosting)
                {
                    if (Is64BitProcess())
                    {
                        val = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP\SAP Manage", "SLDAddress", null);
                    }
                    else
                    {
                        val = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SAP Manage", "SLDAddress", null);
                    }
                    if (null == val)
                    {
                        logger.Info("The address of SLD is null.");
                    }
                    else
                    {
                        // The registry holds the sld.svc endpoint; the client talks to sld0100.svc
                        // instead.
                        string sldAddr = val.ToString().Replace("sld.svc", "sld0100.svc");
                        if (false == Uri.TryCreate(sldAddr, UriKind.Absolute, out sldUri))
                        {
                            logger.Info("The address of SLD is not valid URI");
                            return;
                        }

                        // Hosting is reported only once a usable SLD URI exists, so callers of
                        // IsHostingEnvironment can rely on GetSldUri being non-null.
                        isHostingEnvironment = isHosting;
                        logger.Info("Done");
                    }
                }

                hostingInfoInited = true;
            }
            
        }

        public static bool IsHostingEnvironment()
        {
            InitHostingInfo();
            
            return isHostingEnvironment;
        }

        public static Uri GetSldUri()
        {
            InitHostingInfo();

            return sldUri;
        }

        /// <summary>
        /// Detect whether current process is 64-bit
        /// </summary>
        /// <returns>true if current process is 64-bit, false otherwise</returns>
        private static bool Is64BitProcess()
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Detect whether operation system is 64-bit.
        /// </summary>
        /// <returns>true if operating system is 64-bit, false otherwise.</returns>
        public static bool Is64BitOperatingSystem()
        {
            InitSystemInfo();

            return is64BitOS;
        }

        /// <summary>
        /// Test whether method exists specified module
        /// </summary>
        /// <param name="moduleName">Module name</param>
        /// <param name="methodName">Method name</param>
        /// <returns>
        /// False if module not founded or method does not exists, otherwise return true.
        /// </returns>
        private static bool DoesWin32MethodExist(string moduleName, string methodName)
        {
            IntPtr moduleHandle = GetModuleHandle(moduleName);
            if (moduleHandle == IntPtr.Zero)
            {
                LogManager.Instance.GetLogger().Error("DoesWin32MethodExist failed in GetModuleHandle.");
                return false;
            }
            return (GetProcAddress(moduleHandle, methodName) != IntPtr.Zero);
        }

        /// <summary>
        /// Clears the hosting cache, flag and URI, so the next call reads the registry again.
        /// </summary>
        public static void Reset()
        {
            hostingInfoInited = false;
            isHostingEnvironment = false;
            sldUri = null;
        }
        #endregion
    }
}
