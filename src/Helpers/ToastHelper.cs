/*
 * Every public method funnels into Show, so errors and warnings look alike. They differ only in
 * the default long duration and in the overload that shows an exception's message.
 */
using System;
using Android.Content;
using Android.Widget;

namespace Conference.Helpers
{
    public static class ToastHelper
    {
        public static void ShowError(Context context, string message, ToastLength length = ToastLength.Long)
        {
            Show(context, message, length);
        }

        public static void ShowError(Context context, Exception exception)
        {
            // A null exception gives a null message, which Show ignores instead of showing an
            // empty toast.
            Show(context, exception?.Message, ToastLength.Long);
        }

        public static void ShowWarning(Context context, string message, ToastLength length = ToastLength.Long)
        {
            Show(context, message, length);
        }

        /// <summary>
        /// Nothing is shown once the screen is gone (a null context) or for an empty text.
        /// </summary>
        static void Show(Context context, string message, ToastLength length)
        {
            if (context == null || string.IsNullOrWhiteSpace(message))
                return;
            Toast.MakeText(context, message, length).Show();
        }
    }
}
