using Android.App;
using Android.Views;
using Android.Widget;

namespace BTLoader.Tests
{
    // Starts the app as Android would, with the simulated BT Loaders that the settings name.
    static class App
    {
        public static void Start(string paired = "btloader-01", string outOfRange = null, string adapter = null)
        {
            Environment.SetEnvironmentVariable("BT_PAIRED", paired);
            Environment.SetEnvironmentVariable("BT_OUT_OF_RANGE", outOfRange);
            Environment.SetEnvironmentVariable("BT_ADAPTER", adapter);
            Globals.bTEncode = new BTEncode();
            Driver.Start(typeof(MainActivity));
        }

        public static T View<T>(int id) where T : View => Driver.Run(() => Driver.Current.FindViewById<T>(id));

        public static string Text(int id) => View<TextView>(id).Text;

        public static void WaitForStatus(string status) => Driver.WaitFor(() => Globals.resText.Text == status);
    }
}
