/*
 * Narrows the adapter's presentations to those whose title contains the typed text, ignoring case,
 * and marks the match in each. PerformFiltering builds the match list, and PublishResults gives it
 * to the adapter's Matches and notifies the view; Android runs the first on a worker thread and
 * the second on the UI thread. The highlight is written into Title2 on the shared Presentation
 * objects, and GetView shows it from there.
 */
using Android.Widget;
using Conference.Shared.Model;
using Java.Lang;
using System.Collections.Generic;

namespace Conference.Adapters
{
    public class PresentationFilter : Filter
    {
        private List<Presentation> presentations;
        private PresentationAutocompleteAdapter adapter;

        public PresentationFilter(PresentationAutocompleteAdapter adapter, List<Presentation> presentations)
            : base()
        {
            this.adapter = adapter;
            this.presentations = presentations;
        }

        protected override FilterResults PerformFiltering(ICharSequence constraint)
        {
            // Lower-cases the input so it can be compared with lower-cased titles; a null
            // constraint leaves value null and goes to the show-all branch.
            string value = constraint?.ToString().ToLower();
            FilterResults results = new FilterResults();
            // The adapter's current list, which may have been assigned after this filter was made.
            presentations = adapter.Items;

            if (presentations == null)
                return results;

            if (string.IsNullOrWhiteSpace(value))
            {
                // FilterResults.Values holds a Java object, so the managed list is wrapped before
                // it is stored.
                var javaObject = new JavaObject<List<Presentation>>(presentations);
                // Empty input shows every presentation with its plain title, so highlights left by
                // an earlier search are cleared.
                presentations.ForEach(x => x.Title2 = null);
                results.Values = javaObject;
                results.Count = presentations.Count;
            } else
            {
                var matches = new List<Presentation>();

                foreach (Presentation p in presentations)
                {
                    int index = p.Title.ToLower().IndexOf(value);
                    if (index != -1)
                    {
                        if (index == 0)
                        {
                            // For the title "Android Intro" and the input "and", index is 0, and
                            // Title2 becomes a bold "And" followed by "roid Intro"; Substring
                            // keeps the title's own capitals.
                            p.Title2 = "<font color=#000><b>" + p.Title.Substring(index, value.Length) + "</b></font>" +
                                p.Title.Substring(index + value.Length);
                        }
                        else
                        {
                            // For the input "intro", index is 8, so Title2 is the plain "Android
                            // ", then a bold "Intro", then the empty remainder.
                            p.Title2 = p.Title.Substring(0, index) + "<font color=#000><b>" + p.Title.Substring(index, value.Length) + "</b></font>" +
                            p.Title.Substring(index + value.Length);
                        }

                        matches.Add(p);
                    }
                }

                var javaObject = new JavaObject<List<Presentation>>(matches);
                results.Values = javaObject;
                results.Count = matches.Count;
            }

            return results;
        }

        protected override void PublishResults(ICharSequence constraint, FilterResults results)
        {
            // With no results Matches is emptied; the invalidate call tells the view to drop its
            // current data.
            if (results.Count == 0)
            {
                adapter.Matches = null;
                adapter.NotifyDataSetInvalidated();
            }
            else
            {
                var javaObject = results.Values as JavaObject<List<Presentation>>;
                adapter.Matches = javaObject.Value;
                adapter.NotifyDataSetChanged();
            }
        }
    }
}
