/*
 * Plain record of one bonded Bluetooth device's name and address, used as one row of the device
 * picker list.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace BTLoader
{
    public class BTDevice_result
    {
        public string deviceName
        {
            get;
            set;
        }


        public string deviceID
        {
            get;
            set;
        }

    }

}
