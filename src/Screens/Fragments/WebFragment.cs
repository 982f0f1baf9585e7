/*
 * Shows a single web page whose address NewInstance puts in the fragment arguments and OnCreate
 * reads back. OnCreateView loads it into a WebView with JavaScript on and the page scaled to fit
 * the screen width.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace Conference.Screens.Fragments
{
	public class WebFragment : BaseFragment
	{
		private const string URL = "WebUrl";

		private string url;

		public static WebFragment NewInstance(string targetUrl)
		{
			var bundle = new Bundle();
			bundle.PutString(URL, targetUrl);
			return new WebFragment { Arguments = bundle };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if (Arguments != null)
			{
				// A missing key gives an empty string.
				url = Arguments.GetString(URL, string.Empty);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_web, container, false);

			var webView = view.FindViewById<WebView>(Resource.Id.webView);
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.UseWideViewPort = true;
			webView.Settings.LoadWithOverviewMode = true;

			webView.LoadUrl(url);

			return view;
		}
	}
}
