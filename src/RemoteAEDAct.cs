/*
 * Shows the remotes of the person held in Globals.selectedBtPerson, lets the user pick one or
 * start a new one, and saves the number and serial through a backend GET request. The list, the
 * shared Globals fields and the person record are set up in OnCreate. A list tap prepares the edit
 * fields and sets Globals.canAcceptRemotes. A save sends the fields, replaces the selected person
 * with the server's reply, rebuilds the list and swaps the updated person into the
 * Globals.bTLoaderData tree.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;
using Newtonsoft.Json;

namespace BTLoader
{
	[Activity(Label = "BT Loader - Comb Portal", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/Comb")]
	public class RemoteAEDAct : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView(Resource.Layout.RemoteAEDLayout);

            Button btnAddOrg = FindViewById<Button>(Resource.Id.btnAddOrg);
            Button btnSaveRemote = FindViewById<Button>(Resource.Id.btnSaveRemote);
            // The serial field, status image and result text are stored in Globals rather than
            // locals, so code outside this activity can reach them.
            Globals.edtRemoteSerial = FindViewById<EditText>(Resource.Id.edtRemoteSerial);
            EditText edtRemoteNo = FindViewById<EditText>(Resource.Id.edtRemoteNo);
            ListView remoteListView = FindViewById<ListView>(Resource.Id.remoteListView);
            Globals.btStatusPic2 = FindViewById<ImageView>(Resource.Id.btStatusPic2);
            Globals.resText2 = FindViewById<TextView>(Resource.Id.resultTxt2);
            Globals.resText2.Visibility = ViewStates.Visible;

            // The array is one longer than the remote count because slot 0 holds the "ADD NEW
            // REMOTE" entry: with 2 remotes it has 3 entries, and remote i goes to slot i+1.
            String[] remoteList = new String[Globals.selectedBtPerson.Remotes.Count+1];
            remoteList[0] = "ADD NEW REMOTE";
            for (int i = 0; i < Globals.selectedBtPerson.Remotes.Count; i++)
                remoteList[i+1] = Globals.selectedBtPerson.Remotes[i].RemoteId + " - " + Globals.selectedBtPerson.Remotes[i].RemoteSerial;
            ArrayAdapter<String> adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleListItem1, remoteList);
            remoteListView.Adapter = adapter;
            // Remotes are not accepted until a list item is tapped; both tap branches set this
            // flag to true.
            Globals.canAcceptRemotes = false;
            // A remote read is checked against this person's remotes.
            Globals.encodeList = "PERSON";

			Globals.btStatusPic2.Click += (object sender, EventArgs e) =>
            {
                // Tapping the status image calls enabeBluetooth on the shared encoder.
                Globals.bTEncode.enabeBluetooth();
            };

            remoteListView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                string remote = ((TextView)e.View).Text;
                // The choice is made by comparing the tapped row's text with the literal used for
                // slot 0.
                if (remote.Equals("ADD NEW REMOTE"))
                {
                    Globals.canAcceptRemotes = true;
                    edtRemoteNo.Text = "";
                    Globals.edtRemoteSerial.Text = "Encode on BT Loader";
                }
                else
                {
                    Globals.canAcceptRemotes = true;
                    // With "12 - ABC", LastIndexOf gives 3, so the number is "12" (the space
                    // before the dash is dropped) and the serial is "ABC", after the "- ".
                    edtRemoteNo.Text = remote.Substring(0, remote.LastIndexOf("-") - 1);
                    Globals.edtRemoteSerial.Text = remote.Substring(remote.LastIndexOf("-") + 2);
                }
            };

			btnAddOrg.Click += (object sender, EventArgs e) =>
            {
                Intent myIntent = new Intent(this, typeof(OrganisationListAct));
                StartActivity(myIntent);
            };

			btnSaveRemote.Click += (object sender, EventArgs e) =>
            {
                // The request joins the person id, serial and number with "|" after "premote-";
                // only the serial and number are URL-escaped.
                String ret = BackendComms.DoGet(Globals.serverUrl + "?premote-" + Globals.selectedBtPerson.PersonId + "|" + Uri.EscapeDataString(Globals.edtRemoteSerial.Text) + "|" + Uri.EscapeDataString(edtRemoteNo.Text), "");
                if (BackendComms.postError)
                {
                    // The request failed: ret holds the reason.
                    Toast.MakeText(Globals.mainContext, ret, ToastLength.Short).Show();
                }
                else if (ret.StartsWith("ERROR"))
                {
                    // Substring(6) drops the first six characters, so a reply of "ERROR:bad" shows
                    // "bad".
                    var toast = Toast.MakeText(Globals.mainContext, ret.Substring(6), ToastLength.Short);
                    toast.Show();
                }
                else
                {
                    // On success the reply is parsed as the whole person, and the list is rebuilt
                    // in the same way as in OnCreate.
                    Globals.selectedBtPerson = JsonConvert.DeserializeObject<BTLoaderUnitPerson>(ret);
                    remoteList = new String[Globals.selectedBtPerson.Remotes.Count + 1];
                    remoteList[0] = "ADD NEW REMOTE";
                    for (int i = 0; i < Globals.selectedBtPerson.Remotes.Count; i++)
                        remoteList[i + 1] = Globals.selectedBtPerson.Remotes[i].RemoteId + " - " + Globals.selectedBtPerson.Remotes[i].RemoteSerial;
                    adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleListItem1, remoteList);
                    remoteListView.Adapter = adapter;
                    for (int i = 0; i < Globals.bTLoaderData.Orgs.Count; i++)
                    {
                        for (int j = 0; j < Globals.bTLoaderData.Orgs[i].Units.Count; j++)
                        {
                            for (int k = 0; k < Globals.bTLoaderData.Orgs[i].Units[j].Persons.Count; k++)
                            {
                                if (Globals.bTLoaderData.Orgs[i].Units[j].Persons[k].PersonId == Globals.selectedBtPerson.PersonId)
                                {
                                    Globals.bTLoaderData.Orgs[i].Units[j].Persons[k] = Globals.selectedBtPerson;
                                    // This break leaves only the person loop, so the remaining
                                    // units and organisations are still scanned.
                                    break;
                                }
                            }
                        }
                    }
                }
            };
        }

		/// <summary>
		/// The menu comes from mainmenu; its about and close items are handled in
		/// OnOptionsItemSelected.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.mainmenu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Resource.Id.action_about)
			{
				StartActivity(new Intent(this, typeof(PopAbout)));
				return true;
			}
			if (id == Resource.Id.action_close)
			{
				// FinishAffinity finishes this activity and the activities below it in the task
				// that share its affinity.
				FinishAffinity();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

        public void refreshRemotes()
        {
        }
	}

}
