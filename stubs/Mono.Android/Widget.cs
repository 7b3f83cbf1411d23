// Plain stand-in for Xamarin.Android's platform (Mono.Android): Android.Widget and Android.Resource.
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public virtual string Text { get; set; } = "";
    }

    public class EditText : TextView
    {
        string text = "";

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public override string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }
    }

    public class Button : TextView
    {
    }

    public class CheckBox : Button
    {
        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        internal int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    // Rows are plain text views, as android.R.layout.simple_list_item_1 makes them.
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly T[] items;

        /// <summary>
        /// The context and textViewResourceId are ignored here, whereas Android's ArrayAdapter
        /// inflates the layout that the resource id names.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            items = objects;
        }

        public override int Count => items.Length;

        public override T this[int position] => items[position];

        public override long GetItemId(int position) => position;

        /// <summary>
        /// A new TextView is built on every call and convertView is never used, whereas Android's
        /// ArrayAdapter reuses convertView when one is passed in.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView { Text = items[position]?.ToString() ?? "" };
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position)
            {
                View = view;
                Position = position;
            }

            public View View { get; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public IListAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;

        internal void PerformItemClick(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(Adapter.GetView(position, null, this), position));
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        /// <summary>
        /// The text goes to Driver.ShowToast, where tests read it back, instead of appearing on
        /// screen as an Android toast does.
        /// </summary>
        public void Show() => Driver.ShowToast(text);
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            // android.R.layout.simple_list_item_1
            public const int SimpleListItem1 = 17367043;
        }
    }
}
