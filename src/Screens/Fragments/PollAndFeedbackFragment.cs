/*
 * Shows either the poll or the feedback form for one presentation, building the form's controls in
 * code from the data the services return and reading the answers back from those controls when the
 * user sends them. NewInstance stores position, presentation ID and title in the arguments;
 * OnCreate reads them and picks feedback mode when position is 2, otherwise poll mode. OnStart and
 * the refresh menu item call LoadDataAsync, which fetches one model and hands it to CreatePollUI
 * or CreateFeedbackUI. Each send button reads answers by scanning the active container's children
 * by type or tag, posts them, then switches to the already-voted view.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using System;
using Android.App;
using Conference.Shared.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Content;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Fragments
{
    public class PollAndFeedbackFragment : BaseFragment
    {
        /// <summary>
        /// Log category passed to LogService for errors caught in the load and send methods.
        /// </summary>
        public const string TAG = "coPollAndFeedbackFragment";

        /// <summary>
        /// Starting value of each rating bar, and the value GetFeedBackRating falls back to when a
        /// tagged child is not a rating bar.
        /// </summary>
        private const int DEFAULT_RATING = 3;

        /// <summary>
        /// Bundle keys shared by NewInstance, OnCreate, OnSaveInstanceState and OnActivityCreated,
        /// so the arguments and the saved state use the same names.
        /// </summary>
        const string PRESENTATION_ID = "PresentationID";
        const string PRESENTATION_TITLE = "PresentationTitle";
        const string POSITION = "Position";

        #region Fields
        /// <summary>
        /// Created once in OnCreate and shown around every network call; each method that shows it
        /// also dismisses it before returning.
        /// </summary>
        private ProgressDialog progressDialog;
        /// <summary>
        /// Scroll containers for the two modes; exactly one of them is made visible when data
        /// arrives, and both are hidden when there is no presentation.
        /// </summary>
        private NestedScrollView pollView;
        private NestedScrollView feedbackView;
        /// <summary>
        /// Inside each mode the disabled, voted and active views are switched so only one shows at
        /// a time; the active views are refilled with generated controls on each load.
        /// </summary>
        private LinearLayout pollVotedView;
        private LinearLayout pollActiveView;
        private LinearLayout feedbackVotedView;
        private LinearLayout feedbackActiveView;
        private TextView pollDisabledView;
        private TextView feedbackDisabledView;
        /// <summary>
        /// Shown instead of both modes when the presentation ID is 0.
        /// </summary>
        private TextView txtEmpty;
        #endregion

        #region Parameters
        private int position;
        private int presentationID;
        private string presentationTitle;
        /// <summary>
        /// True only when position is 2; LoadDataAsync uses it to decide whether the feedback or
        /// the poll is fetched.
        /// </summary>
        private bool isFeedBackEnabled;
        /// <summary>
        /// Last loaded models; the send methods use their IDs, and GetVotesFromUI uses poll.Type to
        /// know which controls to read.
        /// </summary>
        private Feedback feedback;
        private Poll poll;

        private PollService pollService;
        private FeedbackService feedbackService;

        /// <summary>
        /// Packs the three values into the fragment's arguments bundle, which OnCreate reads back;
        /// position 2 selects feedback mode.
        /// </summary>
        public static PollAndFeedbackFragment NewInstance(int position, int presentationID, string presentationTitle)
        {
            var frag = new PollAndFeedbackFragment();
            var args = new Bundle();
            args.PutInt(PollAndFeedbackFragment.POSITION, position);
            args.PutInt(PollAndFeedbackFragment.PRESENTATION_ID, presentationID);
            args.PutString(PollAndFeedbackFragment.PRESENTATION_TITLE, presentationTitle);
            frag.Arguments = args;
            return frag;
        }
        #endregion

        #region Life Cycles
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.HasOptionsMenu = true;
            this.pollService = new PollService(this.ConnectivityHelper);
            this.feedbackService = new FeedbackService(this.ConnectivityHelper);
            this.progressDialog = ProgressDialogHelper.Create(this.Activity);
            // Without arguments the fields keep their defaults: position 0, which means poll mode,
            // and presentation ID 0, which makes LoadDataAsync show the empty text.
            if (this.Arguments != null)
            {
                this.position = this.Arguments.GetInt(PollAndFeedbackFragment.POSITION);
                this.presentationID = this.Arguments.GetInt(PollAndFeedbackFragment.PRESENTATION_ID);
                this.presentationTitle = this.Arguments.GetString(PollAndFeedbackFragment.PRESENTATION_TITLE);
            }

            // Example: NewInstance(2, 15, title) gives feedback mode, while positions 0, 1 or 3
            // give poll mode.
            this.isFeedBackEnabled = this.position == 2;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Saved values overwrite the ones read from arguments; the fallbacks 1, 0 and null
            // apply to keys missing from the bundle.
            if (savedInstanceState != null)
            {
                this.position = savedInstanceState.GetInt(PollAndFeedbackFragment.POSITION, 1);
                this.presentationID = savedInstanceState.GetInt(PollAndFeedbackFragment.PRESENTATION_ID, 0);
                this.presentationTitle = savedInstanceState.GetString(PollAndFeedbackFragment.PRESENTATION_TITLE, null);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Same keys as the arguments, so OnActivityCreated can read them back after the
            // fragment is recreated.
            outState.PutInt(POSITION, this.position);
            outState.PutInt(PRESENTATION_ID, this.presentationID);
            outState.PutString(PRESENTATION_TITLE, this.presentationTitle);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_poll_and_feedback, container, false);
            // Only view references are captured here; the controls inside the active containers
            // are built later by CreatePollUI and CreateFeedbackUI.
            this.pollView = view.FindViewById<NestedScrollView>(Resource.Id.poll_view);
            this.pollVotedView = view.FindViewById<LinearLayout>(Resource.Id.poll_voted_view);
            this.pollActiveView = view.FindViewById<LinearLayout>(Resource.Id.poll_active_view);
            this.pollDisabledView = view.FindViewById<TextView>(Resource.Id.poll_disabled_view);

            this.feedbackView = view.FindViewById<NestedScrollView>(Resource.Id.feedback_view);
            this.feedbackVotedView = view.FindViewById<LinearLayout>(Resource.Id.feedback_voted_view);
            this.feedbackActiveView = view.FindViewById<LinearLayout>(Resource.Id.feedback_active_view);
            this.feedbackDisabledView = view.FindViewById<TextView>(Resource.Id.feedback_disabled_view);

            this.txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);

            return view;
        }
        #endregion

        #region ItemClicked
        private void spPresentation_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var item = JavaHelper.GetInstance<Presentation>((sender as Spinner).SelectedItem);
            this.presentationID = item.PresentationID;
            LoadDataAsync(item.PresentationID).Forget();
        }
        #endregion

        public override void OnStart()
        {
            base.OnStart();

            // The title falls back to the generic poll-and-feedback string when no presentation
            // title was passed.
            this.FragmentActivity?.SetSelected(this.presentationTitle ?? this.GetString(Resource.String.msg_poll_and_feedback), MenuType.Polls);
            // Reloads every time the fragment starts, so returning to it shows fresh data; the
            // task is not awaited and handles its own errors.
            this.LoadDataAsync(this.presentationID).Forget();
          
        }

        /// <summary>
        /// Chooses between the empty message and a fetch; after a successful fetch exactly one of
        /// the poll or feedback UIs is built, while a caught exception is logged and shown as a
        /// toast.
        /// </summary>
        async Task LoadDataAsync(int presentationId)
        {
            // Zero means no presentation: both mode containers are hidden and the method returns
            // before any connectivity check or dialog.
            if (presentationID == 0)
            {
                this.txtEmpty.Visibility = ViewStates.Visible;
                this.pollView.Visibility = ViewStates.Gone;
                this.feedbackView.Visibility = ViewStates.Gone;
                return;
            }
            else
            {
                this.txtEmpty.Visibility = ViewStates.Gone;
            }

            // Returns before the dialog is shown, so no dismiss is needed on this path.
            if (!this.CheckInternetConnection()) return;

            this.progressDialog.Show();

            try
            {
                if (this.isFeedBackEnabled)
                {
                    this.feedback = await this.feedbackService.GetFeedbackAsync(presentationId);
                    this.CreateFeedbackUI(this.feedback);
                }
                else
                {
                    this.poll = await this.pollService.GetPollAsync(presentationId);
                    this.CreatePollUI(this.poll);
                }
            }
            catch (Exception ex)
            {
                LogService.Error(TAG, ex);
                ToastHelper.ShowError(this.Activity, ex);
            }

            // Dismissal runs after the try/catch so it follows both success and caught failures;
            // it has its own try so a failing dismiss is only logged rather than escaping the
            // fire-and-forget task.
            try { if (this.progressDialog != null && this.progressDialog.IsShowing) this.progressDialog.Dismiss(); } catch (Exception ex) { LogService.Error(this, ex); }
        }

        #region Poll UI
        /// <summary>
        /// Three outcomes: null shows the disabled message, an already-voted poll shows the voted
        /// message, and an open poll rebuilds the active view with a title, a divider, controls for
        /// each item and a send button.
        /// </summary>
        private void CreatePollUI(Poll poll)
        {
            this.pollView.Visibility = ViewStates.Visible;
            this.feedbackView.Visibility = ViewStates.Gone;

            if (poll == null)
            {
                this.pollDisabledView.Visibility = ViewStates.Visible;
                this.pollVotedView.Visibility = ViewStates.Gone;
                this.pollActiveView.Visibility = ViewStates.Gone;

                // Short messages are centred in the scroll view, while the form is pinned to the
                // top.
                this.SetPollViewGravity(GravityFlags.Center);
                return;
            }

            if (poll.IsVoted)
            {
                this.pollDisabledView.Visibility = ViewStates.Gone;
                this.pollVotedView.Visibility = ViewStates.Visible;
                this.pollActiveView.Visibility = ViewStates.Gone;

                this.SetPollViewGravity(GravityFlags.Center);
            }
            else
            {
                this.pollDisabledView.Visibility = ViewStates.Gone;
                this.pollVotedView.Visibility = ViewStates.Gone;
                this.pollActiveView.Visibility = ViewStates.Visible;

                this.SetPollViewGravity(GravityFlags.Top);

                // Clearing first keeps a reload or refresh from appending a second copy of the
                // form under the first.
                this.pollActiveView.RemoveAllViews();

                TextView pollTitle = new TextView(this.Activity);
                pollTitle.Text = poll.Title;
                pollTitle.Gravity = GravityFlags.Center;
                pollTitle.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.default_medium_title_text_size));
                this.pollActiveView.AddView(pollTitle);

                View separateView = new View(this.Activity);
                // The divider is 1dp tall and full width, with the standard line padding above and
                // below.
                var separateParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, DimensionHelper.DpToPx(1));
                var separateParentPadding = (int)this.Resources.GetDimension(Resource.Dimension.light_list_divider_inset);
                var separateVerticalPadding = (int)this.Resources.GetDimension(Resource.Dimension.default_list_line_padding);
                separateParams.SetMargins(0, separateVerticalPadding, 0, separateVerticalPadding);
                separateView.LayoutParameters = separateParams;
                separateView.SetBackgroundColor(this.Resources.GetColor(Resource.Color.grey_lighter));
                this.pollActiveView.AddView(separateView);

                // Created on the first single-answer item only, so all radio buttons share one
                // group and at most one can be checked.
                RadioGroup rgPollItems = null;
                foreach (var pollItem in poll.PollItems)
                {
                    // Every item follows the poll-wide Type: text polls get a label plus an
                    // EditText, single-answer polls a radio button, and any other type a checkbox.
                    if (poll.Type == PollType.Text)
                    {
                        TextView txtPollItem = new TextView(this.Activity);
                        LinearLayout.LayoutParams txtPollItemParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        int padding = (int)this.Resources.GetDimension(Resource.Dimension.list_item_padding);
                        txtPollItemParams.SetMargins(padding, padding, padding, padding);
                        txtPollItem.LayoutParameters = txtPollItemParams;
                        txtPollItem.Text = pollItem.Content;
                        this.pollActiveView.AddView(txtPollItem);

                        EditText edtPollItem = new EditText(this.Activity);
                        edtPollItem.Hint = this.GetString(Resource.String.msg_your_comment);
                        // The tag carries the poll item ID so GetVotesFromUI can build the vote
                        // from the control alone.
                        edtPollItem.Tag = pollItem.PollItemID;

                        this.pollActiveView.AddView(edtPollItem);
                    }
                    else if (poll.Type == PollType.SingleAnswer)
                    {
                        if (rgPollItems == null)
                        {
                            rgPollItems = new RadioGroup(this.Activity);
                            this.pollActiveView.AddView(rgPollItems);
                        }

                        AppCompatRadioButton rbPollItem = new AppCompatRadioButton(this.Activity);
                        rbPollItem.Text = pollItem.Content;
                        rbPollItem.Tag = pollItem.PollItemID;
                        RadioGroup.LayoutParams param = new RadioGroup.LayoutParams(RadioGroup.LayoutParams.WrapContent, RadioGroup.LayoutParams.WrapContent);
                        param.BottomMargin = DimensionHelper.DpToPx(12);
                        rbPollItem.LayoutParameters = param;

                        rgPollItems.AddView(rbPollItem);
                    }
                    else
                    {
                        // Checkboxes go straight into the active view, which is where
                        // GetVotesFromUI looks for them.
                        AppCompatCheckBox cbPollItem = new AppCompatCheckBox(this.Activity);
                        cbPollItem.Text = pollItem.Content;
                        cbPollItem.Tag = pollItem.PollItemID;
                        LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                        param.BottomMargin = DimensionHelper.DpToPx(12);
                        cbPollItem.LayoutParameters = param;

                        this.pollActiveView.AddView(cbPollItem);
                    }
                }

                // The style is applied both through the themed context and through the default
                // style argument.
                Button btnSendPollVote = new Button(new ContextThemeWrapper(this.Activity, Resource.Style.TransparentButtonStyle), null, Resource.Style.TransparentButtonStyle);
                var btnSendPollVoteParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                // Top margin uses the divider inset and bottom margin the line padding, separating
                // the button from the last item.
                btnSendPollVoteParams.SetMargins(0, separateParentPadding, 0, separateVerticalPadding);
                btnSendPollVoteParams.Gravity = GravityFlags.CenterHorizontal;
                btnSendPollVoteParams.Height = (int)this.Resources.GetDimension(Resource.Dimension.telephonebook_button_height);
                btnSendPollVote.LayoutParameters = btnSendPollVoteParams;
                btnSendPollVote.Text = this.GetString(Resource.String.msg_send_poll_vote);
                // The async lambda runs SendPollVoteAsync, which logs and toasts exceptions raised
                // inside its try block.
                btnSendPollVote.Click += async (sender, e) =>
                {
                    await this.SendPollVoteAsync();
                };
                this.pollActiveView.AddView(btnSendPollVote);
            }
        }

        /// <summary>
        /// Order matters: connectivity check, dialog, read votes, post, then switch to the voted
        /// view; the poll is not refetched after a successful vote.
        /// </summary>
        private async Task SendPollVoteAsync()
        {
            if (!this.CheckInternetConnection()) return;

            this.progressDialog.Show();

            try
            {
                var votes = this.GetVotesFromUI();
                // Null means a required answer is missing and an empty list means nothing was
                // checked; both stop the send. The dialog is dismissed here because the return
                // skips the dismiss at the end.
                if (votes == null || votes.Count == 0)
                {
                    this.progressDialog.Dismiss();
                    ToastHelper.ShowError(this.Activity, this.GetString(Resource.String.msg_please_answer_the_question), ToastLength.Long);
                    return;
                }

                // Uses the ID of the poll loaded by the last LoadDataAsync call.
                await this.pollService.VoteAsync(this.poll.PollID, votes);

                this.pollVotedView.Visibility = ViewStates.Visible;
                this.pollActiveView.Visibility = ViewStates.Gone;
                this.SetPollViewGravity(GravityFlags.Center);
            }
            catch (Exception ex)
            {
                LogService.Error(TAG, ex);
                ToastHelper.ShowError(this.Activity, ex);
            }


            // Same guarded dismissal as in LoadDataAsync, reached after success or a caught
            // failure.
            try { if (this.progressDialog != null && this.progressDialog.IsShowing) this.progressDialog.Dismiss(); } catch (Exception ex) { LogService.Error(this, ex); }
        }

        /// <summary>
        /// The first child of the scroll view holds the content; NestedScrollView lays out its
        /// children with FrameLayout.LayoutParams, which is why the cast can set gravity.
        /// </summary>
        private void SetPollViewGravity(GravityFlags gravity)
        {
            var layoutParams = this.pollView.GetChildAt(0).LayoutParameters;
            (layoutParams as FrameLayout.LayoutParams).Gravity = gravity;
        }

        /// <summary>
        /// Reads answers back by scanning the direct children of the active poll view by control
        /// type, using the IDs stored in their tags; the pass chosen by poll.Type matches how
        /// CreatePollUI built the controls.
        /// </summary>
        private List<PollVoteViewModel> GetVotesFromUI()
        {
            var votes = new List<PollVoteViewModel>();
            if (this.poll.Type == PollType.Text)
            {
                for (int i = 0; i < this.pollActiveView.ChildCount; i++)
                {
                    var view = this.pollActiveView.GetChildAt(i);
                    var editText = view as EditText;
                    if (editText != null)
                    {
                        // Every text answer is required: one blank field discards the answers
                        // collected so far and returns null.
                        if (String.IsNullOrWhiteSpace(editText.Text)) return null;
                        votes.Add(new PollVoteViewModel() { PollItemID = ((int)editText.Tag), Content = editText.Text });
                    }
                }
            }
            else if (this.poll.Type == PollType.SingleAnswer)
            {
                for (int i = 0; i < this.pollActiveView.ChildCount; i++)
                {
                    var view = this.pollActiveView.GetChildAt(i);
                    var radioGroup = view as RadioGroup;
                    if (radioGroup != null)
                    {
                        var checkedId = radioGroup.CheckedRadioButtonId;
                        // -1 is RadioGroup's value for no checked button, which makes the whole
                        // answer missing.
                        if (checkedId == -1)
                        {
                            return null;
                        }
                        var selectedRb = radioGroup.FindViewById<AppCompatRadioButton>(checkedId);
                        // Example: if the button tagged 42 is checked, the list holds one vote
                        // with PollItemID 42 and no content.
                        votes.Add(new PollVoteViewModel() { PollItemID = ((int)selectedRb.Tag) });
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.pollActiveView.ChildCount; i++)
                {
                    var view = this.pollActiveView.GetChildAt(i);
                    var checkBox = view as AppCompatCheckBox;
                    // Only checked boxes become votes, so the list can be empty; example: boxes
                    // tagged 7, 8 and 9 with 7 and 9 checked give two votes.
                    if (checkBox != null && checkBox.Checked)
                    {
                        votes.Add(new PollVoteViewModel() { PollItemID = ((int)checkBox.Tag) });
                    }
                }
            }

            return votes;
        }
        #endregion

        #region Feedback UI
        /// <summary>
        /// Mirrors CreatePollUI: null shows the disabled message, submitted feedback the voted
        /// message, and otherwise the active view is cleared and rebuilt with a title, a divider, a
        /// rating row for each non-blank question, a comment box and a send button.
        /// </summary>
        private void CreateFeedbackUI(Feedback feedback)
        {
            this.pollView.Visibility = ViewStates.Gone;
            this.feedbackView.Visibility = ViewStates.Visible;

            if (feedback == null)
            {
                this.feedbackDisabledView.Visibility = ViewStates.Visible;
                this.feedbackVotedView.Visibility = ViewStates.Gone;
                this.feedbackActiveView.Visibility = ViewStates.Gone;

                this.SetFeedbackViewGravity(GravityFlags.Center);
                return;
            }

            if (feedback.IsSubmitted)
            {
                this.feedbackDisabledView.Visibility = ViewStates.Gone;
                this.feedbackVotedView.Visibility = ViewStates.Visible;
                this.feedbackActiveView.Visibility = ViewStates.Gone;

                this.SetFeedbackViewGravity(GravityFlags.Center);

                return;
            }

            this.feedbackDisabledView.Visibility = ViewStates.Gone;
            this.feedbackVotedView.Visibility = ViewStates.Gone;
            this.feedbackActiveView.Visibility = ViewStates.Visible;

            this.SetFeedbackViewGravity(GravityFlags.Top);

            this.feedbackActiveView.RemoveAllViews();

            TextView feedbackTitle = new TextView(this.Activity);
            feedbackTitle.Text = feedback.Title;
            feedbackTitle.Gravity = GravityFlags.Center;
            feedbackTitle.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.default_medium_title_text_size));
            this.feedbackActiveView.AddView(feedbackTitle);

            View separateView = new View(this.Activity);
            var separateParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, DimensionHelper.DpToPx(1));
            var separateParentPadding = (int)this.Resources.GetDimension(Resource.Dimension.light_list_divider_inset);
            var separateVerticalPadding = (int)this.Resources.GetDimension(Resource.Dimension.default_list_line_padding);
            separateParams.SetMargins(0, separateVerticalPadding, 0, separateVerticalPadding);
            separateView.LayoutParameters = separateParams;
            separateView.SetBackgroundColor(this.Resources.GetColor(Resource.Color.grey_lighter));
            this.feedbackActiveView.AddView(separateView);

            // Blank questions get no rating bar, so no child carries that answer tag and the
            // matching result field is never set in GetFeedbackResultFromUI; example: with only
            // Question2 blank, bars tagged Answer1, Answer3, Answer4 and Answer5 exist.
            if (!String.IsNullOrWhiteSpace(feedback.Question1))
            {
                this.CreateFeedbackRatingUI(this.feedbackActiveView, feedback.Question1, "Answer1");
            }
            if (!String.IsNullOrWhiteSpace(feedback.Question2))
            {
                this.CreateFeedbackRatingUI(this.feedbackActiveView, feedback.Question2, "Answer2");
            }
            if (!String.IsNullOrWhiteSpace(feedback.Question3))
            {
                this.CreateFeedbackRatingUI(this.feedbackActiveView, feedback.Question3, "Answer3");
            }
            if (!String.IsNullOrWhiteSpace(feedback.Question4))
            {
                this.CreateFeedbackRatingUI(this.feedbackActiveView, feedback.Question4, "Answer4");
            }
            if (!String.IsNullOrWhiteSpace(feedback.Question5))
            {
                this.CreateFeedbackRatingUI(this.feedbackActiveView, feedback.Question5, "Answer5");
            }

            EditText edtAnswerCustom = new EditText(this.Activity);
            // The free-text comment is tagged Answer6, which GetFeedbackResultFromUI maps to
            // AnswerCustom.
            edtAnswerCustom.Tag = "Answer6";
            edtAnswerCustom.Hint = this.GetString(Resource.String.msg_feedback_comment);

            this.feedbackActiveView.AddView(edtAnswerCustom);

            Button btnSendFeedback = new Button(new ContextThemeWrapper(this.Activity, Resource.Style.TransparentButtonStyle), null, Resource.Style.TransparentButtonStyle);
            var btnSendFeedbackParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            btnSendFeedbackParams.SetMargins(0, separateParentPadding, 0, separateVerticalPadding);
            btnSendFeedbackParams.Gravity = GravityFlags.CenterHorizontal;
            btnSendFeedbackParams.Height = (int)this.Resources.GetDimension(Resource.Dimension.telephonebook_button_height);
            btnSendFeedback.LayoutParameters = btnSendFeedbackParams;
            btnSendFeedback.Text = this.GetString(Resource.String.msg_send_feedback);
            btnSendFeedback.Click += async (sender, e) =>
            {
                await this.SendFeedbackAsync();
            };
            this.feedbackActiveView.AddView(btnSendFeedback);
        }

        /// <summary>
        /// Same first-child gravity switch as SetPollViewGravity, applied to the feedback scroll
        /// view.
        /// </summary>
        private void SetFeedbackViewGravity(GravityFlags gravity)
        {
            var layoutParams = this.feedbackView.GetChildAt(0).LayoutParameters;
            (layoutParams as FrameLayout.LayoutParams).Gravity = gravity;
        }

        /// <summary>
        /// Adds a centred question label and a rating bar under it; the tag passed in goes on the
        /// rating bar only, so the bar is the child GetFeedbackResultFromUI picks up.
        /// </summary>
        private void CreateFeedbackRatingUI(LinearLayout parentView, string question, string tag)
        {
            TextView tvQuestion = new TextView(this.Activity);
            LinearLayout.LayoutParams txtQuestionParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            int padding = (int)this.Resources.GetDimension(Resource.Dimension.list_item_padding);
            txtQuestionParams.SetMargins(padding, padding, padding, padding);
            tvQuestion.LayoutParameters = txtQuestionParams;
            tvQuestion.Text = question;
            tvQuestion.Gravity = GravityFlags.Center;
            parentView.AddView(tvQuestion);

            AppCompatRatingBar ratingbar = new AppCompatRatingBar(this.Activity);
            ratingbar.Tag = tag;
            LinearLayout.LayoutParams paramsRatingbar = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            paramsRatingbar.Gravity = GravityFlags.CenterHorizontal;
            ratingbar.LayoutParameters = paramsRatingbar;
            // Six stars in whole steps, so ratings are whole numbers up to 6, starting at
            // DEFAULT_RATING.
            ratingbar.NumStars = 6;
            ratingbar.StepSize = 1.0f;
            ratingbar.Rating = DEFAULT_RATING;

            parentView.AddView(ratingbar);
        }

        /// <summary>
        /// Unlike the poll path there is no emptiness check, since every rating bar already holds a
        /// value; the comment box may be blank.
        /// </summary>
        private async Task SendFeedbackAsync()
        {
            if (!this.CheckInternetConnection()) return;

            this.progressDialog.Show();

            try
            {
                var result = this.GetFeedbackResultFromUI();
                // Uses the ID of the feedback loaded by the last LoadDataAsync call; on success
                // the voted view replaces the form without refetching.
                await this.feedbackService.SendAsync(this.feedback.FeedbackID, result);

                this.feedbackVotedView.Visibility = ViewStates.Visible;
                this.feedbackActiveView.Visibility = ViewStates.Gone;

                this.SetFeedbackViewGravity(GravityFlags.Center);
            }
            catch (Exception ex)
            {
                LogService.Error(TAG, ex);
                ToastHelper.ShowError(this.Activity, ex);
            }


            try { if (this.progressDialog != null && this.progressDialog.IsShowing) this.progressDialog.Dismiss(); } catch (Exception ex) { LogService.Error(this, ex); }
        }

        /// <summary>
        /// Walks the direct children of the active feedback view and routes each by its tag string;
        /// untagged views such as labels, the divider and the button map to an empty string and
        /// match nothing.
        /// </summary>
        private FeedbackResultViewModel GetFeedbackResultFromUI()
        {
            var result = new FeedbackResultViewModel();
            for (int i = 0; i < this.feedbackActiveView.ChildCount; i++)
            {
                var view = this.feedbackActiveView.GetChildAt(i);
                var tag = view.Tag == null ? string.Empty : view.Tag.ToString();

                if (tag == "Answer1")
                {
                    result.Answer1 = GetFeedBackRating(view);
                }
                else if (tag == "Answer2")
                {
                    result.Answer2 = GetFeedBackRating(view);
                }
                else if (tag == "Answer3")
                {
                    result.Answer3 = GetFeedBackRating(view);
                }
                else if (tag == "Answer4")
                {
                    result.Answer4 = GetFeedBackRating(view);
                }
                else if (tag == "Answer5")
                {
                    result.Answer5 = GetFeedBackRating(view);
                }
                else if (tag == "Answer6")
                {
                    var edtAnswerCustom = view as EditText;
                    if (edtAnswerCustom != null)
                    {
                        result.AnswerCustom = edtAnswerCustom.Text;
                    }
                }
            }
            return result;
        }

        private int GetFeedBackRating(View childView)
        {
            var ratingbar = childView as AppCompatRatingBar;
            if (ratingbar != null)
            {
                // The cast truncates, but with a step size of 1 the rating is already a whole
                // number.
                return (int)ratingbar.Rating;
            }
            return DEFAULT_RATING;
        }
        #endregion
        #region SlideMenu      

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips menu creation when the fragment is not attached to an activity.
            if (!this.IsAdded) return;
            base.OnCreateOptionsMenu(menu, inflater);
            // Inflate the menu; this adds items to the action bar if it is present.
            inflater.Inflate(Resource.Menu.menu_refresh, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Refresh reloads the current presentation and reports the item as handled; other
            // items go to the base class.
            if (item.ItemId == Resource.Id.action_refresh)
            {
                this.HandleRefresh();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void HandleRefresh()
        {
            // Not awaited; LoadDataAsync handles its own errors and its own dialog.
            this.LoadDataAsync(this.presentationID).Forget();
        }
        #endregion
    }
}
