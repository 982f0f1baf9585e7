/*
 * Shows the event's venue map in a WebView from a locally stored file named by the event record.
 * OnCreate builds the EventService and OnCreateView finds the WebView. OnStart highlights the map
 * menu entry and starts LoadDataAsync without awaiting it. The HTML map is used when set,
 * otherwise the plain map file; if neither path is set or the file is missing, nothing loads and
 * no message appears.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Conference.Helpers;
using Conference.Shared;
using Conference.Shared.Services;

namespace Conference.Screens.Fragments
{
    public class MapFragment : BaseFragment
    {
        private EventService eventService;
        private WebView webView;

        public static Fragment NewInstance()
        {
            return new MapFragment();
        }

        public static Fragment NewInstance(int userID, string name, PositionViewModel position)
        {
            return new MapFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            eventService = new EventService(ConnectivityHelper);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Map, container, false);
            webView = view.FindViewById<WebView>(Resource.Id.webView);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(Resource.String.menu_venue_map, MenuType.Map);

            // LoadDataAsync catches its own exceptions and shows them as a toast, so OnStart can
            // return at once.
            LoadDataAsync().Forget();
        }

        private async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                var eventModel = await eventService.EventRepo.GetEventAsync();

                // The await can finish after the user has left the screen; touching webView then
                // would use a destroyed view.
                if (IsViewDestroyed) return;

                // When both paths are set the HTML map wins, and only this branch turns JavaScript
                // on.
                if (!string.IsNullOrWhiteSpace(eventModel.HtmlMapLocalPath))
                {
                    var file = new Java.IO.File(eventModel.HtmlMapLocalPath);
                    if (!file.Exists())
                        return;
                    var uri = Android.Net.Uri.FromFile(file);
                    // Wide viewport with overview mode opens the page zoomed out to fit the
                    // screen, and zoom support lets the user pinch in.
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.LoadWithOverviewMode = true;
                    webView.Settings.SetSupportZoom(true);
                    webView.Settings.BuiltInZoomControls = true;
                    webView.Settings.JavaScriptEnabled = true;
                    var path = uri.ToString();
                    webView.LoadUrl(path);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(eventModel.MapLocalPath))
                {
                    var file = new Java.IO.File(eventModel.MapLocalPath);
                    if (!file.Exists())
                        return;
                    var uri = Android.Net.Uri.FromFile(file);
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.LoadWithOverviewMode = true;
                    webView.Settings.SetSupportZoom(true);
                    webView.Settings.BuiltInZoomControls = true;
                    var path = uri.ToString();
                    webView.LoadUrl(path);
                    return;
                }

            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the progress bar shown at
                // the start doesn't stay up.
                ProgressBarActivity?.HideProgressBar();
            }
        }
    }
}
