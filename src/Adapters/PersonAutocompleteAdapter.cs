/*
 * Drives a name autocomplete: the adapter lists Matches, which only its PersonFilter fills, while
 * Items holds the full list of Delegate records that the filter searches. Filtering runs through
 * Android's Filter, so PerformFiltering works off the UI thread and PublishResults applies the
 * result on it. The filter writes into each matched Delegate's FullName2 an HTML version of the
 * name with the typed prefix in bold, and GetView renders FullName2 when it is set and FullName
 * otherwise. JavaObject wraps the managed result list so it can travel in FilterResults.Values.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Java.Lang;
using Debug = System.Diagnostics.Debug;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Adapters
{
    public class PersonAutocompleteAdapter : BaseAdapter<Delegate>, IFilterable
    {
        /// <summary>
        /// When true, inactive people who match are listed without highlighting; the flag is handed
        /// to the filter when the filter is created.
        /// </summary>
        bool showActiveUsers;

        /// <summary>
        /// The filtered subset that is shown; it is null before the first filter result and after
        /// an empty one, and either case makes Count 0.
        /// </summary>
        public List<Delegate> Matches { get; set; }
        public List<Delegate> Items { 
            get { return persons; } 
            // Setting Items only notifies, and Matches stays as it was until the next filtering
            // pass.
            set { persons = value; NotifyDataSetChanged(); }
        }

        List<Delegate> persons;
        PersonFilter filter;
        Android.Graphics.Color defaultColor;

        public PersonAutocompleteAdapter(List<Delegate> persons, bool showActiveUsers = false)
        {
            this.persons = persons;
            this.showActiveUsers = showActiveUsers;
            this.defaultColor = Android.Graphics.Color.ParseColor("#cccccc");
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Delegate this[int index] => Matches[index];

        public override int Count => Matches?.Count ?? 0;

        /// <summary>
        /// Reuses convertView when one is given. Its text color is the fixed color set in the
        /// constructor, while the bold prefix carries its own font color from the HTML.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;

            if (v == null)
            {
                LayoutInflater li = (LayoutInflater)parent.Context.GetSystemService(Android.Content.Context.LayoutInflaterService);
                v = li.Inflate(Resource.Layout.ListItemText, null);
            }

            var person = Matches[position];

            var txt = v.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (!string.IsNullOrWhiteSpace (person.FullName2))
                txt.TextFormatted = Android.Text.Html.FromHtml (person.FullName2);
            else
                txt.Text = person.FullName;
            txt.SetTextColor (defaultColor);

            return v;
        }

        /// <summary>
        /// The filter is created once on first access and then reused, so it keeps the
        /// showActiveUsers value it received at that moment.
        /// </summary>
        public Filter Filter
        {
            get
            {
                if (filter == null)
                    filter = new PersonFilter(this, this.showActiveUsers);

                return filter;
            }
        }
    }

    public class PersonFilter : Filter
    {
        PersonAutocompleteAdapter adapter;
        private bool showActiveUsers;

        public PersonFilter(PersonAutocompleteAdapter adapter, bool showActiveUsers)
        {
            this.adapter = adapter;
            this.showActiveUsers = showActiveUsers;
        }

        /// <summary>
        /// Items is copied with ToList before searching, but the Delegate objects are shared, so
        /// the FullName2 values written here are the ones GetView later renders.
        /// </summary>
        protected override FilterResults PerformFiltering(ICharSequence constraint)
        {
            string charSequenceString = constraint?.ToString().ToLower();
            var results = new FilterResults();
            var items = adapter.Items?.ToList();

            if (items == null)
                return results;

            // An empty or whitespace constraint lists everyone and clears FullName2, so plain
            // names show.
            if (string.IsNullOrWhiteSpace(charSequenceString))
            {
                // Return the entire list
                JavaObject<List<Delegate>> javaObject = new JavaObject<List<Delegate>>(items);
                items.ForEach(x => x.FullName2 = null);
                results.Values = javaObject;
                results.Count = items.Count;
            }
            else
            {
                // Return only the items matching the constraint
                List<Delegate> resultsList = new List<Delegate>();
                
                foreach (var person in items)
                {
                    List<int> matchPositions = new List<int> ();
                    // First, middle and last name are each tested as a prefix, ignoring case, and
                    // each hit records where that name part starts inside FullName.
                    if (!string.IsNullOrWhiteSpace(person.FirstName) && person.FirstName.StartsWith(charSequenceString, StringComparison.OrdinalIgnoreCase))
                        matchPositions.Add(person.FullName.IndexOf(person.FirstName));

                    if (!string.IsNullOrWhiteSpace(person.MiddleName) && person.MiddleName.StartsWith(charSequenceString, StringComparison.OrdinalIgnoreCase))
                        matchPositions.Add(person.FullName.IndexOf(person.MiddleName));

                    if (!string.IsNullOrWhiteSpace(person.LastName) && person.LastName.StartsWith(charSequenceString, StringComparison.OrdinalIgnoreCase))
                        matchPositions.Add(person.FullName.IndexOf(person.LastName));
                    
                    if (matchPositions.Count == 0)
                        continue;

                    // When showActiveUsers is set, inactive matches are added without writing
                    // FullName2.
                    if (!person.IsActive && this.showActiveUsers)
                    {
                        resultsList.Add(person);
                    } else
                    {
                        // Each hit overwrites FullName2, so with several hits the last of first,
                        // middle and last name decides the bold part. Example: FullName "Red Oak"
                        // with input "oa" matches at 4, giving "Red ", then "Oa" in bold, then
                        // "k".
                        for (int i = 0; i < matchPositions.Count; i++)
                        { 
                            int pos = matchPositions[i];
                            // At position 0 there is no text before the match, so only the bold
                            // part and the rest are joined.
                            if (pos == 0) {
                            person.FullName2 = "<font color=#000><b>" +
                                person.FullName.Substring (pos, charSequenceString.Length) +
                                    "</b></font>" +
                                person.FullName.Substring (pos + charSequenceString.Length);
                        } else {
                            person.FullName2 = person.FullName.Substring (0, pos) +
                                "<font color=#000><b>" +
                                person.FullName.Substring (pos, charSequenceString.Length) +
                                    "</b></font>" +
                                person.FullName.Substring (pos + charSequenceString.Length);
                        }
                        }
                        resultsList.Add(person);
                    }
                }

                var javaObject = new JavaObject<List<Delegate>>(resultsList);
                results.Values = javaObject;
                results.Count = resultsList.Count;
            }

            return results;
        }

        protected override void PublishResults(ICharSequence constraint, FilterResults results)
        {
            // A null Items list also lands here with a count of 0. Matches is emptied, so no
            // earlier suggestion stays, and the adapter is invalidated.
            if (results.Count == 0)
            {
                adapter.Matches = null;
                adapter.NotifyDataSetInvalidated();
            }
            else
            {
                // A count above zero means Values holds the JavaObject list built in
                // PerformFiltering.
                JavaObject<List<Delegate>> javaObject = results.Values as JavaObject<List<Delegate>>;
                adapter.Matches = javaObject.Value;
                adapter.NotifyDataSetChanged();
            }
        }
    }

    /// <summary>
    /// Wrapper that lets a managed value be stored where Android expects a Java object, such as
    /// FilterResults.Values.
    /// </summary>
    public class JavaObject<T> : Java.Lang.Object
    {
        public JavaObject(T obj)
        {
            Value = obj;
        }

        public T Value { get; private set; }
    }
}
