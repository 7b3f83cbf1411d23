/*
 * Lists the units of the organisation in Globals.selectedBtOrg as "description - id" rows and,
 * when a row is picked, finds that unit by its id, stores it in Globals.selectedBtUnit and opens
 * PersonListAct. The remotes button empties Globals.orgRemotes and opens RemoteStoreAEDAct. The
 * options menu opens the about popup or closes the app. Globals.selectedBtOrg is used without a
 * null check, so it has to be set before this activity is created.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace BTLoader
{
    [Activity(Label = "BT Loader - Northwind Portal", Icon = "@drawable/ic_launcher", Theme = "@style/Comb")]
    public class UnitListAct : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "unitlist" layout resource
            SetContentView(Resource.Layout.unitlist);

            // Get our controls from the layout resource.
            ListView unitListView = FindViewById<ListView>(Resource.Id.unitlistView);

            // Build the list of units in the selected organisation
            string[] units = new string[Globals.selectedBtOrg.Units.Count];

            for (int i = 0; i < Globals.selectedBtOrg.Units.Count; i++)
            {
                // The row text is the description, " - ", then the id, and the click handler below
                // reads the id back from it: a unit "Pump A" with id 42 shows as "Pump A - 42".
                units[i] = Globals.selectedBtOrg.Units[i].UnitDesc + " - " +
                    Globals.selectedBtOrg.Units[i].UnitId;
            }

            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, units);

            unitListView.SetAdapter(adapter);

            // The organisation's stock remotes, collected anew on each visit
            Button btnOrgRemotes = FindViewById<Button>(Resource.Id.btnOrgRemotes);
            btnOrgRemotes.Click += (sender, e) =>
            {
                // This is a new empty list on every tap, so remotes gathered on an earlier visit
                // to the store screen are gone before it opens.
                Globals.orgRemotes = new List<BTLoaderOrgRemote>();
                Intent storeIntent = new Intent(this, typeof(RemoteStoreAEDAct));
                StartActivity(storeIntent);
            };

            // Add our click handler for the list
            unitListView.ItemClick += (sender, e) =>
            {
                string item = ((TextView)e.View).Text;

                for (int i = 0; i < Globals.selectedBtOrg.Units.Count; i++)
                {
                    // LastIndexOf finds the last hyphen and +2 skips it and its space, so a
                    // description with hyphens of its own still gives the id: "North - East - 7"
                    // gives "7". If several units have that id, the last one wins. If none has it,
                    // selectedBtUnit keeps its earlier value.
                    if (Globals.selectedBtOrg.Units[i].UnitId.ToString().Equals(item.Substring(item.LastIndexOf("-") + 2)))
                    {
                        Globals.selectedBtUnit = Globals.selectedBtOrg.Units[i];
                    }
                }

                Intent personIntent = new Intent(this, typeof(PersonListAct));
                StartActivity(personIntent);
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
                    // Finishes this activity and those below it in the task with the same
                    // affinity, which ends the app's screens.
                    FinishAffinity();
                    return true;
            }

            // Items not handled above go to the base class, which returns false so that the system
            // can go on handling them.
            return base.OnOptionsItemSelected(item);
        }

    }
}
