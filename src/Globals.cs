/*
 * Static fields shared by all activities and the BTEncode instance: the current screen stage,
 * login details, the server data tree with the user's selections from it, and the status controls
 * and flags that BTEncode reads and writes from its reader thread. The values last as long as the
 * process, and the activities pass data to each other through these fields rather than through
 * intents.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;


namespace BTLoader
{
    class Globals
    {
        // What we are currently working with...
        public enum Stage { Login = 1, ComplexSelect = 2, RemoteView = 3 };
        /// <summary>
        /// BTEncode shows its device picker and connect button only while this is RemoteView.
        /// </summary>
        public static Stage busyWith = Stage.Login;

        // User login details...
        public static string username = "";
        public static string password = "";
        
        // Retrieved from the server at login...
        public static BTLoaderData bTLoaderData = null;
        public static BTLoaderOrganisation selectedBtOrg = null;
        public static BTLoaderUnit selectedBtUnit = null;
        public static BTLoaderUnitPerson selectedBtPerson = null;
        public static BTLoaderUnitPersonRemote selectedBtRemote = null;
        public static List<BTLoaderOrgRemote> orgRemotes = null;

        // BT Loader Encode
        public static BTEncode bTEncode = new BTEncode();
        public static TextView resText = null;
        public static ImageView btStatusPic = null;
        public static TextView resText2 = null;
        public static ImageView btStatusPic2 = null;
        public static ListView btDeviceList = null;
        /// <summary>
        /// While this is false, BTEncode still checks packets but drops every valid serial.
        /// </summary>
        public static bool canAcceptRemotes = false;
        /// <summary>
        /// True from when a new serial is queued for the UI until the UI thread has shown it; new
        /// serials that arrive in between are skipped.
        /// </summary>
        public static bool busyWithRemote = false;
        public static string remoteSerial = "";
        public static EditText edtRemoteSerial = null;
        public static Android.Content.Context mainContext = null;
        /// <summary>
        /// When it equals "PERSON", duplicates are sought in selectedBtPerson's remotes; otherwise
        /// they are sought in orgRemotes.
        /// </summary>
        public static string encodeList = "";

        public static string errorMsg = "";

        /// <summary>
        /// Read from the environment once, when Globals is first used; the built-in default applies
        /// when the variable is unset.
        /// </summary>
        public static string serverUrl = System.Environment.GetEnvironmentVariable("BTLOADER_SERVER_URL") ?? "https://portal.example/btloader";

        public Globals()
        {
        }
    }
}
