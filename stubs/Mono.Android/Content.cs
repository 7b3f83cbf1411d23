// Plain stand-in for Xamarin.Android's platform (Mono.Android): Android.Content. Shared preferences
// are kept in one JSON file per name, in the folder that ANDROID_DATA_DIR names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Net;

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity";

        public object GetSystemService(string name) => name == ConnectivityService ? new ConnectivityManager() : null;

        /// <summary>
        /// The mode is ignored here, and each call makes a new object that reads the file. Android
        /// shares one instance for each name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }

        internal Type Type { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SharedPreferences(string name)
        {
            string folder = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android-standin");
            file = Path.Combine(folder, name + ".json");
            if (File.Exists(file))
                values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        }

        public string GetString(string key, string defValue) => values.TryGetValue(key, out string value) ? value : defValue;

        /// <summary>
        /// The editor is this same object, so a PutString shows in GetString before Commit. On
        /// Android, edits take effect only on Commit or Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            values[key] = value;
            return this;
        }

        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            return true;
        }
    }
}
