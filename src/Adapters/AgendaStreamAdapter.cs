using Android.Views;
using Conference.Shared.ViewModel;

namespace Conference.Adapters
{
    /// <summary>
    /// Agenda rows grouped by stream: the sessions of each stream in time order, with the stream's
    /// name above its first session.
    /// </summary>
    public class AgendaStreamAdapter : AgendaSessionAdapter
    {
        protected override bool ShowStream => false;

        protected override void BindHeader(ViewHolder holder, AgendaSessionViewModel item)
        {
            holder.StreamHeader.Visibility = item.IsFirstFromStream ? ViewStates.Visible : ViewStates.Gone;
            holder.StreamHeader.Text = string.IsNullOrWhiteSpace(item.StreamTitle)
                ? holder.ItemView.Context.GetString(Resource.String.agenda_no_stream)
                : item.StreamTitle;
        }
    }
}
