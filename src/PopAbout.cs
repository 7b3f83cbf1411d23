/*
 * Shows the about screen as a popup whose window takes 90% of the screen width and 70% of its
 * height. For example, a 1080 by 1920 display gives 972 by 1344 pixels.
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

    class PopAbout : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.popabout);

            DisplayMetrics dm = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(dm);
            Window.SetLayout((int)(dm.WidthPixels * 0.9), (int)(dm.HeightPixels * .7));
        }
    }
}
