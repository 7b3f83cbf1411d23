/*
 * Lets the user pick an organisation and add or change its remotes. The list shows a fixed "ADD
 * NEW REMOTE" entry followed by each remote from Globals.orgRemotes as "number - serial". Picking
 * an entry fills the number and serial boxes and allows remotes to be accepted. The add button
 * sends the pair to the server with a blocking GET and, on success, updates the shared list and
 * redraws it. Several views are stored in Globals so that code outside this screen can write to
 * them.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Android.Net;
using Android.Media;
using Newtonsoft.Json;

namespace BTLoader
{
    [Activity(Label = "BT Loader - Vendor Portal", Icon = "@drawable/ic_launcher", Theme = "@style/Comb")]
    public class RemoteStoreAEDAct : Activity
    {
        /// <summary>
        /// Sized from the shared list when the activity object is built. refreshRemotes replaces it
        /// with a new array each time it runs.
        /// </summary>
        string[] remoteList = new string[Globals.orgRemotes.Count + 1];
        ListView remoteListView;
        ArrayAdapter<String> adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.remoteAddEditDel);
            Button SelectOrgBtn = FindViewById<Button>(Resource.Id.selectOrgBtn);

            Button remoteAddBtn = FindViewById<Button>(Resource.Id.remoteAddBtn);
            Globals.edtRemoteSerial = FindViewById<EditText>(Resource.Id.edtRemoteSerial);
            EditText edtRemoteNo = FindViewById<EditText>(Resource.Id.edtRemoteNo);
            remoteListView = FindViewById<ListView>(Resource.Id.remoteListView);
            Globals.btStatusPic2 = FindViewById<ImageView>(Resource.Id.btStatusPic2);
            Globals.resText2 = FindViewById<TextView>(Resource.Id.resText2);
            Globals.resText2.Visibility = Android.Views.ViewStates.Visible;

            refreshRemotes();

            // Remotes are refused until the user picks a list entry, which turns this back on.
            Globals.canAcceptRemotes = false;
            Globals.encodeList = "ORG";

            Globals.btStatusPic2.Click += (sender, e) =>
            {
                Globals.bTEncode.enabeBluetooth();
            };


            remoteListView.ItemClick += (sender, e) =>
            {
                // Entries other than the first are split at the last '-', following the "number -
                // serial" format that refreshRemotes writes. In "12 - ABC" the dash is at index 3,
                // so the number is characters 0 to 1, "12", and the serial starts at index 5,
                // "ABC".
                string s = ((TextView)e.View).Text;
                if (s.Equals("ADD NEW REMOTE"))
                {

                    Globals.canAcceptRemotes = true;
                    edtRemoteNo.Text = "";
                    Globals.edtRemoteSerial.Text = "Encode on BT Loader";
                } else
                {
                    Globals.canAcceptRemotes = true;
                    edtRemoteNo.Text = s.Substring(0, s.LastIndexOf('-') - 1);
                    Globals.edtRemoteSerial.Text = s.Substring(s.LastIndexOf('-') + 2);
                }
            };

            SelectOrgBtn.Click += (object sender, EventArgs e) =>
            {
                Intent nextScreen = new Intent(this, typeof(OrganisationListAct));

                this.StartActivity(nextScreen);
            };

            remoteAddBtn.Click += (object sender, EventArgs e) =>
            {
                // The serial and number are URL-escaped and joined with '|' after the organisation
                // ID. The auth argument is empty, so the header carries only "Basic ". The call
                // blocks until the server replies.
                string ret = BackendComms.DoGet(Globals.serverUrl + "?sremote-" + Globals.selectedBtOrg.OrgId
                                  + "|" + Uri.EscapeDataString(Globals.edtRemoteSerial.Text) +
                                  "|" + Uri.EscapeDataString(edtRemoteNo.Text), "");

                if (BackendComms.postError) {
                    Toast.MakeText(Globals.mainContext, ret, ToastLength.Short).Show();
                    return;
                }
                // A reply starting with ERROR is shown without its first six characters, so
                // "ERROR:bad number" displays "bad number".
                if (ret.StartsWith("ERROR")) {
                    Toast.MakeText(Globals.mainContext, ret.Substring(6), ToastLength.Short).Show();
                    return;
                }

                BTLoaderOrgRemote mr = new BTLoaderOrgRemote();
                mr.Id = 0;
                mr.OrgId = Globals.selectedBtOrg.OrgId;
                mr.RemoteId = edtRemoteNo.Text;
                mr.RemoteSerial = Globals.edtRemoteSerial.Text;

                // The portal changes the serial of a number it holds already: that entry is replaced.
                Globals.orgRemotes.RemoveAll(r => r.RemoteId == mr.RemoteId);
                Globals.orgRemotes.Add(mr);
                refreshRemotes();

            };
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.options_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_back:
                    // FinishAffinity closes this activity together with the activities below it in
                    // the task that share its affinity.
                    FinishAffinity();
                    return true;
                case Resource.Id.menu_about:
                    StartActivity(new Intent(this, typeof(PopAbout)));
                    return true;

            }
            return base.OnOptionsItemSelected(item);

        }

        public void refreshRemotes()
        {
            // Index 0 is the add entry, so list position i+1 shows orgRemotes[i]. A new adapter is
            // built on each call rather than refreshing the old one.
            remoteList = new string[Globals.orgRemotes.Count + 1];
            remoteList[0] = "ADD NEW REMOTE";
            for (int i = 0; i < Globals.orgRemotes.Count; i++)
            {
                remoteList[i+1] = Globals.orgRemotes[i].RemoteId + " - " + Globals.orgRemotes[i].RemoteSerial;
            }
            adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleListItem1, remoteList);
            remoteListView.Adapter = adapter;
        }
    }
}
