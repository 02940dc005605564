using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ConfigAdvisor;
using Garlevik;
using Xunit;

namespace Tests
{
    // The wizard's own pieces that need GTK: saved configurations and AddRadioDlg.
    [Collection("Gtk")]
    public class ConfigAndDialogTests
    {
        public ConfigAndDialogTests()
        {
            Gtk.Application.Init();
        }

        private static T Find<T>(Gtk.Container container, string name) where T : Gtk.Widget
        {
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
            Gtk.ListStore store = new Gtk.ListStore(typeof(string), typeof(RadioInfo), typeof(Gdk.Pixbuf));
            foreach (RadioInfo r in radios)
            {
                store.AppendValues(r.DeviceName, r, null);
            }
            return store;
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
            RadioInfo remote = new RadioController(Store(), 1).NewRadio(7, 12, 225, "Radio 1");
            string file = Path.GetTempFileName();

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
            RadioController.SaveConfig(duplicated, Store(first, second), Store());

            foreach (string[] load in new[] { new[] { noLocal, "[Could not find local radios]" }, new[] { duplicated, "[Duplicated radios found]" } })
            {
                MainWindow window = new MainWindow();
                Find<Gtk.RadioButton>(window, "radiobuttonLoadConfig").Active = true;
                Find<Gtk.FileChooserButton>(window, "buttonLoadConfig").SetFilename(load[0]);
                Find<Gtk.Button>(window, "buttonNext1").Click();

                Gtk.Label error = Find<Gtk.Label>(window, "labelErrorMainScreen");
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
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfRadioInfo><RadioInfo ID=\"x\"");
            Assert.ThrowsAny<Exception>(() => RadioController.ReadConfig(file));
        }

        [Fact]
        public void AddRadioDlgFiltersItsEntriesAndAllowsOkOnlyWhenAllAreValid()
        {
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

                id.Text = "7a";
                Assert.Equal("7", id.Text);
                id.Text = "16776416";
                Assert.Equal("1677641", id.Text);
                netID.Text = "127";
                Assert.Equal("12", netID.Text);
                grpNetID.Text = "22";
                Assert.Equal("22", grpNetID.Text);
                Assert.False(ok.Sensitive);
                grpNetID.Text = "224";
                Assert.Equal("22", grpNetID.Text);
                grpNetID.Text = "225";
                Assert.True(ok.Sensitive);
                name.Text = string.Empty;
                Assert.False(ok.Sensitive);
                name.Text = "Radio 9";

                string outID, outNetID, outGrpNetID, outName;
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
