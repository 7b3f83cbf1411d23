// Plain stand-in for Xamarin.Android's platform (Mono.Android): Android.App. Activities live on the
// Driver's back stack and run on its one UI thread.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public class Activity : Context
    {
        internal View ContentView { get; private set; }

        public MenuInflater MenuInflater => new MenuInflater();
        public LayoutInflater LayoutInflater => new LayoutInflater();
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManager();
        public ActionBar ActionBar { get; } = new ActionBar();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        // As on Android, the new activity is created after the current handler returns.
        public void StartActivity(Intent intent) => Driver.Post(() => Driver.Launch(intent.Type));

        /// <summary>
        /// This stub empties the whole back stack and calls no lifecycle methods. Android finishes
        /// only this activity and those just below it in the task that share its affinity.
        /// </summary>
        public void FinishAffinity() => Driver.Stack.Clear();

        public void RunOnUiThread(Action action) => Driver.Post(action);

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class ActionBar
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide() => IsShowing = false;
    }

    public class Application
    {
        public static Context Context { get; } = new Context();
    }
}
