/*
 * Supplies rows for an Android autocomplete dropdown of presentations. Items holds the full list
 * and Matches the subset on screen; PresentationFilter reads Items, sets Matches and calls the
 * notify methods. Count, the indexer and GetView read only Matches. Each row shows the filter's
 * highlighted HTML title when there is one, otherwise the plain title.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;
using System.Collections.Generic;

namespace Conference.Adapters
{
    public class PresentationAutocompleteAdapter : BaseAdapter<Presentation>, IFilterable
    {
        private List<Presentation> presentations;
        private PresentationFilter filter;
        private Color defaultColor;

        /// <summary>
        /// Set by the filter, and null after a search with no results, which Count reports as zero
        /// rows.
        /// </summary>
        public List<Presentation> Matches { get; set; }

        public List<Presentation> Items
        {
            get { return presentations; }
            // The filter reads this list each time it runs, so a list assigned later is searched.
            set { presentations = value; NotifyDataSetChanged(); }
        }

        public PresentationAutocompleteAdapter()
            : base()
        {
            this.presentations = new List<Presentation>();
            // Text color applied to every row in GetView.
            this.defaultColor = Color.ParseColor("#cccccc");
        }

        public override long GetItemId(int position)
        {
            // The row position is used as the id, so an id refers to a position in Matches, not to
            // a particular presentation.
            return position;
        }

        public override Presentation this[int index]
        {
            get
            {
                return Matches[index];
            }
        }

        public override int Count
        {
            get
            {
                return Matches?.Count ?? 0;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Reuses a recycled row when the list supplies one, so only a new row is inflated.
            if (view == null)
            {
                LayoutInflater inflater = (LayoutInflater)parent.Context.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(Resource.Layout.dropdown_item, null);
            }

            Presentation presentation = Matches[position];
            var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // Title2 holds markup built by the filter, and Html.FromHtml renders it so the matched
            // part shows in bold.
            if (! string.IsNullOrWhiteSpace(presentation.Title2) )
            {
                textView.TextFormatted = Html.FromHtml(presentation.Title2);
            }
            else
            {
                textView.Text = presentation.Title;
            }

            textView.SetTextColor(defaultColor);
            return view;
        }

        public Filter Filter
        {
            get
            {
                // Created lazily once; it searches Items as it is when filtering runs.
                if (filter == null)
                    filter = new PresentationFilter(this, presentations);

                return filter;
            }
        }
    }
}
