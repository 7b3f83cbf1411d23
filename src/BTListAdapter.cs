/*
 * Feeds a list view with BTDevice_result entries: each row shows the device's name and ID, and the
 * rows alternate between dark grey and black backgrounds. The adapter keeps a reference to the
 * list it was given, not a copy, so changes to that list show once the view is redrawn.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using static Android.Views.View;

namespace BTLoader
{
    class BTListAdapter : BaseAdapter<BTDevice_result>
    {
        private List<BTDevice_result> items;
        private Activity context;
        public BTListAdapter(Activity context, List<BTDevice_result> items)
        {
            this.context = context;
            this.items = items;
        }
        /// <summary>
        /// The row position is also the ID, so an item's ID changes if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override BTDevice_result this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            BTDevice_result item = items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.layout_menu_item, null);
            // Text is set on both branches because a recycled row still holds the previous
            // device's text.
            if (!string.IsNullOrEmpty(item.deviceName))
                view.FindViewById<TextView>(Resource.Id.item_Name).Text = item.deviceName;
            else
                view.FindViewById<TextView>(Resource.Id.item_Name).Text = "";

            if (!string.IsNullOrEmpty(item.deviceID))
                view.FindViewById<TextView>(Resource.Id.item_Phone).Text = item.deviceID;
            else
                view.FindViewById<TextView>(Resource.Id.item_Phone).Text = "";

            // Even positions get grey 48,48,48 and odd ones get black, so rows 0, 1 and 2 are
            // grey, black and grey.
            if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.Argb(255, 48, 48, 48));
            }
            else {
                view.SetBackgroundColor(Color.Black);
            }
            return view;
        }
        }
}
