using Android.App;
using Xunit;

namespace BTLoader.Tests
{
    public class RemoteTests
    {
        // Logged in, at John Smith's remotes ("1 - 19088743").
        static void OpenJohnsRemotes()
        {
            App.Login();
            Driver.Pick(Resource.Id.complexListView, 0);
            Driver.Pick(Resource.Id.unitlistView, 0);
            Driver.Pick(Resource.Id.personslistView, 0);
        }

        [Fact]
        public void APersonsRemoteIsAddedFromTheLoaderAndItsSerialChanged()
        {
            OpenJohnsRemotes();
            // Position 0 is the "ADD NEW REMOTE" row; its serial field shows a prompt until the
            // loader sends a serial.
            Driver.Pick(Resource.Id.remoteListView, 0);
            Assert.Equal("Encode on BT Loader", App.Text(Resource.Id.edtRemoteSerial));
            Driver.HoldRemote(19088744);
            Assert.Equal("19088744", App.Text(Resource.Id.edtRemoteSerial));
            Assert.Equal("19088744", App.Text(Resource.Id.resultTxt2));
            Driver.Type(Resource.Id.edtRemoteNo, "2");
            Driver.Tap(Resource.Id.btnSaveRemote);
            Assert.Contains("  1. 1 - 19088743\n  2. 2 - 19088744\n", Driver.Screen());
            // The selected person is the same object as the one in bTLoaderData, so the saved
            // remote shows up in both.
            Assert.Same(Globals.selectedBtPerson, Globals.bTLoaderData.Orgs[0].Units[0].Persons[0]);
            Assert.Equal(2, Globals.selectedBtPerson.Remotes.Count);

            Driver.Pick(Resource.Id.remoteListView, 1);
            Assert.Equal("1", App.Text(Resource.Id.edtRemoteNo));
            Assert.Equal("19088743", App.Text(Resource.Id.edtRemoteSerial));
            Driver.HoldRemote(2000000);
            Driver.Tap(Resource.Id.btnSaveRemote);
            Assert.Contains("  1. 1 - 2000000\n  2. 2 - 19088744\n", Driver.Screen());

            // A new remote with no remote number typed sends an empty third argument, which the
            // portal's Numbers check refuses with the message shown as a toast.
            Driver.Pick(Resource.Id.remoteListView, 0);
            Driver.HoldRemote(3000000);
            Driver.Tap(Resource.Id.btnSaveRemote);
            Assert.Equal("Id, serial and remote number must be numbers.", Driver.Toasts.Last());

            App.StopPortal();
            Driver.Tap(Resource.Id.btnSaveRemote);
            // When the portal is unreachable, the save reports the exception as a toast instead of
            // a portal message.
            Assert.StartsWith("Exception : ", Driver.Toasts.Last());

            Driver.Menu(Resource.Id.action_about);
            Assert.IsType<PopAbout>(App.Current);
            Driver.Back();
            Driver.Menu(Resource.Id.action_close);
            Assert.Null(App.Current);
        }

        [Fact]
        public void TheUnitListOpensTheOrgsStockRemotesWhereARemoteIsAdded()
        {
            App.Login();
            Driver.Pick(Resource.Id.complexListView, 0);
            Driver.Tap(Resource.Id.btnOrgRemotes);
            Assert.IsType<RemoteStoreAEDAct>(App.Current);

            Driver.Pick(Resource.Id.remoteListView, 0);
            Driver.HoldRemote(123456);
            Driver.Type(Resource.Id.edtRemoteNo, "5");
            Driver.Tap(Resource.Id.remoteAddBtn);
            Assert.Contains("  0. ADD NEW REMOTE\n  1. 5 - 123456\n", Driver.Screen());
            // The app itself refuses a serial that is already in the list, before anything is
            // sent.
            Driver.HoldRemote(123456);
            Assert.Equal("123456 Already exists.", Driver.Toasts.Last());

            // 4660 is not on this list but is used elsewhere in the portal's data, so the refusal
            // comes from the portal's check across all remotes.
            Driver.HoldRemote(4660);
            Driver.Type(Resource.Id.edtRemoteNo, "6");
            Driver.Tap(Resource.Id.remoteAddBtn);
            Assert.Equal("Serial 4660 is already in use.", Driver.Toasts.Last());
            Assert.DoesNotContain("6 - 4660", Driver.Screen());
            App.StopPortal();
            Driver.Tap(Resource.Id.remoteAddBtn);
            // With the portal stopped, the failed add still leaves the remote off the list.
            Assert.DoesNotContain("6 - 4660", Driver.Screen());

            // This screen's About entry uses the menu_about id rather than action_about.
            Driver.Menu(Resource.Id.menu_about);
            Assert.IsType<PopAbout>(App.Current);
            Driver.Back();
            Driver.Tap(Resource.Id.selectOrgBtn);
            Assert.IsType<OrganisationListAct>(App.Current);
        }

        [Fact]
        public void TheReaderTakesGoodPacketsOnlyOnceAPickAcceptsThem()
        {
            OpenJohnsRemotes();
            Driver.HoldRemote(5000000);
            // Before any list pick, a serial from the loader is ignored and the field stays empty.
            Assert.Equal("", App.Text(Resource.Id.edtRemoteSerial));

            Driver.Pick(Resource.Id.remoteListView, 0);
            byte[] corrupt = Driver.Packet(6000000);
            // A single flipped bit inside the packet must be rejected, so the field keeps its
            // prompt.
            corrupt[12] ^= 1;
            Driver.Send(corrupt);
            Assert.Equal("Encode on BT Loader", App.Text(Resource.Id.edtRemoteSerial));

            Driver.HoldRemote(19088743);
            Assert.Equal("19088743 Already exists.", Driver.Toasts.Last());
            Assert.Equal("Encode on BT Loader", App.Text(Resource.Id.edtRemoteSerial));

            // A low-battery flag still lets the serial through but also shows a warning toast.
            Driver.HoldRemote(7000000, lowBattery: true);
            Assert.Equal("Remote battery low.", Driver.Toasts.Last());
            Assert.Equal("7000000", App.Text(Resource.Id.edtRemoteSerial));

            // a top hex digit above 9: 0xA000001
            Driver.HoldRemote(167772161);
            Assert.Equal("167772161", App.Text(Resource.Id.edtRemoteSerial));

            // the link drops: the reader closes the socket, and a reconnect reads again
            Driver.DropLink();
            App.WaitForStatus("Socket Closed");
            // Tapping the status picture reconnects the loader after the link is lost.
            Driver.Tap(Resource.Id.btStatusPic2);
            App.WaitForStatus("btloader-01 connected");
            Driver.HoldRemote(8000000);
            Assert.Equal("8000000", App.Text(Resource.Id.edtRemoteSerial));
        }
    }
}
