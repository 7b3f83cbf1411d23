/*
 * Shows the persons of the unit chosen earlier as "First Last - Id" rows. A tap finds the person
 * by the id at the end of the row, stores that person as Globals.selectedBtPerson and opens
 * RemoteAEDAct.
 */
using System;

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
    public class PersonListAct : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "personslist" layout resource
            SetContentView(Resource.Layout.personslist);

            // Get our controls from the layout resource.
            ListView personListView = FindViewById<ListView>(Resource.Id.personslistView);

            // Build the list of persons in the selected unit
            string[] persons = new string[Globals.selectedBtUnit.Persons.Count];

            // Rows follow the order of Persons, but the tap handler finds the person by id rather
            // than by position.
            for (int i = 0; i < Globals.selectedBtUnit.Persons.Count; i++)
            {
                persons[i] = Globals.selectedBtUnit.Persons[i].FirstName + " " +
                    Globals.selectedBtUnit.Persons[i].LastName + " - " +
                    Globals.selectedBtUnit.Persons[i].PersonId;
            }


            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, persons);

            personListView.SetAdapter(adapter);

            // Add our click handler for the list
            personListView.ItemClick += (sender, e) =>
            {

                string item = ((TextView)e.View).Text;

                for(int i=0;i< Globals.selectedBtUnit.Persons.Count;i++)
                {
                    // The text after the last "-" and one space is the id: "Ann Lee - 17" gives
                    // "17". Using the last dash lets a hyphenated name still work.
                    if(Globals.selectedBtUnit.Persons[i].PersonId.ToString().Equals(item.Substring(item.LastIndexOf("-")+2)))
                    {
                        // The loop has no break, so if ids repeat, the last match wins. BTEncode's
                        // duplicate check reads this person's remotes when encodeList is "PERSON".
                        Globals.selectedBtPerson = Globals.selectedBtUnit.Persons[i];
                    }
                }



                Intent remoteIntent = new Intent(this, typeof(RemoteAEDAct));
                StartActivity(remoteIntent);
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

    }
}
