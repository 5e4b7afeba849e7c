// Stand-in for System.EnterpriseServices.Internal.Publish: Mono's own throws NotImplementedException
// from GacInstall and GacRemove, so this one hands the work on to Mono's gacutil.
using System.Diagnostics;
using System.Reflection;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        public void GacInstall(string AssemblyPath)
        {
            RunGacutil("-i \"" + AssemblyPath + "\"");
        }

        public void GacRemove(string AssemblyPath)
        {
            RunGacutil("-u \"" + AssemblyName.GetAssemblyName(AssemblyPath).FullName + "\"");
        }

        private static void RunGacutil(string sArguments)
        {
            // Needs a gacutil program on the search path, while the .NET Framework's Publish calls
            // the assembly cache itself and needs no such tool.
            ProcessStartInfo startInfo = new ProcessStartInfo("gacutil", sArguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process gacutil = Process.Start(startInfo))
            {
                string sOutput = gacutil.StandardOutput.ReadToEnd();
                gacutil.WaitForExit();
                if (gacutil.ExitCode != 0)
                {
                    throw new InvalidOperationException("gacutil " + sArguments + " failed: " + sOutput);
                }
            }
        }
    }
}
