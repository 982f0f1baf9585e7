/*
 * Android application entry point that, when the process starts, records the device API level,
 * build type and package version in static properties for the rest of the app. It then starts App
 * Center analytics and crash reporting, and logs any unhandled exception through LogService.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Conference.Shared.Services;

namespace Conference
{
    [Application]
    public class App : Android.App.Application
    {
        /// <summary>
        /// Holds the numeric Android API level of the device. It is set in OnCreate, so it reads
        /// zero, and the string properties read null, until then.
        /// </summary>
        public static int Version { get; set; }
        public static string VersionCode { get; set; }
        public static string VersionName { get; set; }
        public static bool IsEmulator { get; set; }

        public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Version = (int)Android.OS.Build.VERSION.SdkInt;
            IsEmulator = Android.OS.Build.Type == "userdebug";

            var info = PackageManager.GetPackageInfo(PackageName, 0);

            VersionCode = info.VersionCode.ToString();
            VersionName = info.VersionName;

            AppCenter.Start(
                "{app-center-secret}",
                typeof(Analytics),
                typeof(Crashes));
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so this direct cast throws if the thrown value
            // is not an Exception.
            var ex = (Exception)e.ExceptionObject;
            LogService.Error("Unhandled Exception", ex);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Forces a full garbage collection when the system reports low memory.
            GC.Collect();
        }
    }
}
