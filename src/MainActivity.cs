/*
 * Runs the login screen the app starts on. Creating it registers its status text, icon, connect
 * button and device list with Globals and the shared BTEncode, so the Bluetooth connection starts
 * before the user logs in. Login succeeds only after the status text reports the loader connected
 * and the server's reply deserialises into the data tree; the credentials may then be stored in
 * shared preferences before OrganisationListAct opens. Errors are shown by setting
 * Globals.errorMsg and starting PopError.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Newtonsoft.Json;
using Android.Text;
using Android.Graphics;
using Android.Media;
using System.Text;
using Android.Bluetooth;

namespace BTLoader
{
    [Activity(Label = "BT Loader - Northwind Portal", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/Comb")]
    public class MainActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.main);

            EditText edtUsername = FindViewById<EditText>(Resource.Id.edtUsername);
            EditText edtPassword = FindViewById<EditText>(Resource.Id.edtPassword);
            Button buttonLogin = FindViewById<Button>(Resource.Id.buttonLogin);
            // Only the first status pair is registered here; refreshBtStatus skips the second pair
            // while it is null.
            Globals.btStatusPic = FindViewById<ImageView>(Resource.Id.btStatusPic);
            Globals.resText = FindViewById<TextView>(Resource.Id.resText);
            // The BT Loader is chosen on this screen: the stage in which BTEncode shows its device
            // list and its connect button.
            Globals.busyWith = Globals.Stage.RemoteView;
            // The button is assigned before enabeBluetooth runs, because its failure paths make
            // the button visible.
            Globals.bTEncode.buttonBT = FindViewById<Button>(Resource.Id.buttonBT);
            Globals.bTEncode.buttonBT.Click += delegate
            {
                Globals.bTEncode.enabeBluetooth();
            };
            // The device list is looked up just below; DoBTCheck, which uses it, runs only after
            // the timer's delay of at least 500 ms.
            Globals.bTEncode.enabeBluetooth();

            Globals.btDeviceList = FindViewById<ListView>(Resource.Id.btDeviceList);
            // Taps on the picker go to the shared BTEncode, which connects to the chosen device.
            Globals.btDeviceList.ItemClick += Globals.bTEncode.DeviceListItem_Click;
            Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;

            CheckBox chkRemeberMe = FindViewById<CheckBox>(Resource.Id.chkRemeberMe);

            // BTEncode shows its toasts through this context.
            Globals.mainContext = this;

            // retrieveset returns an empty string for a missing key, so the fields stay empty
            // until credentials have been saved once.
            if (!retrieveset("user").Equals(""))
            {
                edtUsername.Text = retrieveset("user");
            }

            if (!retrieveset("pass").Equals(""))
            {
                edtPassword.Text = retrieveset("pass");
            }

            buttonLogin.Click += delegate
            {
                Globals.username = edtUsername.Text;
                Globals.password = edtPassword.Text;

                // Credentials are saved only when login succeeds and the box is checked; an
                // unchecked box leaves any earlier saved values in place.
                if (this.Login())
                {
                    if (chkRemeberMe.Checked)
                    {
                        saveset("user", Globals.username);
                        saveset("pass", Globals.password);
                    }
                    Intent complxIntent = new Intent(this, typeof(OrganisationListAct));
                    StartActivity(complxIntent);
                }
            };

            // Tapping the status icon retries the connection, the same as the button.
            Globals.btStatusPic.Click += delegate
            {
                Globals.bTEncode.enabeBluetooth();
            };

        }

        public bool Login()
        {
            // Passes once a "<name> connected" status has been shown, e.g. "btloader1 connected";
            // any later status, such as a received serial number, makes it fail again.
            if (!Globals.resText.Text.EndsWith("connected"))
            {
                Globals.errorMsg = "BT Loader not connected.";
                Intent errorIntent = new Intent(this, typeof(PopError));
                StartActivity(errorIntent);
                return false;
            }

            // Each field is escaped separately, so a "|" inside the password is sent as %7C and
            // cannot be taken for the separator.
            string responseText = BackendComms.DoGet(Globals.serverUrl + "?logon_new-" + Uri.EscapeDataString(Globals.username) + "|" + Uri.EscapeDataString(Globals.password), "");

            // The error flag that BackendComms sets is checked before the reply text is used at
            // all.
            if (!BackendComms.postError)
            {

                try
                {
                    // A reply that does not deserialise is reported as a failed login rather than
                    // a service error.
                    Globals.bTLoaderData = JsonConvert.DeserializeObject<BTLoaderData>(responseText);                   

                }
                catch
                {
                    Globals.errorMsg = "Login Failed.";
                    Intent errorIntent = new Intent(this, typeof(PopError));
                    StartActivity(errorIntent);
                    return false;
                }
                return true;
            }
            else
            {
                Globals.errorMsg = "Error on Login Service.";
                Intent errorIntent = new Intent(this, typeof(PopError));
                StartActivity(errorIntent);
                return false;
            }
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
                    // Unlike the other screens' Close, this also kills the process after finishing
                    // every activity in the task.
                    FinishAffinity();
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected void saveset(string name, string value)
        {
            // Both helpers use the same private "BtLoader" preferences file; Commit writes the
            // change before returning.
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("BtLoader", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(name, value);
            editor.Commit();
        }
        protected string retrieveset(string name)
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("BtLoader", FileCreationMode.Private);
            return prefs.GetString(name, "");
        }
    }
}
