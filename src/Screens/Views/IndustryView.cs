/*
 * Shows up to four of a delegate's selected industries as buttons, two per row, and reports a
 * click by raising OnSelectedIndustry with the clicked button's industry ID. DrawUserInterests
 * must run first: it creates the four buttons and records them in tagButtons. UpdateIndustries
 * then fills those buttons from the delegateIndustries field set by the caller. While tagButtons
 * is empty, UpdateIndustries changes nothing, and calling DrawUserInterests again appends another
 * block of rows and buttons.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V4.Content;

namespace Conference.Screens.Views
{
    public class IndustryView : LinearLayout
    {
        public int DelegateID = -1;

        public delegate void IndustrySelectedEventHandler(int industry);
        public event IndustrySelectedEventHandler OnSelectedIndustry;

        /// <summary>
        /// Set by the caller; only items whose Selected flag is set are shown, in list order.
        /// </summary>
        public List<Shared.ViewModel.DelegateIndustryViewModel> delegateIndustries;
        List<Button> tagButtons;
        /// <summary>
        /// Fixed number of slots, so selected industries past the fourth are not shown.
        /// </summary>
        int tagCount = 4;

        public LinearLayout tagsView;

        public IndustryView(Context context, Android.Util.IAttributeSet attrs)
            : base(context, attrs)
        {
            SetWillNotDraw(false);
            // Filled by DrawUserInterests and read by UpdateIndustries, which indexes it slot by
            // slot.
            tagButtons = new List<Button>();
        }

        public IndustryView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            var vto = ViewTreeObserver;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Later frames can skip this view's own OnDraw while its children are still drawn.
            SetWillNotDraw(true);
        }

        public void DrawUserInterests()
        {
            Orientation = Orientation.Vertical;
            this.SetGravity(GravityFlags.Center);

            tagsView = new LinearLayout(Context);
            tagsView.BaselineAligned = false;
            tagsView.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            tagsView.Orientation = Orientation.Vertical;

            this.AddView(tagsView);

            LinearLayout rowLayout = null;

            for (var i = 0; i < tagCount; i++)
            {
                var section = new Button(Context);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    section.StateListAnimator = null;
                }

                section.SetAllCaps(false);
                section.Id = 100000 + i;
                // The unused-slot marker -1 until UpdateIndustries assigns a real IndustryID.
                section.Tag = -1;

                // Fixed 25 dp height, with the width following the text plus 4 dp padding on each
                // side.
                var sectionParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, DimensionHelper.DpToPx(25));
                sectionParams.SetMargins(0, 0, DimensionHelper.DpToPx(8), 0);
                section.LayoutParameters = sectionParams;
                section.SetPadding(DimensionHelper.DpToPx(4), 0, DimensionHelper.DpToPx(4), 0);

                section.SetTextSize(Android.Util.ComplexUnitType.Dip, 14.0f);
                section.SetBackgroundResource(Resource.Drawable.meetme_tags_bg);
                section.SetTextColor(this.Resources.GetColor(Resource.Color.profile_interests_selected));
                // Passes whatever ID the button holds when clicked. Before UpdateIndustries runs,
                // the buttons are visible but empty, so a click passes -1.
                section.Click += (sender, e) =>
                {
                    if (OnSelectedIndustry != null)
                    {
                        var btn = (Button)sender;
                        OnSelectedIndustry((int)btn.Tag);
                    }
                };

                // Holds at i = 0 and 2, giving two rows of two buttons.
                if (((i + 1) % 2) == 1) //this means we start a new row already
                {
                    rowLayout = new LinearLayout(Context)
                    {
                        BaselineAligned = false
                    };

                    var rowLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    rowLayoutParams.SetMargins(0, DimensionHelper.DpToPx(8), 0, 0);
                    rowLayout.LayoutParameters = rowLayoutParams;
                    rowLayout.Orientation = Orientation.Horizontal;

                    tagsView.AddView(rowLayout);

                }
                tagButtons.Add(section);
                rowLayout.AddView(section);
            }
        }

        public void UpdateIndustries()
        {
            if (delegateIndustries != null)
            {
                var selectedIndustries = new List<Shared.ViewModel.DelegateIndustryViewModel>();
                foreach (var t in delegateIndustries)
                {
                    if (t.Selected)
                        selectedIndustries.Add(t);
                }

                // Unused.
                var rows = Math.Ceiling((double)selectedIndustries.Count / 2);

                for (int i = 0; i < tagButtons.Count; i++)
                {
                    var tagButton = tagButtons[i];

                    //Set the tags here!
                        if (tagButtons.Count >= (i + 1) && selectedIndustries.Count >= (i + 1))
                        {
                            tagButton.Text = selectedIndustries[i].Name;
                            tagButton.Tag = selectedIndustries[i].IndustryID;
                            tagButton.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            tagButton.Text = "";
                            tagButton.Tag = -1;
                            // Invisible rather than Gone, so an empty slot keeps its space in the
                            // grid and cannot be clicked.
                            tagButton.Visibility = ViewStates.Invisible;
                        }

                }

            }
        }
    }
}
