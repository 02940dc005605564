/*
 * Starts Gtk, shows the main window and runs the Gtk event loop until Application.Quit is called.
 */
using System;
using Gtk;

namespace ConfigAdvisor
{
	class MainClass
	{
		public static void Main (string[] args)
		{
			Application.Init ();
			MainWindow win = new MainWindow ();
			win.Show ();
			Application.Run ();
		}
	}
}
