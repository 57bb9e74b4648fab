/*
 * Drives the WIFI SELECTION tab of the Program page through AppRun. After each step it reads the
 * controller's WES display parameter and its station status, to check that the router connection
 * was made or dropped. The first test connects a programmed controller and then disconnects it.
 * The second test is refused twice, first for a missing CID and then for a wrong key. Between the
 * two refusals the CID changes while the app is paused, which shows that resume reads the CID
 * again.
 */
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Program's second tab, WIFI SELECTION: the controller's router connection.</summary>
    public class PreregisterTests
    {
        [Fact]
        public void SendWifiConnectsAProgrammedControllerAndChangeWifiDisconnectsIt()
        {
            using var run = new AppRun();
            run.Controller.Cid = 100234;
            // Waiting for Guest-Open makes sure the network list is on screen before a network is
            // tapped.
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Program").Do("tap WIFI SELECTION").WaitFor("Guest-Open");

            // A successful SEND WIFI leaves the chosen SSID in WES and STA_GOT_IP as the
            // controller's station status.
            run.Do("tap Warehouse-AP").Do("type 4 north-dock-7").Do("tap SEND WIFI").WaitFor("Connected to Warehouse-AP");
            Assert.Equal("Warehouse-AP", run.Controller.Disp("WES"));
            Assert.Equal("STA_GOT_IP", run.Controller.StationStatus);

            // CHANGE WIFI needs the yes confirmation, and afterwards WES is empty, the station is
            // disconnected and the network list is shown again.
            run.Do("ok").Do("tap CHANGE WIFI").Do("yes").WaitFor("Disconnected").Do("ok").WaitFor("Guest-Open");
            Assert.Equal("", run.Controller.Disp("WES"));
            Assert.Equal("STA_DISCONNECTED", run.Controller.StationStatus);
        }

        [Fact]
        public void UnprogrammedControllerAndWrongPasswordAreRefused()
        {
            using var run = new AppRun();
            run.Controller.Data.Boards[0]["FW REVISION"] = "35";   // CID 0 and no newer firmware: Program opens
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Program").Do("tap WIFI SELECTION").WaitFor("Guest-Open");
            // With CID 0 the refusal asks for programming first, so the wrong key plays no part
            // yet and WES stays empty.
            run.Do("tap Warehouse-AP").Do("type 4 wrong-key").Do("tap SEND WIFI").WaitFor("Please program the device before connecting to the router");
            run.Do("ok");
            Assert.Equal("", run.Controller.Disp("WES"));

            // programmed meanwhile: returning to the app reads its CID again
            run.Do("pause");
            // The CID is set only while the app is paused, so the different message after resume
            // shows it was read again; the wrong key then leaves the station disconnected.
            run.Controller.Cid = 100234;
            run.Do("resume").Do("tap SEND WIFI").WaitFor("Unable to connect to Warehouse-AP");
            Assert.Equal("STA_DISCONNECTED", run.Controller.StationStatus);
        }
    }
}
