/*
 * Covers the Bluetooth start-up paths. One paired loader connects by itself, and several show a
 * list to pick from. It also covers no paired loader, an adapter that is switched off, and a
 * loader out of range that connects on retry.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

namespace BTLoader.Tests
{
    public class BluetoothTests
    {
        [Fact]
        public void OnePairedLoaderConnectsAtStart()
        {
            App.Start("btloader-01");
            App.WaitForStatus("btloader-01 connected");
        }

        [Fact]
        public void WithSeveralLoadersTheListShowsAndAPickConnects()
        {
            App.Start("btloader-01,btloader-02");
            App.WaitForStatus("Select BT Loader from list");
            // Rows are listed by position with name and address, so btloader-02 is at position 1,
            // which the next line picks.
            Assert.Contains("  1. btloader-02 | 00:15:83:00:00:02", Driver.Screen());

            Driver.Pick(Resource.Id.btDeviceList, 1);

            Assert.Equal("btloader-02 found. Connecting...", App.Text(Resource.Id.resText));
            App.WaitForStatus("btloader-02 connected");
            // Once a loader is connected, both the device list and the Bluetooth button are
            // hidden.
            Assert.Equal(ViewStates.Gone, Driver.Run(() => Globals.btDeviceList.Visibility));
            Assert.Equal(ViewStates.Gone, Driver.Run(() => Globals.bTEncode.buttonBT.Visibility));
        }

        [Fact]
        public void NoLoaderAdapterOffAndOutOfRange()
        {
            App.Start("");
            App.WaitForStatus("BT Loader not found.");

            App.Start(adapter: "off");
            Assert.Equal("Enabling Bluetooth adapter.", App.Text(Resource.Id.resText));
            App.WaitForStatus("btloader-01 connected");

            App.Start(outOfRange: "btloader-01");
            App.WaitForStatus("Unable to connect to btloader-01");
            // The variable is cleared before the retry; otherwise the tap on buttonBT would meet
            // the same out-of-range loader again.
            Environment.SetEnvironmentVariable("BT_OUT_OF_RANGE", null);
            Driver.Tap(Resource.Id.buttonBT);
            App.WaitForStatus("btloader-01 connected");
        }
    }
}
