/*
 * xUnit tests that drive veltario.exe end to end. Each test instance gets its own temp folder and
 * a GUID-based assembly name; the constructor creates the folder and Dispose cleans up.
 * MakeAssembly compiles a probe library into that folder, Veltario runs the tool there with mono,
 * and InGac asks gacutil whether the name is listed. Run stores each child's exit code in
 * iExitCode, so a test must check it right after the veltario call, before InGac runs gacutil and
 * overwrites it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace veltario.Tests
{
    /// <summary>
    /// Runs the built veltario.exe under mono, as a user does, on a strong-named assembly made for
    /// each test; every test takes out of the GAC and the registry what it put there.
    /// </summary>
    public class VeltarioTests : IDisposable
    {
        const string SharedDllsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";

        /// <summary>
        /// A fresh folder and name per instance keep tests from seeing each other's files or GAC
        /// entries.
        /// </summary>
        readonly string sDir = Path.Combine(Path.GetTempPath(), "veltario-" + Guid.NewGuid().ToString("N"));
        readonly string sName = "VeltarioProbe" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Exit code of the most recent Run, whichever program it started.
        /// </summary>
        int iExitCode;

        public VeltarioTests()
        {
            Directory.CreateDirectory(sDir);
        }

        public void Dispose()
        {
            // Removes the probe from the GAC whatever the test did, before its folder is deleted.
            Run("gacutil", "-u " + sName);
            Directory.Delete(sDir, true);
        }

        string Run(string sProgram, string sArguments, string sWorkingDir = null)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(sProgram, sArguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.WorkingDirectory = sWorkingDir ?? Environment.CurrentDirectory;
            // MONO_IOMAP=all lets mono resolve the backslash-joined paths that veltario builds.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to the end before waiting, so a child that fills the
                // pipe cannot block on it.
                string sOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                iExitCode = process.ExitCode;
                return sOutput;
            }
        }

        string Veltario(string sArguments)
        {
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "veltario.exe");
            // Runs in the test folder so names given without /fp resolve there; the exe path is
            // quoted in case it contains spaces.
            return Run("mono", "\"" + sExe + "\" " + sArguments, sDir);
        }

        string MakeAssembly(bool bStrongNamed)
        {
            File.WriteAllText(Path.Combine(sDir, "a.cs"), "public class Probe {}");
            string sKey = "";
            if (bStrongNamed)
            {
                // Only a strong-named assembly can enter the GAC, and the failure test relies on
                // that by skipping the key.
                Run("sn", "-q -k key.snk", sDir);
                sKey = " -keyfile:key.snk";
            }
            Run("mcs", "-target:library" + sKey + " -out:" + sName + ".dll a.cs", sDir);
            return Path.Combine(sDir, sName + ".dll");
        }

        bool InGac()
        {
            // Listing by the unique name matches only the probe, so a count of 1 means it is
            // installed.
            return Run("gacutil", "-l " + sName).Contains("Number of items = 1");
        }

        [Fact]
        public void InstallsFromCurrentFolderAndRemoves()
        {
            MakeAssembly(true);
            // Built with a backslash instead of Path.Combine to match the path gac prints when /fp
            // is absent.
            string sPath = sDir + @"\" + sName + ".dll";

            Assert.Contains("Install Succeeded for " + sPath, Veltario("/i " + sName + ".dll"));
            Assert.Equal(0, iExitCode);
            Assert.True(InGac());

            Assert.Contains("Uninstall Succeeded for " + sPath, Veltario("/u " + sName + ".dll"));
            Assert.False(InGac());
        }

        [Fact]
        public void AssemblyWithoutStrongNameFailsToInstall()
        {
            string sPath = MakeAssembly(false);

            // The failure line still carries the full path because gac sets it before installing;
            // gac's -1 shows up only as a nonzero exit code.
            Assert.Contains("Install Failed for " + sPath, Veltario("/i /fp " + sPath));
            Assert.NotEqual(0, iExitCode);
            Assert.False(InGac());
        }

        [Theory]
        [InlineData("/i")]
        [InlineData("/fp Some.dll")]
        public void MissingSwitchOrNameGivesUsage(string sArguments)
        {
            string sOutput = Veltario(sArguments);

            Assert.Equal(1, iExitCode);
            Assert.Contains("Usage:", sOutput);
            Assert.DoesNotContain("Succeeded", sOutput);
            Assert.DoesNotContain("Failed", sOutput);
        }

        [Fact]
        public void OutSwitchBehavesTheSame()
        {
            string sPath = MakeAssembly(true);

            Assert.Contains("Install Succeeded for " + sPath, Veltario("/out /i /fp " + sPath));
            Assert.True(InGac());
        }

        /// <summary>
        /// 2 keeps the assembly, while 1 and no value both let /sharecount remove it, since only a
        /// count above 1 stops the removal.
        /// </summary>
        [Theory]
        [InlineData(2, true)]
        [InlineData(1, false)]
        [InlineData(null, false)]
        public void ShareCountDecidesRemoval(int? iShareCount, bool bKept)
        {
            string sPath = MakeAssembly(true);
            Veltario("/i /fp " + sPath);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SharedDllsKey))
            {
                try
                {
                    if (iShareCount != null)
                    {
                        // Written as a DWord so veltario's int cast reads it; any other kind would
                        // be counted as 0.
                        key.SetValue(sPath, iShareCount.Value, RegistryValueKind.DWord);
                        key.Flush();
                    }

                    // Success is expected in all three cases because a skipped removal still
                    // returns status 0.
                    Assert.Contains("Uninstall Succeeded for " + sPath, Veltario("/u /fp /sharecount " + sPath));
                    Assert.Equal(bKept, InGac());
                }
                finally
                {
                    // Passing false keeps the delete quiet when no value was written, as in the
                    // null case.
                    key.DeleteValue(sPath, false);
                }
            }
        }
    }
}
