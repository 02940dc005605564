/*
 * Runs jobs against the lab radios and against the PC's routing table: XCMP sessions that read a
 * radio's ID and serial or are refused, radio discovery through GetRadioInfo with a WMI stub
 * directory taken from an environment variable, and adding, reading back and moving routes. The
 * assembly-level attribute turns off parallel test runs for the whole test assembly. These tests
 * change shared state, such as environment variables and system routes, as do the other test
 * classes with the ArsController singleton and GTK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ConfigAdvisor;
using Garlevik;
using Garlevik.Xcmp;
using Garlevik.Xcmp.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Jobs that reach the radios: run under stubs/lab.sh (radio 101 at 192.168.101.1, radio 102 at 192.168.102.1).
    public class LabTests
    {
        /// <summary>
        /// Passed as the third argument to Connect in both XCMP tests.
        /// </summary>
        private const string Delta = "9E3779B9";

        [Fact]
        public void XcmpWithTheRightKeyReadsTheRadiosIDAndSerialNumber()
        {
            Xcmp x = new Xcmp();
            int id = 0;
            string serial = null;
            // The reads are chained: on connect the ID is asked for, its reply asks for the
            // serial, and the serial's reply disconnects, which ends Join.
            x.OnConnect += delegate
            {
                x.SendXcmpRadioStatusRequest(StatusCondition.ReadRadioID, null, null);
            };
            x.OnMessageReceived += delegate(XcmpMessage message, object state)
            {
                // Every message reaching this handler is treated as a status reply, and any reply
                // that is not the ID read counts as the serial.
                XcmpRadioStatusReply reply = (XcmpRadioStatusReply) message;
                if (reply.Condition == StatusCondition.ReadRadioID)
                {
                    id = reply.RadioID;
                    x.SendXcmpRadioStatusRequest(StatusCondition.ReadSerialNumber, null, null);
                }
                else
                {
                    serial = reply.SerialNumber;
                    x.Disconnect();
                }
            };
            // The right key comes from XNL_AUTH_KEY, so it is not part of the test.
            x.Connect("192.168.101.1", Environment.GetEnvironmentVariable("XNL_AUTH_KEY"), Delta);
            // Waits up to 5 s for the session to finish; if it does not, the asserts fail on what
            // was read so far.
            x.Join(5000);
            Assert.Equal(101, id);
            Assert.Equal("SN101A0001", serial);
        }

        [Fact]
        public void XcmpWithAWrongKeyIsRefused()
        {
            Xcmp x = new Xcmp();
            bool connected = false;
            List<XcmpError> errors = new List<XcmpError>();
            x.OnConnect += delegate { connected = true; };
            x.OnError += delegate(XcmpError error) { errors.Add(error); };
            x.Connect("192.168.102.1", "01234567 89ABCDEF 01234567 89ABCDEF", Delta);
            x.Join(5000);
            Assert.False(connected);
            // Radio 102 refuses this key, so OnConnect never fires and the failure is reported as
            // ConnectionFailure.
            Assert.Contains(XcmpError.ConnectionFailure, errors);
        }

        [Fact]
        public void GetRadioInfoFindsBothRadiosWithTheirIDsAndTypes()
        {
            // Ordered by ID, so radio 101 is index 0 and radio 102 is index 1.
            List<RadioInfo> radios = RadioInfo.GetRadioInfo().OrderBy(r => r.ID).ToList();
            Assert.Equal(new[] { 101, 102 }, radios.Select(r => r.ID).ToArray());
            Assert.Equal(new[] { RadioType.PORTABLE, RadioType.MOBILE }, radios.Select(r => r.Type).ToArray());
            Assert.Equal("192.168.101.1 / 101", radios[0].DeviceName);
            Assert.Equal(IPAddress.Parse("192.168.102.2"), radios[1].PeripheralIPAddress);
            Assert.Equal("SN102B0002", radios[1].SerialNumber);
        }

        [Fact]
        public void RadiosOfOneModelSharingAFriendlyNameDoNotStopTheSearch()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Two devices with different PNP device IDs but the same Name and Service, in a
            // tab-separated table read from the stub directory.
            File.WriteAllText(Path.Combine(dir, "Win32_PnPEntity.tsv"), "PNPDeviceID\tName\tService\n" +
                "USB\\VID_0CAD&PID_1020\\6&1&0&1\tradio1\tgarlevikusb\nUSB\\VID_0CAD&PID_1020\\6&2&0&2\tradio1\tgarlevikusb\n");
            string stubDir = Environment.GetEnvironmentVariable("WMI_STUB_DIR");
            Environment.SetEnvironmentVariable("WMI_STUB_DIR", dir);
            try
            {
                // The search finishes and returns radio 101 instead of failing on the repeated
                // name.
                Assert.Equal(new[] { 101 }, RadioInfo.GetRadioInfo().Select(r => r.ID).ToArray());
            }
            finally
            {
                // Restored in finally so later tests read the original stub directory.
                Environment.SetEnvironmentVariable("WMI_STUB_DIR", stubDir);
            }
        }

        [Fact]
        public void RoutesAddedForARadioAreReadBackAndMoveWithItsNetworkIDs()
        {
            RadioInfo radio = new RadioInfo();
            radio.ID = 101;
            radio.LocalIPAddress = IPAddress.Parse("192.168.101.1");
            List<Route> routes = new List<Route>();
            foreach (string net in new[] { "12.0.0.0", "13.0.0.0", "225.0.0.0" })
            {
                Route route = new Route();
                route.ip1 = net;
                route.mask = "255.0.0.0";
                route.ip2 = "192.168.101.1";
                routes.Add(route);
            }
            try
            {
                // Checked before adding, so the true at 659 proves this test's routes are what is
                // found.
                Assert.False(new RouteController().RouteAddedForRadio(radio));
                // 0 means all three routes were added.
                Assert.Equal(0, new RouteController().AddRouteToSystem(routes, null, false));

                // A new controller reads the routes back from the system rather than from what was
                // just added.
                RouteController reader = new RouteController();
                Assert.True(reader.RouteAddedForRadio(radio));
                Assert.Equal(Util.IPInNumber("255.0.0.0"), reader.GetMaskForRadio(radio));
                Assert.Equal(new[] { "12.0.0.0", "13.0.0.0", "225.0.0.0" }, reader.GetRoutes(radio).Select(r => r.ip1).OrderBy(s => s));

                // Moving to networks 14 and 230 shifts each route: 12 → 14, 13 → 15 (network + 1),
                // 225 → 230.
                Assert.Equal(0, new RouteController().UpdateRoutes(radio, 14, 230));
                Assert.Equal(new[] { "14.0.0.0", "15.0.0.0", "230.0.0.0" }, new RouteController().GetRoutes(radio).Select(r => r.ip1).OrderBy(s => s));
            }
            finally
            {
                // Deletes all six possible networks whatever step failed, so no test route is left
                // on the PC.
                foreach (string net in new[] { "12.0.0.0", "13.0.0.0", "225.0.0.0", "14.0.0.0", "15.0.0.0", "230.0.0.0" })
                {
                    Util.DeleteRoute(net, "255.0.0.0", false);
                }
            }
        }
    }
}
