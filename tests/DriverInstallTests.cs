/*
 * Runs the DriverInstall installer under Mono's installutil in a sandbox built for each case: a
 * temp dir holding a copy of the installer assembly, a bin dir whose fake msiexec.exe writes its
 * arguments to a file, and optionally a registry entry. PATH and MONO_REGISTRY_PATH are pointed at
 * the sandbox, so the installer finds the fake msiexec and the fake registry. The test then checks
 * whether msiexec was started and with which arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    // DriverInstall run by its installer host, Mono's installutil, in a registry and PATH of the test's own.
    public class DriverInstallTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CommitInstallsGtkSharpUnlessTheUninstallKeyListsIt(bool listed)
        {
            string dir = Path.Combine(Path.GetTempPath(), "driverinstall-" + Guid.NewGuid().ToString("N"));
            string app = Path.Combine(dir, "app");
            string bin = Path.Combine(dir, "bin");
            string asked = Path.Combine(dir, "asked");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(bin);
            File.Copy(typeof(DriverInstall.DriverInstall).Assembly.Location, Path.Combine(app, "DriverInstall.dll"));
            // The script writes its arguments into the file named by asked, so the test can see
            // whether and how it was run.
            File.WriteAllText(Path.Combine(bin, "msiexec.exe"), "#!/bin/sh\necho \"$@\" > '" + asked + "'\n");
            // Marks the script executable so it can be started despite its .exe name.
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "msiexec.exe") + "\"").WaitForExit();
            if (listed)
            {
                // Mono's file-backed registry reads each key as a directory under
                // MONO_REGISTRY_PATH, with its values in values.xml.
                string key = Path.Combine(dir, "registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "gtksharp");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"),
                    "<values><value name=\"DisplayName\" type=\"string\">Gtk# for .Net 2.12.10</value></values>");
            }

            ProcessStartInfo info = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe DriverInstall.dll");
            info.UseShellExecute = false;
            info.WorkingDirectory = app;
            info.EnvironmentVariables["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (Process installutil = Process.Start(info))
            {
                installutil.WaitForExit();
                Assert.Equal(0, installutil.ExitCode);
            }

            // Polls for up to 2 s (20 × 100 ms) in case msiexec is started without being waited
            // for; when the key is listed, the full wait runs before checking that nothing was
            // asked.
            for (int i = 0; i < 20 && !File.Exists(asked); i++)
            {
                Thread.Sleep(100);
            }
            if (listed)
            {
                Assert.False(File.Exists(asked));
            }
            else
            {
                // The installer asks for the msi to be installed from the app directory it was run
                // in.
                Assert.Equal("/i " + Path.Combine(app, "gtk-sharp-2.12.10.win32.msi"), File.ReadAllText(asked).Trim());
            }
        }
    }
}
