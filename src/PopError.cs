/*
 * Popup that shows the text held in Globals.errorMsg, so callers must set that value before
 * starting it. The window takes 80% of the width and 40% of the height (864 by 768 on a 1080 by
 * 1920 display), and the action bar is hidden.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Android.Net;
using Android.Media;
using Newtonsoft.Json;

namespace BTLoader
{
    [Activity(Label = "About", Icon = "@drawable/ic_launcher", Theme = "@style/Comb.popup")]

    class PopError : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.poperror);

            DisplayMetrics dm = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(dm);
            Window.SetLayout((int)(dm.WidthPixels * 0.8), (int)(dm.HeightPixels * .4));

            ActionBar.Hide();

            TextView er = FindViewById<TextView>(Resource.Id.errMessage);
            er.Text = Globals.errorMsg;
        }
    }
}
