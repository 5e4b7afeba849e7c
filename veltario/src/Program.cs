/*
 * Installs or removes one assembly in the global assembly cache through
 * System.EnterpriseServices.Internal.Publish. Main reads the switches, passes the action and name
 * to gac, prints a success or failure line with the resolved path, and returns the status as the
 * exit code. The status is 0 when gac caught nothing, -1 when it caught an exception, and 1 when
 * the switch or name is missing. gac turns the name into a full path. For an uninstall with
 * /sharecount, it reads the SharedDLLs count in the registry to decide whether the removal happens
 * at all.
 */
using System;

using System.Reflection;
using System.Runtime.InteropServices;

using System.IO;
using System.EnterpriseServices.Internal;

using Microsoft.Win32;

namespace veltario
{
    class Program
    {
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);
        /// <summary>
        /// Passed to AttachConsole, -1 attaches the process to the console of the process that
        /// started it.
        /// </summary>
        public static int ATTACH_PARENT_PROCESS = -1;

        private static void DebugPrint(string s)
        {
        }

        static int Main(string[] args)
        {
            Console.WriteLine("veltario: IXVEVO Global Assembly Cache Utility Version {0}\n",
                            Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // Reads the raw command line instead of args, so index 0 is the program path and the
            // loop below starts at 1.
            string[] argsAll = Environment.GetCommandLineArgs();

            int iStatus = 0;

            bool bFullPathSpecified = false;

            // Stays null unless /i or /u appears, and null is what sends Main to the usage text.
            bool? bInstall;

            bool bCheckShareCount = false;

            bool bWriteToOutput = false;

            string sAssembly = String.Empty;

            try
            {
                bFullPathSpecified = false;

                bInstall = null;

                // Switches match case-insensitively and may come in any order. A later /i or /u
                // overrides an earlier one, so "/i /u a.dll" uninstalls. Every token that is not
                // one of the five switches becomes the assembly name and the last such token wins,
                // so an unknown switch such as "/x" is taken as a name.
                for (int i = 1; i < argsAll.Length; i++)
                {
                    if (argsAll[i].ToLowerInvariant() == "/fp")
                    {
                        bFullPathSpecified = true;
                    }
                    else if (argsAll[i].ToLowerInvariant() == "/i")
                    {
                        bInstall = true;
                    }
                    else if (argsAll[i].ToLowerInvariant() == "/u")
                    {
                        bInstall = false;
                    }
                    else if (argsAll[i].ToLowerInvariant() == "/sharecount")
                    {
                        bCheckShareCount = true;
                    }
                    else if (argsAll[i].ToLowerInvariant() == "/out")
                    {
                        bWriteToOutput = true;
                    }
                    else
                    {
                        sAssembly = argsAll[i];
                    }
                }

                if (bWriteToOutput)
                {
                    //Once again, this only works if VELTARIO is launched from CMD.exe .

                    AttachConsole(ATTACH_PARENT_PROCESS);
                }

                // Both an action and a name are required. "/i" alone leaves the name empty and
                // "/fp Some.dll" leaves the action null; each gives status 1 and the usage text
                // without calling gac.
                if (bInstall != null && !String.IsNullOrEmpty(sAssembly))
                {
                    // gac fills this in before it touches the cache, so the failure message below
                    // still shows the path that was tried.
                    string sFullPath = String.Empty;
                    iStatus = gac(bInstall.Value, bFullPathSpecified,
                                    bCheckShareCount, sAssembly, ref sFullPath);

                    // Status 0 only means gac caught no exception; an uninstall that the share
                    // count skipped also reports success here.
                    if (iStatus == 0)
                    {
                        if (bInstall == true)
                            Console.WriteLine("Install Succeeded for " + sFullPath);
                        else
                            Console.WriteLine("Uninstall Succeeded for " + sFullPath);
                    }
                    else
                    {
                        if (bInstall == true)
                            Console.WriteLine("Install Failed for " + sFullPath);
                        else
                            Console.WriteLine("Uninstall Failed for " + sFullPath);
                    }
                }
                else
                {
                    iStatus = 1;
                    DisplayUsage();
                }
            }
            catch (Exception)
            {
                throw;
            }

            return iStatus;
        }

        private static void DisplayUsage()
        {
            Console.WriteLine("Invalid Parameters");
            Console.WriteLine("Usage:");
            Console.WriteLine();
            Console.WriteLine("------------------------------------------------------------------------");
            Console.WriteLine("  veltario  </i|/u> <AssemblyName> [/fp] [/sharecount]");
            Console.WriteLine();
            Console.WriteLine("  where");
            Console.WriteLine("     /i = Install the Assembly in the GAC");
            Console.WriteLine("     /u = Un-Install the Assembly in the GAC");
            Console.WriteLine("     <AssemblyName> = Assembly name");
            Console.WriteLine("     /fp: Optional parameter that indicates that a full path to the assembly name is specified.");
            Console.WriteLine("          If /fp is not specified, then veltario looks for the assembly in the current directory.");
            Console.WriteLine("     /sharecount: Optional parameter. If specified, with /i, it is ignored.");
            Console.WriteLine("          If specified with /u, then veltario checks the sharecount of the DLL before ungac-ing.");
            Console.WriteLine("          If the sharecount is less than or equal to 1 -- or if it does not exist -- then");
            Console.WriteLine("          the ungac-ing proceeds. Otherwise no. If not specfied, then the ungac-ing always proceeds.");
            Console.WriteLine("     /out = Send output to the console. If not specified, veltario is completely silent.");
            Console.WriteLine("------------------------------------------------------------------------");
        }

        /// <summary>
        /// Returns 0 or -1 and reports the resolved path through sFullPath. Every exception from
        /// building the path, reading the registry or calling Publish becomes -1 in the outer
        /// catch.
        /// </summary>
        private static int gac(
                        bool bInstall, bool bFullPathSpecified, bool bCheckShareCount,
                        string sAssembly, ref string sFullPath)
        {
            int iStatus = 0;

            try
            {
                sFullPath = String.Empty;

                // Without /fp the name is joined to the current directory with a backslash, so
                // C:\work and a.dll give C:\work\a.dll. With /fp the name is used as given, even
                // when it is relative.
                if (bFullPathSpecified)
                {
                    sFullPath = sAssembly;
                }
                else
                {
                    string sDir = System.IO.Directory.GetCurrentDirectory() + @"\";
                    sFullPath = sDir + sAssembly;
                }

                Publish p = new Publish();

                if (bInstall)
                {
                    p.GacInstall(sFullPath);
                }
                else
                {
                    bool bUninstall = true;

                    // The SharedDLLs value named by the full path is read as a count. The removal
                    // goes ahead when the count is 1 or less and is skipped otherwise, so 2 keeps
                    // the assembly while 1 or no value removes it.
                    if (bCheckShareCount)
                    {
                        bUninstall = false;

                        RegistryKey regShared = null;
                        object oValue = null;
                        int iValue = 0;

                        try
                        {
                            // The key is opened read-only; if opening throws, it is treated as
                            // absent and the count as 0.
                            regShared = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", false);
                        }
                        catch
                        {
                            DebugPrint("Key is null");
                            regShared = null;
                        }

                        if (regShared != null)
                        {
                            try
                            {
                                // The default argument makes a missing value come back as 0 rather
                                // than null.
                                oValue = regShared.GetValue(sFullPath, 0);
                            }
                            catch
                            {
                                DebugPrint("oValue is null due to exception");
                                oValue = null;
                            }

                            if (oValue == null)//If oValue is null, then a reference for the DLL is not listed in the registry.
                            {
                                DebugPrint("oValue is null due to itself");
                                iValue = 0;
                            }
                            else
                            {
                                try
                                {
                                    DebugPrint("oValue: " + oValue.ToString());
                                    DebugPrint("oValue type: " + oValue.GetType().ToString());
                                    // The unboxing cast succeeds only for a boxed int, as a DWORD
                                    // value yields. A string or QWORD value throws, is counted as
                                    // 0 and so lets the removal go ahead.
                                    iValue = (int)oValue;
                                }
                                catch
                                {
                                    DebugPrint("iValue is 0 due to exception");
                                    iValue = 0;
                                }
                            }
                        }
                        else
                        {
                            // With no SharedDLLs key the count is 0, so the removal proceeds.
                            iValue = 0;
                        }

                        DebugPrint("iValue is " + iValue.ToString());

                        if (iValue <= 1)
                        {
                            bUninstall = true;
                        }
                        else
                        {
                            bUninstall = false;
                        }
                    }

                    DebugPrint("bUninstall is " + bUninstall.ToString());

                    if (bUninstall)
                    {
                        p.GacRemove(sFullPath);
                    }
                }
            }
            catch (Exception)
            {
                iStatus = -1;
            }

            return iStatus;
        }
    }
}
