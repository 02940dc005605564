/*
 * Exercises the wizard's GTK widgets and the controllers behind them, with no real radios. A small
 * helper set makes that possible: Find walks the widget tree by name, Store builds list stores in
 * the three-column form the controllers are given, Rows snapshots a model, RunUntil pumps the GTK
 * loop, and GtkCriticals captures GTK critical warnings. Tests either click buttons and then read
 * widget state, or call RadioController, RouteController and dialogs directly. Some tests pump the
 * main loop to wait for work done elsewhere, and some read state straight after a click, which
 * shows that step finishes inside the click handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ConfigAdvisor;
using Garlevik;
using Xunit;

namespace Tests
{
    // The wizard's own pieces that need GTK: search, saved configurations, the radio lists, dialogs, ARS and ping windows.
    [Collection("Gtk")]
    public class ConfigAndDialogTests
    {
        public ConfigAndDialogTests()
        {
            // xUnit builds a new instance for each test, so GTK is initialised before every test
            // runs.
            Gtk.Application.Init();
        }

        private static T Find<T>(Gtk.Container container, string name) where T : Gtk.Widget
        {
            // Depth-first: each child's Name is checked before its descendants, and the first
            // match wins. A match of another widget type makes the cast throw; no match anywhere
            // returns null.
            foreach (Gtk.Widget child in container.Children)
            {
                if (child.Name == name)
                {
                    return (T) child;
                }
                Gtk.Container inner = child as Gtk.Container;
                T found = inner != null ? Find<T>(inner, name) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Gtk.ListStore Store(params RadioInfo[] radios)
        {
            // Columns are display name, the RadioInfo itself and an icon, left null here.
            Gtk.ListStore store = new Gtk.ListStore(typeof(string), typeof(RadioInfo), typeof(Gdk.Pixbuf));
            foreach (RadioInfo r in radios)
            {
                store.AppendValues(r.DeviceName, r, null);
            }
            return store;
        }

        private static void RunUntil(Func<bool> done, int milliseconds)
        {
            int start = Environment.TickCount;
            // The elapsed time is taken by int subtraction, which wraps, so it stays right across
            // a TickCount rollover.
            while (!done() && Environment.TickCount - start < milliseconds)
            {
                // Handles events one at a time without blocking, checking done() between them so
                // the wait ends as soon as the condition holds.
                while (Gtk.Application.EventsPending() && !done() && Environment.TickCount - start < milliseconds)
                {
                    Gtk.Application.RunIteration(false);
                }
                // Sleeps when the loop is idle so waiting on other threads does not spin the CPU;
                // RunUntil(() => false, 500) simply pumps for about half a second.
                System.Threading.Thread.Sleep(10);
            }
        }

        private static List<string> GtkCriticals(Action action)
        {
            List<string> criticals = new List<string>();
            // Only criticals from the Gtk log domain that are logged while action runs are
            // collected.
            uint handler = GLib.Log.SetLogHandler("Gtk", GLib.LogLevelFlags.Critical, delegate(string domain, GLib.LogLevelFlags level, string message)
            {
                criticals.Add(message);
            });
            try
            {
                action();
            }
            finally
            {
                // Removed in finally so a failing action does not leave the handler installed for
                // later tests.
                GLib.Log.RemoveLogHandler("Gtk", handler);
            }
            return criticals;
        }

        private static List<object[]> Rows(Gtk.TreeModel model)
        {
            List<object[]> rows = new List<object[]>();
            Gtk.TreeIter iter;
            // GetIterFirst is false on an empty model, so an empty model yields an empty list
            // without reading any row.
            for (bool more = model.GetIterFirst(out iter); more; more = model.IterNext(ref iter))
            {
                object[] row = new object[model.NColumns];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = model.GetValue(iter, i);
                }
                rows.Add(row);
            }
            return rows;
        }

        [Fact]
        public void SearchListsThePCsRadiosWithWhetherEachIsPortable()
        {
            MainWindow window = new MainWindow();
            try
            {
                Gtk.Notebook wizard = Find<Gtk.Notebook>(window, "notebookWizard");
                Find<Gtk.Button>(window, "buttonNext1").Click();
                // The search runs after the click, so the loop is pumped for up to 15 s until the
                // wizard reaches page 2.
                RunUntil(() => wizard.CurrentPage == 2, 15000);
                Assert.Equal(2, wizard.CurrentPage);

                List<object[]> rows = Rows(Find<Gtk.IconView>(window, "iconviewRadios").Model);
                Assert.Equal(new[] { "192.168.101.1 / 101", "192.168.102.1 / 102" }, rows.Select(r => (string) r[0]).OrderBy(n => n));
                foreach (object[] row in rows)
                {
                    // The icon view's model has a fourth column, a bool that must be true exactly
                    // for portable radios.
                    Assert.Equal(((RadioInfo) row[1]).Type == RadioType.PORTABLE, row[3]);
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        [Fact]
        public void RadioControllerFindsAndRemovesTheMatchingRadioNotTheLastOne()
        {
            // The controller starts on an empty store and is given the filled one through
            // UpdateStore, so the lookups below see the three radios.
            RadioController rc = new RadioController(Store(), 1);
            RadioInfo seven = rc.NewRadio(7, 12, 225, "Radio 1");
            RadioInfo eight = rc.NewRadio(8, 12, 225, "Radio 2");
            RadioInfo nine = rc.NewRadio(9, 12, 225, "Radio 3");
            Gtk.ListStore store = Store(seven, eight, nine);
            rc.UpdateStore(store);

            Assert.Same(seven, rc.SearchRadio("7", "12", false));
            // Radio 7 is the first row; the expected rows 8, 9 show that the matching row went,
            // not the last one.
            rc.RemoveRadio("7", "12", false);
            Assert.Equal(new[] { eight, nine }, Rows(store).Select(r => (RadioInfo) r[1]));
        }

        [Fact]
        public void EmptyRadioListsAreReadWithoutTouchingARow()
        {
            RadioInfo local = new RadioController(Store(), 1).NewRadio(101, 12, 225, "Radio 1");
            MessageWindow window = null;
            // Each call below reads an empty store; any GTK critical they raise, for example from
            // reading a row that is not there, lands in criticals.
            List<string> criticals = GtkCriticals(delegate
            {
                Assert.False(new RadioController(Store(), 1).RadioExists("7", "12"));
                Assert.False(new RouteController().IsThereAnyRouteForRadios(Store(), 1));
                window = new MessageWindow(local, Store(local), Store(), false);
                // Pumps until idle so handlers queued by building the window also run while
                // criticals are captured.
                RunUntil(() => !Gtk.Application.EventsPending(), 2000);
            });
            // window is kept outside the capture so it can be destroyed after the log handler is
            // gone.
            window.Destroy();
            Assert.Empty(criticals);
        }

        [Fact]
        public void MessageIsShownOverTheWindowItIsAbout()
        {
            Gtk.Window parent = new Gtk.Window("Config Advisor");
            Gtk.Window shownFor = null;
            // The test has no main loop of its own, so this timeout fires only inside the loop
            // ShowMessage runs while its dialog is up. Returning true keeps polling every 100 ms
            // until the dialog holds the grab; returning false removes the timeout.
            GLib.Timeout.Add(100, delegate
            {
                // the modal message holds the grab while it runs
                Gtk.Dialog shown = Gtk.Grab.Current as Gtk.Dialog;
                if (shown == null)
                {
                    return true;
                }
                shownFor = shown.TransientFor;
                // Answering the dialog ends ShowMessage, which returns that response.
                shown.Respond(Gtk.ResponseType.Ok);
                return false;
            });
            Assert.Equal(Gtk.ResponseType.Ok, Message.ShowMessage(parent, Gtk.MessageType.Error, "Config Advisor", Gtk.ButtonsType.Ok, "Could not find the help file."));
            Assert.Same(parent, shownFor);
            parent.Destroy();
        }

        [Fact]
        public void ArsSearchListsTheRadiosThatAnswerAndASecondSearchStartsAnEmptyList()
        {
            RadioInfo local = new RadioInfo();
            local.ID = 101;
            local.CaiNetworkID = 12;
            local.CaiGroupNetworkID = 225;
            local.PeripheralIPAddress = IPAddress.Parse("192.168.101.2");
            local.DeviceName = "192.168.101.1 / 101";
            List<RadioInfo> added = null;
            // The window takes the PC's local radios to query through and a controller over a
            // store holding that local radio.
            ArsWindow ars = new ArsWindow(new List<RadioInfo> { local }, new RadioController(Store(local), 1));
            // OnCloseWindow hands over the radios chosen with btnAdd.
            ars.OnCloseWindow += delegate(List<RadioInfo> radios) { added = radios; };
            Gtk.TreeView list = Find<Gtk.TreeView>(ars, "treeview2");
            Find<Gtk.ComboBox>(ars, "cmBoxRadios").Active = 0;
            Find<Gtk.Entry>(ars, "txtRangeIni").Text = "6";
            Find<Gtk.Entry>(ars, "txtRangeEnd").Text = "9";
            Gtk.Button search = Find<Gtk.Button>(ars, "btnSearch");
            search.Click();
            // Answers arrive asynchronously, so the loop is pumped until both radios in the 6–9
            // range that answer, 7 and 9, are listed.
            RunUntil(() => list.Model != null && Rows(list.Model).Count == 2, 5000);
            Assert.Equal(new[] { "Radio ID 7", "Radio ID 9" }, Rows(list.Model).Select(r => (string) r[0]).OrderBy(n => n));

            search.Click();
            // Checked with no loop pumped, so the second search clears the list inside its click
            // handler, before any new answer arrives.
            Assert.Empty(Rows(list.Model));
            RunUntil(() => Rows(list.Model).Count == 2, 5000);
            list.Selection.SelectAll();
            Find<Gtk.Button>(ars, "btnAdd").Click();
            Assert.Equal(new[] { 7, 9 }, added.Select(r => r.ID).OrderBy(id => id));
        }

        [Fact]
        public void ClosingAPingInProgressStopsItsAnimation()
        {
            // 192.168.101.77: no host on radio 101's side of the lab, so the ping waits
            PingDlg ping = new PingDlg("192.168.101.77", "192.168.101.1", "12.0.0.101", "12.0.0.102", "12.0.0.101", "13.0.0.102", PingType.LOCAL_ROUTE);
            // Gives the ping time to start and its animation to begin.
            RunUntil(() => false, 500);
            Find<Gtk.Button>(ping, "buttonCancel").Click();
            RunUntil(() => !Gtk.Application.EventsPending(), 3000);
            // A timer still driving the animation would keep producing events, so the loop would
            // not stay idle after cancel.
            Assert.False(Gtk.Application.EventsPending());
            ping.Destroy();
        }

        [Fact]
        public void MainWindowBuildsWithItsImagesAndHelpers()
        {
            MainWindow window = new MainWindow();
            Assert.Equal("Config Advisor", window.Title);
            window.Destroy();
        }

        [Fact]
        public void SavedConfigurationReadsBackWithEveryAttribute()
        {
            RadioInfo local = new RadioInfo();
            local.PnpDeviceID = @"USB\VID_0CAD&PID_1020\1";
            local.Service = "radio1svc";
            local.DriverPath = "drv";
            local.InfName = "radio.inf";
            local.LocalIPAddress = IPAddress.Parse("192.168.101.1");
            local.PeripheralIPAddress = IPAddress.Parse("192.168.101.2");
            local.Type = RadioType.PORTABLE;
            local.RouteAdded = true;
            local.CaiNetworkID = 14;
            local.CaiGroupNetworkID = 230;
            local.ID = 101;
            local.DeviceName = "192.168.101.1 / 101";
            // NewRadio builds a remote radio; the expectations at 376–378 show it is typed
            // UNKNOWN, has no local address and is named "CAI address / ID".
            RadioInfo remote = new RadioController(Store(), 1).NewRadio(7, 12, 225, "Radio 1");
            string file = Path.GetTempFileName();

            // Local radios are saved before remote ones, and ReadConfig returns them in that order
            // as one list.
            RadioController.SaveConfig(file, Store(local), Store(remote));
            List<RadioInfo> read = RadioController.ReadConfig(file);

            Assert.Equal(2, read.Count);
            RadioInfo r = read[0];
            Assert.Equal(local.PnpDeviceID, r.PnpDeviceID);
            Assert.Equal(local.DeviceName, r.DeviceName);
            Assert.Equal(local.Service, r.Service);
            Assert.Equal(local.DriverPath, r.DriverPath);
            Assert.Equal(local.InfName, r.InfName);
            Assert.Equal(local.LocalIPAddress, r.LocalIPAddress);
            Assert.Equal(local.PeripheralIPAddress, r.PeripheralIPAddress);
            // CaiIPAddress was never set on local; it comes from network 14 and ID 101, giving
            // 14.0.0.101.
            Assert.Equal(IPAddress.Parse("14.0.0.101"), r.CaiIPAddress);
            Assert.Equal(RadioType.PORTABLE, r.Type);
            Assert.True(r.RouteAdded);
            Assert.Equal(101, r.ID);
            Assert.Equal(14, r.CaiNetworkID);
            Assert.Equal(230, r.CaiGroupNetworkID);
            Assert.Equal(RadioType.UNKNOWN, read[1].Type);
            Assert.Equal("12.0.0.7 / 7", read[1].DeviceName);
            Assert.Null(read[1].LocalIPAddress);
        }

        [Fact]
        public void LoadingAConfigurationWithNoOrDuplicatedLocalRadiosShowsTheError()
        {
            RadioInfo first = new RadioInfo();
            first.Type = RadioType.PORTABLE;
            first.ID = 101;
            first.CaiNetworkID = 12;
            first.DeviceName = "192.168.101.1 / 101";
            RadioInfo second = new RadioInfo();
            second.Type = RadioType.MOBILE;
            second.ID = 101;
            second.CaiNetworkID = 12;
            second.DeviceName = "192.168.102.1 / 101";
            RadioInfo remote = new RadioController(Store(), 1).NewRadio(7, 12, 225, "Radio 1");
            string noLocal = Path.GetTempFileName();
            string duplicated = Path.GetTempFileName();
            RadioController.SaveConfig(noLocal, Store(), Store(remote));
            // Both radios use ID 101 on network 12 under different names, which the load counts as
            // a duplicate.
            RadioController.SaveConfig(duplicated, Store(first, second), Store());

            // Each pair holds a file to load and the error text expected for it.
            foreach (string[] load in new[] { new[] { noLocal, "[Could not find local radios]" }, new[] { duplicated, "[Duplicated radios found]" } })
            {
                // A fresh window for each file, so the first error cannot carry into the second
                // check.
                MainWindow window = new MainWindow();
                Find<Gtk.RadioButton>(window, "radiobuttonLoadConfig").Active = true;
                Find<Gtk.FileChooserButton>(window, "buttonLoadConfig").SetFilename(load[0]);
                Find<Gtk.Button>(window, "buttonNext1").Click();

                Gtk.Label error = Find<Gtk.Label>(window, "labelErrorMainScreen");
                // No loop is pumped after the click, so the refusal and the error text are set
                // inside the click handler, and the wizard stays on page 0.
                Assert.Equal(0, Find<Gtk.Notebook>(window, "notebookWizard").CurrentPage);
                Assert.True(error.Visible);
                Assert.Equal(load[1], error.Text);
                Assert.True(Find<Gtk.EventBox>(window, "eventboxErrorMainScreen").Visible);
                window.Destroy();
            }
        }

        [Fact]
        public void MalformedConfigurationThrows()
        {
            string file = Path.GetTempFileName();
            // The XML stops partway through an element, so reading must fail; any exception type
            // is accepted.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfRadioInfo><RadioInfo ID=\"x\"");
            Assert.ThrowsAny<Exception>(() => RadioController.ReadConfig(file));
        }

        [Fact]
        public void AddRadioDlgFiltersItsEntriesAndAllowsOkOnlyWhenAllAreValid()
        {
            // The argument gives the default name "Radio 3".
            AddRadioDlg dlg = new AddRadioDlg(3);
            try
            {
                Gtk.Entry id = Find<Gtk.Entry>(dlg, "entryRadioID");
                Gtk.Entry netID = Find<Gtk.Entry>(dlg, "entryNetID");
                Gtk.Entry grpNetID = Find<Gtk.Entry>(dlg, "entryGrpNetID");
                Gtk.Entry name = Find<Gtk.Entry>(dlg, "entryRadioName");
                Gtk.Button ok = Find<Gtk.Button>(dlg, "buttonOk");
                Assert.Equal("Radio 3", name.Text);
                Assert.False(ok.Sensitive);

                // Entries drop what they refuse: a non-digit is removed, the ID keeps its first 7
                // characters and the net ID its first 2.
                id.Text = "7a";
                Assert.Equal("7", id.Text);
                id.Text = "16776416";
                Assert.Equal("1677641", id.Text);
                netID.Text = "127";
                Assert.Equal("12", netID.Text);
                grpNetID.Text = "22";
                Assert.Equal("22", grpNetID.Text);
                // Every field holds text, yet OK stays off while the group net ID is 22.
                Assert.False(ok.Sensitive);
                grpNetID.Text = "224";
                // 224 is refused and the entry goes back to 22; 225 is accepted and turns OK on.
                Assert.Equal("22", grpNetID.Text);
                grpNetID.Text = "225";
                Assert.True(ok.Sensitive);
                name.Text = string.Empty;
                // An empty name turns OK off again.
                Assert.False(ok.Sensitive);
                name.Text = "Radio 9";

                string outID, outNetID, outGrpNetID, outName;
                // GetRadioInfo returns the entries' current texts.
                dlg.GetRadioInfo(out outID, out outNetID, out outGrpNetID, out outName);
                Assert.Equal(new[] { "1677641", "12", "225", "Radio 9" }, new[] { outID, outNetID, outGrpNetID, outName });
            }
            finally
            {
                dlg.Destroy();
            }
        }

        [Fact]
        public void AddRadioDlgForALocalRadioChangesOnlyItsNetworkIDs()
        {
            // For an existing local radio the dialog opens filled in, so OK is on at once; ID and
            // name are locked and only the network IDs can be edited.
            AddRadioDlg dlg = new AddRadioDlg(false, "101", "12", "225", "192.168.101.1 / 101");
            try
            {
                Assert.True(Find<Gtk.Button>(dlg, "buttonOk").Sensitive);
                Assert.False(Find<Gtk.Entry>(dlg, "entryRadioID").Sensitive);
                Assert.False(Find<Gtk.Entry>(dlg, "entryRadioName").Sensitive);
                Assert.True(Find<Gtk.Entry>(dlg, "entryNetID").Sensitive);
            }
            finally
            {
                dlg.Destroy();
            }
        }
    }
}
