/*
 * Runs as a setup step: when installation commits, it checks the machine's uninstall registry
 * entries for the display name in GTK_SHARP. If no entry matches, it starts msiexec on the PACKAGE
 * file that sits in the same folder as this assembly.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Collections;

namespace DriverInstall
{
	/// <summary>
	/// RunInstaller(true) lets installer tools discover and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class DriverInstall : Installer
	{
		private const string PACKAGE = "gtk-sharp-2.12.10.win32.msi";
		private const string GTK_SHARP = "Gtk# for .Net 2.12.10";
		
		public override void Commit(IDictionary savedState)
	    {
	        base.Commit(savedState);
	        if (!AppIsInstalled(GTK_SHARP))
			{
				var systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);

				// CodeBase is a URI, so LocalPath turns it into a file path.
				var codeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);	   
				String package = Path.Combine(Path.GetDirectoryName(codeBase.LocalPath), PACKAGE); 

				var process = new Process
				{
					StartInfo =
					{
						FileName = Path.Combine(systemFolder, "msiexec.exe"),
						Arguments = @" /i """+package+@""""
					},
				};
            	// Start does not wait, so Commit returns while msiexec may still run.
            	process.Start();
			}
	    }

		private static bool AppIsInstalled(string applicationToCheck)
		{
			Int32 count=0;
			// Any exception leaves count at 0, so the application is reported as not installed.
			try{
				const string registryRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			    using (var key = Registry.LocalMachine.OpenSubKey(registryRoot))
			    {
			        var subkeyNames = key.GetSubKeyNames();
			        // Each subkey is disposed once DisplayName is read; subkeys without one give
			        // null and are dropped before the exact, case-sensitive comparison.
			        var apps = 	subkeyNames.Select(keyName => new {keyName, r = key.OpenSubKey(keyName)})
						.Select(a => { using (a.r) { return new {Application = a.r.GetValue("DisplayName")}; } }).ToList();
					count = apps.FindAll(c => c.Application != null).FindAll(c => c.Application.ToString().Equals(applicationToCheck)).Count();
			    }
			}catch(Exception){}

			return count>0;
		}
	}
}
