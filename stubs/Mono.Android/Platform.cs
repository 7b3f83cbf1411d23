// Plain stand-in for Xamarin.Android's platform (Mono.Android): the small types of Android.OS,
// Graphics, Util, Net, Media, Text, Runtime and Java.Util that src/ uses.
using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        // Ends the app's run in the Driver; the host process (launcher or tests) carries on.
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Driver.Stack.Clear();
                Driver.Killed = true;
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue };

        public static Color Black => Argb(255, 0, 0, 0);
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    public class ConnectivityManager
    {
        public NetworkInfo[] GetAllNetworkInfo() => new[] { new NetworkInfo { TypeName = "WIFI", IsConnected = NetworkInterface.GetIsNetworkAvailable() } };
    }

    public class NetworkInfo
    {
        public string TypeName { get; internal set; }
        public bool IsConnected { get; internal set; }
    }
}

namespace Android.Media
{
    // No sound here: a player that plays nothing.
    public class MediaPlayer
    {
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();

        public event EventHandler Completion;

        // Nothing to play: done at once.
        public void Start() => Completion?.Invoke(this, EventArgs.Empty);

        public void Release()
        {
        }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Java.Util
{
    public class UUID
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));

        public override string ToString() => value.ToString();
    }
}
