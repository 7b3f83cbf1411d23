using Android.App;
using Android.Views;
using Android.Widget;
using Portal;

namespace BTLoader.Tests
{
    // Starts the app as Android would, with the simulated BT Loaders that the settings name, against
    // a new portal stand-in on loopback.
    static class App
    {
        static PortalServer portal;

        static App()
        {
            // The folder is chosen once per process, so every Start in a test run shares what the
            // app saved there; the remember-me test depends on that.
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "btloader-tests-" + Guid.NewGuid()));
        }

        public static void Start(string paired = "btloader-01", string outOfRange = null, string adapter = null)
        {
            // The old portal's listener is closed before a new one starts, so no server from an
            // earlier test keeps running.
            portal?.Stop();
            portal = new PortalServer(Path.Combine(AppContext.BaseDirectory, "portal.json"));
            // The portal reads only the query after "?", so the "btloader" path it is given is
            // never checked.
            Globals.serverUrl = portal.Start(0) + "btloader";
            Environment.SetEnvironmentVariable("BT_PAIRED", paired);
            // A null value removes the variable, so each start resets whatever an earlier test
            // set.
            Environment.SetEnvironmentVariable("BT_OUT_OF_RANGE", outOfRange);
            Environment.SetEnvironmentVariable("BT_ADAPTER", adapter);
            Globals.bTEncode = new BTEncode();
            Driver.Start(typeof(MainActivity));
        }

        public static void StopPortal() => portal.Stop();

        // From a new start, with the loader connected, to the organisation list.
        public static void Login(string user = "demo", string password = "demo")
        {
            Start();
            WaitForStatus("btloader-01 connected");
            Driver.Type(Resource.Id.edtUsername, user);
            Driver.Type(Resource.Id.edtPassword, password);
            Driver.Tap(Resource.Id.buttonLogin);
        }

        public static T View<T>(int id) where T : View => Driver.Run(() => Driver.Current.FindViewById<T>(id));

        public static string Text(int id) => View<TextView>(id).Text;

        public static Activity Current => Driver.Run(() => Driver.Current);

        public static void WaitForStatus(string status) => Driver.WaitFor(() => Globals.resText.Text == status);
    }
}
