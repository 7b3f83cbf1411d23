/*
 * Lists the organisations from the login data as "Name - Id" rows, narrowed to names that start
 * with the search text as it changes. Tapping a row recovers the id from the row text, fetches
 * that organisation's units from the server, stores them in the shared data tree and selection,
 * and opens UnitListAct. A failed request or an unreadable reply shows PopError and stays on this
 * screen.
 */
using System;
using Android.Bluetooth;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Text;
using Newtonsoft.Json;
using Android.Media;
using System.Net.NetworkInformation;
using Android;
using System.Timers;
using Android.Graphics;

namespace BTLoader
{
    [Activity(Label = "BT Loader - Northwind Portal", Icon = "@drawable/ic_launcher", Theme = "@style/Comb")]
    public class OrganisationListAct : Activity
    {
        ListView complexListView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set our view from the "organisationlist" layout resource
            SetContentView(Resource.Layout.organisationlist);

            // Grab our controls...
            EditText searchText = FindViewById<EditText>(Resource.Id.searchText);
            // Kept as a field because refreshComplexList replaces its adapter on every search
            // change.
            complexListView = FindViewById<ListView>(Resource.Id.complexListView);

            // Refresh the complex list...
            refreshComplexList("");

            complexListView.ItemClick += (sender, e) =>
            {
                // The id follows the last "-" plus one space: in "Rose Court - 42" the dash is at
                // index 11, so the text from index 13 is "42". Using the last dash lets names that
                // contain dashes still work.
                string item = ((TextView)e.View).Text;
                // Find complex and store...
                for (int i = 0; i < Globals.bTLoaderData.Orgs.Count; i++)
                {
                    if (Globals.bTLoaderData.Orgs[i].OrgId.ToString().Equals(item.Substring(item.LastIndexOf("-") + 2)))
                    {
                        Globals.selectedBtOrg = Globals.bTLoaderData.Orgs[i];
                        // The organisation is selected before the request, so it stays selected
                        // even if the request fails.
                        string responseText = BackendComms.DoGet(Globals.serverUrl + "?funitlst-" + Globals.bTLoaderData.Orgs[i].OrgId.ToString(), "");
                        BTLoaderOrganisation org = null;
                        try
                        {
                            // A reply that does not deserialise leaves org null, which the check
                            // below treats the same as a request error.
                            org = JsonConvert.DeserializeObject<BTLoaderOrganisation>(responseText);
                        }
                        catch
                        {
                        }
                        if (BackendComms.postError || org == null)
                        {
                            Globals.errorMsg = "Error on Unit List Service.";
                            Intent errorIntent = new Intent(this, typeof(PopError));
                            StartActivity(errorIntent);
                            return;
                        }
                        // Only Units is taken from the reply; the organisation's other fields from
                        // login stay as they were.
                        Globals.bTLoaderData.Orgs[i].Units = org.Units;
                        break;
                    }
                }
                Intent unitIntent = new Intent(this, typeof(UnitListAct));
                StartActivity(unitIntent);
            };

            // The list is rebuilt after every edit, so each keystroke narrows or widens it at
            // once.
            searchText.AfterTextChanged += (sender, e) =>
            {
                string searchFilter = searchText.Text;
                refreshComplexList(searchFilter);
            };


        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.mainmenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_about:
                    Intent aboutIntent = new Intent(this, typeof(PopAbout));
                    StartActivity(aboutIntent);
                    return true;
                case Resource.Id.action_close:
                    // Finishes every activity in the task but leaves the process running, unlike
                    // MainActivity's Close.
                    FinishAffinity();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Two passes: the first puts matching rows in their own slots, leaving nulls, and counts
        /// them; the second packs them into an array of exact size. With "Alpha", "Beta" and
        /// "Alder" and the filter "al", complexes is [Alpha, null, Alder] and cmplxs is [Alpha,
        /// Alder].
        /// </summary>
        public void refreshComplexList(string filter)
        {
            int cnter = 0;

            string[] complexes = new string[Globals.bTLoaderData.Orgs.Count];
            for(int i=0;i< Globals.bTLoaderData.Orgs.Count; i++)
            {
                if (filter.Equals(""))
                {
                    complexes[i] = Globals.bTLoaderData.Orgs[i].OrgName + " - " + Globals.bTLoaderData.Orgs[i].OrgId.ToString();
                    cnter++;
                }
                else
                {
                    // Case-insensitive prefix match; an empty filter takes the branch above and
                    // lists every organisation.
                    if (Globals.bTLoaderData.Orgs[i].OrgName.ToLower().StartsWith(filter.ToLower()))
                    {
                        complexes[i] = Globals.bTLoaderData.Orgs[i].OrgName + " - " + Globals.bTLoaderData.Orgs[i].OrgId.ToString();
                        cnter++;
                    }
                }
            }

            string[] cmplxs = new string[cnter];
            int j = 0;
            for (int i = 0; i < Globals.bTLoaderData.Orgs.Count; i++)
            {
                if (complexes[i] != null)
                {
                    cmplxs[j] = complexes[i];
                    j++;
                }
            }

            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, cmplxs);

            // The adapter is replaced on each call rather than updated.
            this.complexListView.SetAdapter(adapter);
        }

    }
}
