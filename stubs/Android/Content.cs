// Stands in for the Android platform: contexts, intents, broadcasts, shared preferences and
// resources (Android.Content, Android.Content.Res, Android.Content.PM, Android.OS).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        private static readonly Resources resources = new Resources();

        public Resources Resources => resources;

        public ContentResolver ContentResolver => new ContentResolver();

        public Resources.Theme Theme => new Resources.Theme();

        public Context ApplicationContext => Device.Application;

        public string PackageName => (string)Device.Manifest.Attribute("package");

        public PackageManager PackageManager => new PackageManager();

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>The preferences of that name, kept in shared_prefs/NAME.xml of the app's data folder.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var p))
                    preferences[name] = p = new SharedPreferences(System.IO.Path.Combine(Device.DataDir, "shared_prefs", name + ".xml"));
                return p;
            }
        }

        public virtual void StartActivity(Intent intent) => Device.Post(() => Device.Launch(intent, null, -1));

        /// <summary>Creates the app's service on first start, then hands it the intent, on the UI thread.</summary>
        public ComponentName StartService(Intent intent)
        {
            Device.Post(() =>
            {
                if (!Device.Services.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    Device.Services[intent.Component] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++service.StartId);
            });
            // Always a new, empty name here; Android returns the name of the service it started,
            // or null when none matches.
            return new ComponentName();
        }

        /// <summary>
        /// Delivers the intent, on the UI thread, to every registered receiver whose filter has
        /// its action, and to a new instance of each receiver the manifest declares for it.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            Device.Post(() =>
            {
                foreach (var receiver in Device.Receivers.ToList())
                    if (receiver.Filter.Actions.Contains(intent.Action))
                        receiver.OnReceive(receiver.Context, intent);
                foreach (var type in Device.DeclaredReceivers(intent.Action))
                    ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Device.Application, intent);
            });
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receiver.Filter = filter;
            receiver.Context = this;
            Device.Receivers.Add(receiver);
            // Always null here; Android returns the sticky broadcast that matches the filter, if
            // there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (!Device.Receivers.Remove(receiver))
                throw new ArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>
        /// A new instance comes back on each call here, and null for any name but these five;
        /// Android hands out its own shared system services for many more names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => Views.LayoutInflater.From(this),
            NotificationService => new NotificationManager(),
            AlarmService => new AlarmManager(),
            ConnectivityService => new Android.Net.ConnectivityManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null
        };
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    /// <summary>Opens what a content or file uri names; here the files of the device.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraLocalOnly = "android.intent.extra.LOCAL_ONLY";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Bundle extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            // The context is ignored and only the class is kept; Android also takes the package
            // name from the context.
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        internal Type Component { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);

        public Intent PutExtra(string name, Android.OS.IParcelable[] value) => Put(name, value);

        public ClipData ClipData { get; set; }

        /// <summary>Asks the user which app should handle the target intent.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public string GetStringExtra(string name) => extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetBoolean(name, defaultValue);

        private Intent Put(string name, object value)
        {
            extras.Put(name, value);
            return this;
        }

        /// <summary>How the intent reads in the screen text.</summary>
        public override string ToString() => string.Join(" ", new[] { Action, Data?.ToString(), Type, extras.ToString() }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public class ClipData : Java.Lang.Object
    {
        /// <summary>
        /// Always null here, whatever the index; Android returns the item at that index.
        /// </summary>
        public Item GetItemAt(int index) => null;

        public class Item : Java.Lang.Object
        {
            public Android.Net.Uri Uri { get; }
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => Actions.Add(action);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        internal IntentFilter Filter;
        internal Context Context;

        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        bool Commit();

        void Apply();
    }

    /// <summary>Preferences in Android's own file format: a map of typed entries.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string file;
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        internal SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var v = (string)e.Attribute("value");
                map[(string)e.Attribute("name")] = e.Name.LocalName switch
                {
                    "int" => int.Parse(v, CultureInfo.InvariantCulture),
                    "long" => long.Parse(v, CultureInfo.InvariantCulture),
                    "boolean" => bool.Parse(v),
                    _ => e.Value
                };
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        private T Get<T>(string key, T defValue)
        {
            lock (map)
                return map.TryGetValue(key, out var v) ? (T)v : defValue;
        }

        private void Save(Dictionary<string, object> changes, bool clear)
        {
            lock (map)
            {
                if (clear)
                    map.Clear();
                foreach (var c in changes)
                {
                    if (c.Value == null)
                        map.Remove(c.Key);
                    else
                        map[c.Key] = c.Value;
                }
                var root = new XElement("map", map.Select(p => p.Value is string s
                    ? new XElement("string", new XAttribute("name", p.Key), s)
                    : new XElement(p.Value is bool ? "boolean" : p.Value is long ? "long" : "int", new XAttribute("name", p.Key), new XAttribute("value", p.Value.ToString().ToLowerInvariant()))));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                new XDocument(root).Save(file);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            internal Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public bool Commit()
            {
                owner.Save(changes, false);
                // Always true here; Android returns false when the write fails, while here an
                // exception from the file write propagates to the caller.
                return true;
            }

            /// <summary>
            /// Writes the file at once, just as Commit does; Android's Apply updates memory at once
            /// and writes to disk in the background.
            /// </summary>
            public void Apply() => owner.Save(changes, false);

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Reads the package, version code and name from the app's AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Device.Manifest;
            if ((string)manifest.Attribute("package") != packageName)
                throw new NameNotFoundException(packageName);
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo
            {
                PackageName = packageName,
                VersionCode = (int)manifest.Attribute(android + "versionCode"),
                VersionName = (string)manifest.Attribute(android + "versionName")
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public int VersionCode { get; set; }

        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        /// <summary>
        /// The states and colors are ignored here; Android keeps them to pick a color for each view
        /// state.
        /// </summary>
        public ColorStateList(int[][] states, int[] colors)
        {
        }
    }

    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>The app's values/*.xml, read through the generated Resource ids.</summary>
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id) => Device.Value(id);

        public Color GetColor(int id) => Color.ParseColor(Device.Value(id));

        public float GetDimension(int id) => Dimension(Device.Value(id));

        /// <summary>
        /// defType and defPackage are ignored here, so the name must carry its type, as in
        /// "string/app"; Android fills a missing type and package from them.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Device.Id("@" + name);

        /// <summary>A dimension such as "16dp" in pixels of the device.</summary>
        internal float Dimension(string value)
        {
            var unit = value.TrimStart('-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            // Every unit but px is multiplied by the fixed density of 3, so "16dp" and "16sp" both
            // give 48; Android scales sp by the font scale and converts pt, in and mm by the
            // screen's dpi.
            return unit == "px" ? number : number * DisplayMetrics.Density;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            /// <summary>Looks an attribute up in the app's styles.xml theme items.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                var value = Device.ThemeItem(Device.Name(resid));
                if (value == null)
                    return false;
                // Data gets the value in pixels rather than Android's packed complex value;
                // resolveRefs is ignored, and an @ reference is always followed.
                outValue.Data = (int)new Resources().Dimension(value.StartsWith("@") ? Device.Value(Device.Id(value)) : value);
                return true;
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>A plain phone: 1080 x 1920 pixels at 480 dpi.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 3f;

        public int WidthPixels => 1080;

        public int HeightPixels => 1920;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>The resolved value; here a dimension is kept in pixels already.</summary>
        public int Data { get; set; }

        /// <summary>
        /// Returns data unchanged, since Data here already holds pixels; Android unpacks the
        /// complex value and scales it by the metrics, which this ignores.
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => data;
    }

    /// <summary>The system log (logcat): here the process's standard error.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            System.Console.Error.WriteLine($"{level}/{tag}: {msg}");
            // Always 0 here; Android returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.OS
{
    /// <summary>The device's shared storage: the folder "sdcard" in the data folder.</summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(Device.DataDir, "sdcard", type));
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public void PutString(string key, string value) => map[key] = value;

        public void PutInt(string key, int value) => map[key] = value;

        public void PutLong(string key, long value) => map[key] = value;

        public void PutBoolean(string key, bool value) => map[key] = value;

        public string GetString(string key) => Get<string>(key, null);

        public string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public int GetInt(string key) => Get(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public long GetLong(string key) => Get(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

        public void PutIntArray(string key, int[] value) => map[key] = value;

        public int[] GetIntArray(string key) => Get<int[]>(key, null);

        public bool GetBoolean(string key) => Get(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        internal void Put(string key, object value) => map[key] = value;

        private T Get<T>(string key, T defaultValue) => map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public override string ToString() => string.Join(" ", map.Select(p => p.Key + "=" + (p.Value is Array a ? "[" + string.Join(", ", a.Cast<object>()) + "]" : p.Value)));
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public static class Build
    {
        /// <summary>A plain user build, as on a phone bought in a shop.</summary>
        public static string Type => "user";

        public static string Model => "Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public string Path => new System.Uri(text).LocalPath;

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public const string ContentType = "vnd.android.cursor.dir/contact";
        }

        public static class Intents
        {
            public static class Insert
            {
                public const string Company = "company";
                public const string Email = "email";
                public const string JobTitle = "job_title";
                public const string Name = "name";
                public const string Phone = "phone";
            }
        }
    }
}
