/*
 * Lets outside code subscribe to the drawer opening and closing as C# events, each carrying the
 * drawer view. The support library's toggle keeps its own handling of the toolbar button through
 * the base calls.
 */
using System;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;

namespace Conference.Helpers
{
    /// <summary>
    /// Carries the drawer view that opened or closed, so one handler can tell several drawers
    /// apart.
    /// </summary>
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
    }

    /// <summary>
    /// The toolbar's menu button, telling when the drawer opens or closes.
    /// </summary>
    public class MyActionBarDrawerToggle : ActionBarDrawerToggle
    {
        public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;
        public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;

        public MyActionBarDrawerToggle(AppCompatActivity activity, DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerOpened(View drawerView)
        {
            // The base call runs first, so the toggle's own state is updated before subscribers
            // react. The event is raised only when someone has subscribed.
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }
    }
}
