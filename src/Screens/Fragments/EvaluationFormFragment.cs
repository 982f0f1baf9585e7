/*
 * Builds an evaluation form screen at run time from a form definition fetched through the
 * services, and restores any draft answers kept in fragment state. OnStart starts LoadDataAsync,
 * which fetches the form, presentations and speakers, then calls UpdateUI to add one input view
 * per answer slot to evaluationFormLayout. Each input view is tagged with its question's ID, and
 * GetResults later finds those views again through GetViewsByTag to read the answers back. OnPause
 * saves the answers unvalidated under one state key. The send button validates them, posts them
 * through SendResultAsync and then swaps the form for a submitted message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    public class EvaluationFormFragment : BaseFragment
    {
        /// <summary>
        /// State key shared by OnPause, which writes the draft answers, and LoadDataAsync, which
        /// reads them back before drawing.
        /// </summary>
        private const string EVALUATION_FORM = "EvaluationFormState";

        /// <summary>
        /// Created in OnCreate, so they exist before OnStart begins loading.
        /// </summary>
        private PresentationService presentationService;
        private DelegateService delegateService;
        private EvaluationFormService evaluationFormService;

        /// <summary>
        /// Filled by LoadDataAsync; UpdateUI treats null as no form to show.
        /// </summary>
        private EvaluationForm evaluationForm;
        /// <summary>
        /// Lists behind the autocomplete boxes of the top-presentation and top-speaker questions.
        /// </summary>
        private List<Presentation> presentations;
        private List<Delegate> speakers;

        /// <summary>
        /// Every question view is added here at run time, and GetViewsByTag searches this layout to
        /// read the answers back.
        /// </summary>
        private LinearLayout evaluationFormLayout;
        private TextView txtEmpty;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            presentationService = new PresentationService(ConnectivityHelper);
            delegateService = new DelegateService(ConnectivityHelper);
            evaluationFormService = new EvaluationFormService(ConnectivityHelper);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.evaluation_form_layout, container, false);
            evaluationFormLayout = view.FindViewById<LinearLayout>(Resource.Id.evaluation_form_layout);
            txtEmpty = view.FindViewById<TextView>(Resource.Id.txt_empty);

            return view;
        }

        /// <summary>
        /// Runs on every start, so coming back to the screen reloads the data and redraws the form.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_btn_evaluation_form, MenuType.User);
            // Started without awaiting; LoadDataAsync handles its own errors.
            LoadDataAsync().Forget();
        }

        /// <summary>
        /// Saves the current answers without validation, so a half-filled form survives leaving the
        /// screen. A form that is missing, already sent or not drawn yet (its views hold no answers
        /// to save over the earlier ones) is not saved.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            if (evaluationForm != null && !evaluationForm.IsSubmitted && evaluationFormLayout.ChildCount > 0)
            {
                var results = GetResults(false);
                this.SaveState(EVALUATION_FORM, results);
            }
        }

        /// <summary>
        /// Shows the progress bar and always hides it in finally, whether loading succeeds or
        /// throws. A failure is logged and shown as a toast, and the screen is left as it was.
        /// </summary>
        private async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // All three requests start before any await, so they run side by side instead of
                // one after another.
                var evaluationFormTask = evaluationFormService.GetEvaluationFormAsync();
                var presentationTask = presentationService.GetPresentationListAsync(onlyToday: false, orderedFromNow: false);
                var speakerTask = delegateService.GetSpeakerAsync();

                evaluationForm = await evaluationFormTask;
                presentations = await presentationTask;
                speakers = await speakerTask;

                // Draft answers saved by an earlier OnPause; null when none were saved, which
                // UpdateUI handles.
                var savedResults = this.GetState<List<EvaluationFormResult>>(EVALUATION_FORM);
                UpdateUI(savedResults);
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Replaces the form with the already-submitted text. It is used both for a form loaded as
        /// submitted and right after a successful send.
        /// </summary>
        private void ShowSubmittedMessage()
        {
            txtEmpty.Text = GetString(Resource.String.already_submited_evaluation_form);
            txtEmpty.Visibility = ViewStates.Visible;
            evaluationFormLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Rebuilds the whole form from evaluationForm and fills in the given saved answers. Input
        /// views are tagged with the question ID, which ties drawing to GetResults.
        /// </summary>
        private void UpdateUI(List<EvaluationFormResult> results)
        {
            // The load is asynchronous and may finish after the view is gone, when txtEmpty and
            // the layout can no longer be used.
            if (IsViewDestroyed)
            {
                return;
            }

            // With no form, txtEmpty is shown with whatever text the layout gives it.
            if (evaluationForm == null)
            {
                txtEmpty.Visibility = ViewStates.Visible;
                evaluationFormLayout.Visibility = ViewStates.Gone;
                return;
            }

            if (evaluationForm.IsSubmitted)
            {
                this.ShowSubmittedMessage();
                return;
            }

            txtEmpty.Visibility = ViewStates.Gone;
            evaluationFormLayout.Visibility = ViewStates.Visible;
            // Drawn on every start: the views of the previous start go first.
            evaluationFormLayout.RemoveAllViews();

            // GetDimension returns pixels as a float; the cast drops the fraction.
            int margin = (int)Resources.GetDimension(Resource.Dimension.medium_margin);
            int smallMargin = (int)Resources.GetDimension(Resource.Dimension.small_margin);

            var descriptionTextView = new TextView(Activity);
            descriptionTextView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                BottomMargin = (int)Resources.GetDimension(Resource.Dimension.big_margin)
            };
            descriptionTextView.Text = evaluationForm.Description;
            descriptionTextView.Gravity = GravityFlags.Center;
            // GetDimension already returns pixels, so the unit is set to Px; the single-argument
            // SetTextSize would treat the value as sp and scale it again.
            descriptionTextView.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.abc_text_size_body_1_material));
            evaluationFormLayout.AddView(descriptionTextView);

            // With no questions only the description is drawn, and the send button is not added.
            if (evaluationForm.EvaluationFormQuestions == null)
            {
                return;
            }

            foreach (var question in evaluationForm.EvaluationFormQuestions)
            {
                var questionTextView = new TextView(Activity);

                questionTextView.SetPadding(0, smallMargin, 0, smallMargin);

                questionTextView.Text = question.QuestionText;
                questionTextView.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.abc_text_size_body_1_material));
                questionTextView.SetTypeface(null, TypefaceStyle.Bold);
                evaluationFormLayout.AddView(questionTextView);

                // Only the saved answers for this question are passed on. Single-answer types take
                // the first, and multi-slot types take them in saved order.
                List<EvaluationFormResult> usedResults = new List<EvaluationFormResult>();
                if (results != null)
                {
                    usedResults = results.Where(x => x.EvaluationFormQuestionID == question.EvaluationFormQuestionID).ToList();
                }

                // A question type not listed here draws only its text. GetResults then finds no
                // tagged view for it and stops collecting there.
                switch (question.QuestionType)
                {
                    case EvaluationFormQuestionType.YesNo:
                        CreateYesNo(question, usedResults.FirstOrDefault());
                        break;
                    case EvaluationFormQuestionType.SingleTextbox:
                        CreateSingleTextBox(question, usedResults.FirstOrDefault());
                        break;
                    case EvaluationFormQuestionType.MultipleTextbox:
                        CreateMultipleTextbox(question, usedResults);
                        break;
                    case EvaluationFormQuestionType.TopSpeaker:
                        CreateTopSpeaker(question, usedResults);
                        break;
                    case EvaluationFormQuestionType.Stars:
                        CreateStars(question, usedResults.FirstOrDefault());
                        break;
                    case EvaluationFormQuestionType.MultipleChoice:
                        CreateMultipleChoice(question, usedResults);
                        break;
                    case EvaluationFormQuestionType.TopPresentation:
                        CreateTopPresentation(question, usedResults);
                        break;
                }
            }

            // The style is applied both as a theme wrapper and as the default style resource.
            var button = new Button(new ContextThemeWrapper(Activity, Resource.Style.MenuButton), null, Resource.Style.MenuButton);
            var buttonParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            buttonParams.SetMargins(0, margin, 0, smallMargin);
            buttonParams.Gravity = GravityFlags.CenterHorizontal;
            buttonParams.Height = (int)Resources.GetDimension(Resource.Dimension.normal_button_height);
            button.LayoutParameters = buttonParams;
            button.Text = GetString(Resource.String.send);
            // SendResultAsync catches its own exceptions, so the async handler does not let them
            // escape.
            button.Click += async (sender, e) => await SendResultAsync();
            evaluationFormLayout.AddView(button);
        }

        /// <summary>
        /// Draws two checkboxes, one in each of two equal-weight wrappers in a row. The change
        /// handlers keep them opposite once either is touched, and GetResultYesNo tells them apart
        /// by their Ids.
        /// </summary>
        private void CreateYesNo(EvaluationFormQuestion question, EvaluationFormResult result)
        {
            var horizontalLayout = new LinearLayout(Activity);
            horizontalLayout.Orientation = Orientation.Horizontal;
            var horizontalLayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            horizontalLayout.LayoutParameters = horizontalLayoutParameters;

            var checkedColor = Resources.GetColor(Resource.Color.colorPrimaryDark);
            var defaultColor = Resources.GetColor(Resource.Color.button_not_selected_color);

            var leftLayout = new LinearLayout(Activity);
            leftLayout.SetGravity(GravityFlags.Center);
            leftLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1f);

            AppCompatCheckBox chbYes = new AppCompatCheckBox(Activity);
            chbYes.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            chbYes.SetButtonDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.icon_yes_no_green));
            chbYes.SupportButtonTintList = GetCheckedColorStateList(checkedColor, defaultColor);

            chbYes.Gravity = (GravityFlags.Center);
            chbYes.CheckedChange += chbYes_CheckedChange;
            // Only the checkboxes carry the tag; the wrapper layouts do not, so GetViewsByTag
            // returns just the two boxes.
            chbYes.Tag = question.EvaluationFormQuestionID;
            // Fixed Ids 1 and 2 mark yes and no for GetResultYesNo. The tag search is per
            // question, so each row may reuse them.
            chbYes.Id = 1;
            leftLayout.AddView(chbYes);

            horizontalLayout.AddView(leftLayout);

            var rightLayout = new LinearLayout(Activity);
            rightLayout.SetGravity(GravityFlags.Center);
            rightLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1f);

            AppCompatCheckBox chbNo = new AppCompatCheckBox(Activity);
            chbNo.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            chbNo.SetButtonDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.icon_yes_no_red));
            chbNo.SupportButtonTintList = GetCheckedColorStateList(checkedColor, defaultColor);

            chbNo.Gravity = GravityFlags.Center;
            chbNo.CheckedChange += chbNo_CheckedChange;
            chbNo.Tag = question.EvaluationFormQuestionID;
            chbNo.Id = 2;
            rightLayout.AddView(chbNo);

            horizontalLayout.AddView(rightLayout);

            evaluationFormLayout.AddView(horizontalLayout);

            if (result != null)
            {
                bool answer = false;
                // The answer is stored as text; a value that does not parse leaves both boxes
                // unchecked. Checking yes fires its handler, which unchecks no, so the next line
                // agrees with it. For false, yes is already unchecked and fires nothing, and
                // checking no fires no's handler, which unchecks yes.
                if (bool.TryParse(result.Answer, out answer))
                {
                    chbYes.Checked = answer;
                    chbNo.Checked = !answer;
                }
            }
        }

        /// <summary>
        /// States are matched in order: a checked box takes checkedColor, and any other state takes
        /// defaultColor.
        /// </summary>
        private ColorStateList GetCheckedColorStateList(int checkedColor, int defaultColor)
        {
            return new ColorStateList(new int[][]
            {
                        new[]{ Android.Resource.Attribute.StateChecked }, // checked
                        new int[]{-Android.Resource.Attribute.StateChecked } // default
            }, new[] { checkedColor, defaultColor });
        }

        /// <summary>
        /// Walks from the checkbox to its wrapper, then to the row, and sets the checkbox inside
        /// every other wrapper to the opposite value. Setting a box to the value it already has
        /// raises no event, so the two handlers do not call each other forever.
        /// </summary>
        private void chbYes_CheckedChange(object sender, EventArgs e)
        {
            var checkBox = (AppCompatCheckBox)sender;
            var layout = checkBox.Parent.Parent as LinearLayout;

            for (int i = 0; i < layout.ChildCount; i++)
            {
                var child = layout.GetChildAt(i);
                if (child != checkBox.Parent && child is LinearLayout)
                {
                    ((AppCompatCheckBox)((ViewGroup)child).GetChildAt(0)).Checked = !checkBox.Checked;
                }
            }
        }

        /// <summary>
        /// Mirror of chbYes_CheckedChange for the no box. Unchecking no checks yes, so after the
        /// first click exactly one box stays checked.
        /// </summary>
        private void chbNo_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var checkBox = (AppCompatCheckBox)sender;
            var layout = checkBox.Parent.Parent as LinearLayout;

            for (int i = 0; i < layout.ChildCount; i++)
            {
                var child = layout.GetChildAt(i);
                if (child != checkBox.Parent && child is LinearLayout)
                {
                    ((AppCompatCheckBox)((ViewGroup)child).GetChildAt(0)).Checked = !checkBox.Checked;
                }
            }
        }

        /// <summary>
        /// One tagged EditText; the saved answer, if any, is put back as its text.
        /// </summary>
        private void CreateSingleTextBox(EvaluationFormQuestion question, EvaluationFormResult result)
        {
            var editText = new EditText(Activity);
            editText.Tag = question.EvaluationFormQuestionID;
            evaluationFormLayout.AddView(editText);

            if (result != null)
            {
                editText.Text = result.Answer;
            }
        }

        /// <summary>
        /// Draws ControlCount tagged boxes, and box i gets saved answer i. Blank boxes are not
        /// saved, so answers move up: boxes "", "B", "C" are saved as [B, C] and come back in boxes
        /// 0 and 1.
        /// </summary>
        private void CreateMultipleTextbox(EvaluationFormQuestion question, List<EvaluationFormResult> results)
        {
            for (int i = 0; i < question.ControlCount; i++)
            {
                var editText = new EditText(Activity);
                editText.Tag = question.EvaluationFormQuestionID;
                evaluationFormLayout.AddView(editText);

                if (results != null && i < results.Count)
                {
                    editText.Text = results[i].Answer;
                }
            }
        }

        /// <summary>
        /// Like CreateMultipleTextbox, but each box suggests speakers through its own adapter over
        /// the shared speakers list. The answer kept is the typed text.
        /// </summary>
        private void CreateTopSpeaker(EvaluationFormQuestion question, List<EvaluationFormResult> results)
        {
            for (int i = 0; i < question.ControlCount; i++)
            {
                var autoCompleteTextView = new AutoCompleteTextView(Activity);
                autoCompleteTextView.Tag = question.EvaluationFormQuestionID;
                // speakers is the list loaded in LoadDataAsync; each box gets its own adapter
                // instance.
                var adapter = new PersonAutocompleteAdapter(speakers, false);
                autoCompleteTextView.Adapter = adapter;
                evaluationFormLayout.AddView(autoCompleteTextView);

                if (results != null && i < results.Count)
                {
                    autoCompleteTextView.Text = results[i].Answer;
                }
            }
        }

        /// <summary>
        /// Five-star bar with whole-star steps. A required question starts at 3 stars; otherwise it
        /// starts at 0, and a parsable saved answer then overrides either.
        /// </summary>
        private void CreateStars(EvaluationFormQuestion question, EvaluationFormResult result)
        {
            var ratingBar = new AppCompatRatingBar(Activity);
            ratingBar.Tag = question.EvaluationFormQuestionID;
            var layoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParameters.Gravity = GravityFlags.CenterHorizontal;
            ratingBar.LayoutParameters = layoutParameters;
            ratingBar.NumStars = 5;
            ratingBar.StepSize = 1;

            if (question.IsRequired)
            {
                ratingBar.Rating = 3;
            }

            evaluationFormLayout.AddView(ratingBar);

            if (result != null)
            {
                int rating = 0;
                // Saved as the integer text written by GetResultStars; unparsable text keeps the
                // default rating.
                if (Int32.TryParse(result.Answer, out rating))
                {
                    ratingBar.Rating = rating;
                }
            }
        }

        /// <summary>
        /// Uses a radio group when only one choice may be picked, otherwise one checkbox per item.
        /// An item is re-checked when any saved answer equals its text exactly.
        /// </summary>
        private void CreateMultipleChoice(EvaluationFormQuestion question, List<EvaluationFormResult> results)
        {
            if (question.IsOnlyOneRequired)
            {
                // Only the group is tagged, not its buttons, so GetResultMultipleChoice finds the
                // group as the first view and reads its checked button.
                var radioGroup = new RadioGroup(Activity);
                radioGroup.Tag = question.EvaluationFormQuestionID;
                evaluationFormLayout.AddView(radioGroup);

                foreach (var item in question.EvaluationFormQuestionItems)
                {
                    var radioButton = new AppCompatRadioButton(Activity);
                    radioButton.Text = item.QuestionItemText;
                    var layoutParams = new RadioGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    layoutParams.BottomMargin = DimensionHelper.DpToPx(12);
                    radioButton.LayoutParameters = layoutParams;
                    radioGroup.AddView(radioButton);

                    if (results != null)
                    {
                        // The button is already in the group when it is checked, so the group
                        // keeps at most one selected.
                        radioButton.Checked = results.Where(x => x.Answer == item.QuestionItemText).Any();
                    }
                }
            }
            else
            {
                // Each checkbox is tagged on its own and added straight to the form layout, so
                // GetResultMultipleChoice finds no radio group and reads the checkboxes instead.
                foreach (var item in question.EvaluationFormQuestionItems)
                {
                    var checkBox = new AppCompatCheckBox(Activity);
                    checkBox.Text = item.QuestionItemText;
                    checkBox.Tag = question.EvaluationFormQuestionID;
                    var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    layoutParams.BottomMargin = DimensionHelper.DpToPx(12);
                    checkBox.LayoutParameters = layoutParams;
                    evaluationFormLayout.AddView(checkBox);

                    if (results != null)
                    {
                        checkBox.Checked = results.Where(x => x.Answer == item.QuestionItemText).Any();
                    }
                }
            }
        }

        /// <summary>
        /// Like CreateTopSpeaker, but suggests from the loaded presentations. The answer kept is
        /// the text in the box.
        /// </summary>
        private void CreateTopPresentation(EvaluationFormQuestion question, List<EvaluationFormResult> results)
        {
            for (int i = 0; i < question.ControlCount; i++)
            {
                var autoCompleteTextView = new AutoCompleteTextView(Activity);
                autoCompleteTextView.Tag = question.EvaluationFormQuestionID;
                var adapter = new PresentationAutocompleteAdapter();
                adapter.Items = presentations;
                autoCompleteTextView.Adapter = adapter;
                evaluationFormLayout.AddView(autoCompleteTextView);

                if (results != null && i < results.Count)
                {
                    autoCompleteTextView.Text = results[i].Answer;
                }
            }
        }

        /// <summary>
        /// Hides the keyboard, collects answers with validation and sends them. A null from
        /// GetResults means validation failed and a toast was already shown, so nothing is sent.
        /// Exceptions become a toast, and the progress bar is hidden on both paths.
        /// </summary>
        private async Task SendResultAsync()
        {
            KeyboardHelper.HideKeyboard(Activity);
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                var results = GetResults();
                if (results != null)
                {
                    await evaluationFormService.SendResultAsync(evaluationForm.EvaluationFormID, results);
                    // Only reached after the send succeeds; the form is hidden and the submitted
                    // text is shown.
                    this.ShowSubmittedMessage();
                }
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }

            ProgressBarActivity?.HideProgressBar();
        }

        /// <summary>
        /// Reads each question's answers back from its tagged views in question order. With
        /// validate set, the first required question that fails returns null. Without it,
        /// everything found is returned, as OnPause needs.
        /// </summary>
        private List<EvaluationFormResult> GetResults(bool validate = true)
        {
            List<EvaluationFormResult> results = new List<EvaluationFormResult>();
            foreach (var question in evaluationForm.EvaluationFormQuestions ?? new List<EvaluationFormQuestion>())
            {
                // The tags hold the question ID object, so the search compares string forms.
                List<View> views = GetViewsByTag(evaluationFormLayout, question.EvaluationFormQuestionID.ToString());

                // No tagged view for a question ends the loop after a toast, and only the answers
                // gathered so far are returned.
                if (views.Count == 0)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        ToastHelper.ShowError(Activity, "Error occured", ToastLength.Long);
                    });

                    break;
                }

                List<EvaluationFormResult> questionResults = new List<EvaluationFormResult>();

                switch (question.QuestionType)
                {
                    case EvaluationFormQuestionType.YesNo:
                        var yesNoResult = GetResultYesNo(question, views);
                        if (yesNoResult != null)
                        {
                            questionResults.Add(yesNoResult);
                        }
                        break;
                    case EvaluationFormQuestionType.SingleTextbox:
                    case EvaluationFormQuestionType.MultipleTextbox:
                    case EvaluationFormQuestionType.TopSpeaker:
                    case EvaluationFormQuestionType.TopPresentation:
                        // Every box type shares one reader, since EditText and
                        // AutoCompleteTextView are both TextViews.
                        questionResults = GetResultFromTextViews(question, views);
                        break;
                    case EvaluationFormQuestionType.Stars:
                        var starsResult = GetResultStars(question, views);
                        if (starsResult != null)
                        {
                            questionResults.Add(starsResult);
                        }
                        break;
                    case EvaluationFormQuestionType.MultipleChoice:
                        questionResults = GetResultMultipleChoice(question, views);
                        break;
                }

                // A required question passes only when its answer count equals ControlCount. With
                // ControlCount 3 and two filled boxes the count is 2, so it fails. A null list
                // counts as 0.
                if (validate && question.IsRequired && (questionResults?.Count ?? 0) != question.ControlCount)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        ToastHelper.ShowError(Activity, "Please answer required questions", ToastLength.Long);
                    });

                    return null;
                }

                if (questionResults != null)
                {
                    results.AddRange(questionResults);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns null when neither box or both boxes are checked, so an untouched row gives no
        /// answer.
        /// </summary>
        private EvaluationFormResult GetResultYesNo(EvaluationFormQuestion question, List<View> views)
        {
            bool yesChecked = false;
            bool noChecked = false;

            foreach (var view in views)
            {
                var chb = view as AppCompatCheckBox;
                if (chb != null)
                {
                    if (chb.Id == 1) //YES
                    {
                        yesChecked = chb.Checked;
                    }
                    else if (chb.Id == 2) //NO
                    {
                        noChecked = chb.Checked;
                    }
                }
            }

            if (yesChecked == noChecked)
                return null;

            return new EvaluationFormResult(question.EvaluationFormQuestionID, yesChecked);
        }

        /// <summary>
        /// Whitespace-only boxes are skipped, so the count reflects only the filled slots for
        /// validation.
        /// </summary>
        private List<EvaluationFormResult> GetResultFromTextViews(EvaluationFormQuestion question, List<View> views)
        {
            var results = new List<EvaluationFormResult>();

            foreach (var view in views)
            {
                var textView = view as TextView;
                if (textView != null && !string.IsNullOrWhiteSpace(textView.Text))
                {
                    results.Add(new EvaluationFormResult(question.EvaluationFormQuestionID, textView.Text));
                }
            }

            return results;
        }

        /// <summary>
        /// The rating bar is the only view tagged for a stars question. It always yields a result,
        /// 0 when untouched and not required, and the float rating is cast to an int.
        /// </summary>
        private EvaluationFormResult GetResultStars(EvaluationFormQuestion question, List<View> views)
        {
            var ratingBar = views[0] as AppCompatRatingBar;
            if (ratingBar != null)
            {
                return new EvaluationFormResult(question.EvaluationFormQuestionID, (int)ratingBar.Rating);
            }

            return null;
        }

        /// <summary>
        /// For a radio group, returns null when nothing is selected and otherwise one answer
        /// holding the button text. For checkboxes, returns one answer per checked box, which may
        /// be an empty list.
        /// </summary>
        private List<EvaluationFormResult> GetResultMultipleChoice(EvaluationFormQuestion question, List<View> views)
        {
            List<EvaluationFormResult> results = new List<EvaluationFormResult>();

            var radioGroup = views[0] as RadioGroup;
            if (radioGroup != null)
            {
                int radioButtonID = radioGroup.CheckedRadioButtonId;
                // CheckedRadioButtonId is -1 when no button in the group is selected.
                if (radioButtonID == -1)
                {
                    return null;
                }

                var radioButton = radioGroup.FindViewById<AppCompatRadioButton>(radioButtonID);
                results.Add(new EvaluationFormResult(question.EvaluationFormQuestionID, radioButton.Text));
            }
            else
            {
                foreach (var view in views)
                {
                    var chb = view as AppCompatCheckBox;
                    if (chb != null && chb.Checked)
                    {
                        results.Add(new EvaluationFormResult(question.EvaluationFormQuestionID, chb.Text));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Depth-first search of the view tree for views whose tag, as a string, equals the given
        /// tag. A group's matching descendants are listed before the group itself.
        /// </summary>
        private static List<View> GetViewsByTag(ViewGroup root, string tag)
        {
            List<View> views = new List<View>();
            for (int i = 0; i < root.ChildCount; i++)
            {
                View child = root.GetChildAt(i);

                // Recurses before checking the group's own tag, so nested tagged views such as the
                // yes and no boxes are found inside their wrappers.
                if (child is ViewGroup)
                {
                    views.AddRange(GetViewsByTag((ViewGroup)child, tag));
                }

                var childTag = child.Tag;
                if (childTag != null && childTag.ToString() == tag)
                {
                    views.Add(child);
                }
            }

            return views;
        }
    }
}
