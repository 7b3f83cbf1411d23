// Plain stand-in for what Android itself does around an app, for the tests and the console launcher:
// one UI thread that runs posted actions in turn, a back stack of activities, taps, typing, list
// picks, menus, the back key, toasts, a remote held to the connected BT Loader or its link dropped, and
// the screen as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Bluetooth;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Driver
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Exception crash;

        internal static readonly List<Activity> Stack = new List<Activity>();

        public static readonly List<string> Toasts = new List<string>();

        public static event Action<string> ToastShown;

        public static bool Killed { get; internal set; }

        public static Activity Current => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        static Driver()
        {
            new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // On Android an uncaught exception on the UI thread ends the app. Here
                        // only the first one is kept for Run to throw, and later actions still
                        // run.
                        crash ??= e;
                    }
                }
            }) { IsBackground = true, Name = "UI" }.Start();
        }

        internal static void Post(Action action) => queue.Add(action);

        // Runs the action on the UI thread, then what it posted; an exception the app let out there
        // is a crash, thrown here.
        public static void Run(Action action)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(action);
                queue.Add(done.Set);
                done.Wait();
            }
            Exception e = Interlocked.Exchange(ref crash, null);
            if (e != null)
                throw new InvalidOperationException("The app crashed: " + e.Message, e);
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("Waited in vain; the screen:\n" + Screen());
                Thread.Sleep(50);
            }
        }

        public static void Start(Assembly app) =>
            Start(app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

        // A new start of the app: an empty back stack, the Bluetooth settings read again.
        public static void Start(Type activity)
        {
            Res.Load(activity.Assembly);
            BluetoothAdapter.Reset();
            Run(() =>
            {
                Stack.Clear();
                Toasts.Clear();
                Killed = false;
                Launch(activity);
            });
        }

        internal static void Launch(Type type)
        {
            Activity activity = (Activity)Activator.CreateInstance(type, true);
            Stack.Add(activity);
            // Only OnCreate runs, with a null bundle, whereas Android goes on to OnStart and
            // OnResume.
            activity.Create();
        }

        internal static void ShowToast(string text)
        {
            Toasts.Add(text);
            ToastShown?.Invoke(text);
        }

        public static int IdOf(string name) => Res.Id("Id", name);

        static T Find<T>(int id) where T : View
        {
            T view = Current?.FindViewById<T>(id);
            if (view == null || !view.IsShown)
                throw new ArgumentException("No " + typeof(T).Name + " " + Res.Name("Id", id) + " on the screen.");
            return view;
        }

        public static void Tap(int id) => Run(() => Find<View>(id).PerformClick());

        public static void Type(int id, string text) => Run(() => Find<EditText>(id).Text = text);

        public static void Pick(int listId, int position) => Run(() => Find<ListView>(listId).PerformItemClick(position));

        public static void Menu(int itemId) => Run(() => Current.OnOptionsItemSelected(MenuOf(Current).Items.First(i => i.ItemId == itemId)));

        /// <summary>
        /// This pops the top activity without calling OnBackPressed or any lifecycle method, unlike
        /// Android's back key.
        /// </summary>
        public static void Back() => Run(() => Stack.RemoveAt(Stack.Count - 1));

        public static void HoldRemote(long serial, bool lowBattery = false) => Send(Packet(serial, lowBattery));

        public static void DropLink() => BluetoothAdapter.DefaultAdapter.Connected.Drop();

        // Returns when the app has done what the bytes make it do on the UI thread.
        public static void Send(byte[] bytes)
        {
            (BluetoothAdapter.DefaultAdapter?.Connected ?? throw new InvalidOperationException("No BT Loader is connected.")).Send(bytes);
            Run(() => { });
        }

        public static byte[] Packet(long serial, bool lowBattery = false) => BluetoothDevice.Packet(serial, lowBattery);

        static Menu MenuOf(Activity activity)
        {
            // The menu is built anew on each call, whereas Android calls OnCreateOptionsMenu once
            // and keeps the menu until it is invalidated.
            Menu menu = new Menu();
            activity.OnCreateOptionsMenu(menu);
            return menu;
        }

        public static string Screen() => Run(() =>
        {
            Activity activity = Current;
            if (activity == null)
                return "(the app has ended)\n";
            StringBuilder text = new StringBuilder();
            string label = activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            text.AppendLine(activity.ActionBar.IsShowing ? "== " + label + " ==" : "== (popup) ==");
            Render(activity.ContentView, text);
            List<MenuItem> items = MenuOf(activity).Items;
            if (items.Count > 0)
                text.AppendLine("menu: " + string.Join(", ", items.Select(i => Res.Name("Id", i.ItemId) + " (" + i.Title + ")")));
            return text.ToString();
        });

        static void Render(View view, StringBuilder text)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            string id = view.Id != 0 ? Res.Name("Id", view.Id) + ": " : "";
            switch (view)
            {
                case ListView list:
                    text.AppendLine(id + "list");
                    for (int i = 0; list.Adapter != null && i < list.Adapter.Count; i++)
                        text.AppendLine("  " + i + ". " + RowText(list.Adapter.GetView(i, null, list)));
                    break;
                case ViewGroup group:
                    group.Children.ForEach(child => Render(child, text));
                    break;
                case CheckBox check:
                    text.AppendLine(id + (check.Checked ? "[x] " : "[ ] ") + check.Text);
                    break;
                case Button button:
                    text.AppendLine(id + "<" + button.Text + ">");
                    break;
                case EditText edit:
                    text.AppendLine(id + "[" + edit.Text + "]");
                    break;
                case TextView label:
                    text.AppendLine(id + label.Text);
                    break;
                case ImageView image:
                    text.AppendLine(id + "(image" + (image.ImageResource != 0 ? " " + Res.Name("Drawable", image.ImageResource) : "") + ")");
                    break;
            }
        }

        static string RowText(View row) => row is TextView text ? text.Text :
            string.Join(" | ", ((ViewGroup)row).Children.OfType<TextView>().Select(t => t.Text));
    }

    // The app's Resource class (named by its ResourceDesignerAttribute) and its Resources/ folder.
    static class Res
    {
        static Type designer;

        internal static void Load(Assembly app) =>
            designer = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);

        internal static FieldInfo[] Fields(string kind) => designer.GetNestedType(kind).GetFields();

        internal static int Id(string kind, string name) =>
            (int)(Fields(kind).FirstOrDefault(f => f.Name == name) ?? throw new ArgumentException("No " + kind + " " + name + ".")).GetValue(null);

        // "@+id/name", "@id/name" or "@drawable/name"
        internal static int IdOf(string reference)
        {
            string[] parts = reference.TrimStart('@', '+').Split('/');
            return Id(char.ToUpper(parts[0][0]) + parts[0].Substring(1), parts[1]);
        }

        internal static string Name(string kind, int id) => Fields(kind).First(f => (int)f.GetValue(null) == id).Name;

        internal static XElement Xml(string kind, int id) =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", kind.ToLower(), Name(kind, id) + ".xml"));
    }
}
