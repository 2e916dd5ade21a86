/*
 * Points Mono's registry at a temporary folder and writes each VersionString in turn under
 * HKLM\Software\Microsoft\INetStp. After each write it checks the version that
 * GetIIsVersionFromReg reports. It then deletes the key, expects Unknown, and removes the folder
 * in finally.
 */
using System;
using System.IO;
using IISConfig;
using Microsoft.Win32;
using Xunit;

namespace IISConfig.Tests
{
    public class RegistryVersionTests
    {
        [Fact]
        public void VersionStringRangesGiveTheirIisVersion()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access of the process.
            string registry = Path.Combine(Path.GetTempPath(), "iisconfig-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            try
            {
                string[] versions = { "Version 5.1", "Version 6.0", "Version 7.0", "Version 7.5", "Version 8.5" };
                WebServerTypes[] expected = { WebServerTypes.IIS5, WebServerTypes.IIS6, WebServerTypes.IIS7, WebServerTypes.IIS75, WebServerTypes.IIS8 };
                for (int i = 0; i < versions.Length; i++)
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\INetStp"))
                    {
                        key.SetValue("VersionString", versions[i]);
                    }
                    // For example, "Version 7.0" gives IIS7 but "Version 7.5" gives IIS75, so the
                    // minor number matters for version 7.
                    Assert.Equal(expected[i], ClIIsInfo.GetIIsVersionFromReg());
                }

                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\INetStp");
                // With the whole key gone, the result is Unknown.
                Assert.Equal(WebServerTypes.Unknown, ClIIsInfo.GetIIsVersionFromReg());
            }
            finally
            {
                if (Directory.Exists(registry))
                    Directory.Delete(registry, true);
            }
        }
    }
}
