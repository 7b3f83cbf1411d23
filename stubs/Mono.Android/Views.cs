// Plain stand-in for Xamarin.Android's platform (Mono.Android): Android.Views. Layouts and menus are
// read from the app's Resources/ XML, as Android inflates them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Color Background { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = color;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        internal bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
    }

    public class ViewGroup : View
    {
        internal List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public override T FindViewById<T>(int id) =>
            base.FindViewById<T>(id) ?? Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
    }

    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public View Inflate(int resource, ViewGroup root)
        {
            View view = Build(Res.Xml("Layout", resource));
            // This returns the inflated view even when root is given. Android's Inflate returns
            // root in that case.
            root?.AddView(view);
            return view;
        }

        static View Build(XElement element)
        {
            // An unknown tag becomes a plain ViewGroup or View here, where Android fails with an
            // InflateException.
            Type type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName)
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            View view = (View)Activator.CreateInstance(type);
            string id = Attribute(element, "id");
            if (id != null)
                view.Id = Res.IdOf(id);
            if (view is TextView text)
                text.Text = Attribute(element, "text") ?? "";
            if (view is ImageView image && Attribute(element, "src") != null)
                image.SetImageResource(Res.IdOf(Attribute(element, "src")));
            // Only "gone" is read here. "invisible" is ignored, though Android hides such a view.
            if (Attribute(element, "visibility") == "gone")
                view.Visibility = ViewStates.Gone;
            if (view is ViewGroup group)
                foreach (XElement child in element.Elements())
                    group.AddView(Build(child));
            return view;
        }

        internal static string Attribute(XElement element, string name) => (string)element.Attribute(android + name);
    }

    public interface IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    class Menu : IMenu
    {
        internal List<MenuItem> Items { get; } = new List<MenuItem>();
    }

    class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            // Only top-level item elements are read, with their id and title. Android also reads
            // groups, submenus and other attributes.
            foreach (XElement item in Res.Xml("Menu", menuRes).Elements("item"))
            {
                ((Menu)menu).Items.Add(new MenuItem { ItemId = Res.IdOf(LayoutInflater.Attribute(item, "id")), Title = LayoutInflater.Attribute(item, "title") });
            }
        }
    }

    public class Window
    {
        public int Width { get; private set; } = -1;
        public int Height { get; private set; } = -1;

        public void SetLayout(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    // The console the launcher draws on stands for a phone screen of this size.
    public class Display
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 1920;
        }
    }
}
