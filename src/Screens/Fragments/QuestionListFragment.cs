/*
 * Shows the questions for one presentation in a pull-to-refresh list and lets the user post a new
 * question, optionally anonymous, or like an existing one. NewInstance packs the presentation id,
 * title and panel flag into the arguments bundle, OnCreate reads them back, and OnCreateView
 * builds the views that every later method uses. Event handlers are attached in OnResume and
 * detached in OnPause, so user input reaches the fragment only while it is resumed. Loading,
 * sending and liking all go through one shared QuestionService and end by replacing the adapter's
 * items; OnStart, a swipe, the menu refresh item and a successful send each reload through
 * LoadQuestionsAsync.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V4.Content;
using Android.Views;
using FFImageLoading;
using System.Threading.Tasks;
using Color = Android.Graphics.Color;

namespace Conference.Screens.Fragments
{
    public class QuestionListFragment : BaseFragment
    {
        /// <summary>
        /// Keys used both in the arguments bundle and in the saved-state bundle; the panel flag is
        /// only ever read from the arguments.
        /// </summary>
        const string PRESENTATION_ID = "PresentationID";
        const string PRESENTATION_TITLE = "PresentationTitle";
        const string PRESENTATION_ISPANEL = "PresentationIsPanel";

        private SwipeRefreshLayout refreshLayout;
        private EditText etQuestion;
        private CheckBox chbAnonymous;
        private RecyclerView questionList;
        private Button btnSend;
        private QuestionAdapter questionAdapter;
        private TextView txtEmpty;
        private ProgressDialog progressDialog;
        private int presentationID;
        private string presentationTitle;
        private bool isPanel;
        private QuestionService questionService;

        /// <summary>
        /// Passing the values through Arguments rather than fields lets them survive when the
        /// system recreates the fragment, since OnCreate reads them again from the bundle.
        /// </summary>
        public static QuestionListFragment NewInstance(int presentationID, string presentationTitle, bool isPanel)
        {
            var frag = new QuestionListFragment();

            var bundle = new Bundle();
            bundle.PutInt(PRESENTATION_ID, presentationID);
            bundle.PutString(PRESENTATION_TITLE, presentationTitle);
            bundle.PutBoolean(PRESENTATION_ISPANEL, isPanel);
            frag.Arguments = bundle;
            return frag;
        }
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            questionService = new QuestionService(ConnectivityHelper);
            progressDialog = ProgressDialogHelper.Create(Activity);
            // When the fragment was built without NewInstance there are no arguments, so
            // presentationID stays 0, which btnSend_Click treats as Q&A not being available.
            if (Arguments != null)
            {
                presentationID = Arguments.GetInt(PRESENTATION_ID);
                presentationTitle = Arguments.GetString(PRESENTATION_TITLE);
                isPanel = Arguments.GetBoolean(PRESENTATION_ISPANEL);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // This runs after OnCreate, so saved values override those from the arguments; a
            // missing saved id falls back to 0.
            if (savedInstanceState != null)
            {
                //Restore the fragment's state here
                presentationID = savedInstanceState.GetInt(PRESENTATION_ID, 0);
                presentationTitle = savedInstanceState.GetString(PRESENTATION_TITLE, null);
            }
        }
        
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt(PRESENTATION_ID, presentationID);
            outState.PutString(PRESENTATION_TITLE, presentationTitle);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            IsScrollable = false;
            View view = inflater.Inflate(Resource.Layout.fragment_question_list, container, false);

            refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refreshLayout);
            refreshLayout.SetColorSchemeColors(Color.Red, Color.Green, Color.Blue, Color.Yellow);
 
            etQuestion = view.FindViewById<EditText>(Resource.Id.e_question);
            chbAnonymous = view.FindViewById<CheckBox>(Resource.Id.chb_anonymous);
            btnSend = view.FindViewById<Button>(Resource.Id.btn_send);

            questionList = view.FindViewById<RecyclerView>(Resource.Id.lstQuestions);
            questionAdapter = new QuestionAdapter(Activity);
            var layoutManager = new LinearLayoutManager(Activity);
            questionList.SetLayoutManager(layoutManager);
            questionList.SetAdapter(questionAdapter);
            questionList.AddItemDecoration(new DividerItemDecoration(Activity, null, 0));
            txtEmpty = view.FindViewById<TextView>(Resource.Id.txt_empty);
            // Hidden until a load comes back with zero questions.
            txtEmpty.Visibility = ViewStates.Gone;

            // Panel presentations get a different placeholder text in the question box.
            if (isPanel)
            {
                etQuestion.Hint = GetString(Resource.String.question_placeholder2);
            }

            return view;
        }

        void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            HandleRefresh();
        }

        /// <summary>
        /// The Send button is enabled only while the text has a non-whitespace character; typing "
        /// " disables it and greys its text.
        /// </summary>
        void etQuestion_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Text.ToString()))
            {
                btnSend.Enabled = false;
                btnSend.SetTextColor(Resources.GetColor(Resource.Color.darker_gray));
            }
            else
            {
                btnSend.Enabled = true;
                btnSend.SetTextColor(Resources.GetColor(Resource.Color.colorPrimary));
            }
        }

        /// <summary>
        /// Likes are one-way: an already liked question returns at once, so a second tap never
        /// unlikes. Because this is async void, every failure is caught and reported here rather
        /// than escaping to the caller.
        /// </summary>
        private async void questionAdapter_OnLikeChange(ImageButton button, Question question)
        {
            if (question.IsLiked)
                return;

            try
            {
                if (!CheckInternetConnection())
                    return;

                await questionService.ChangeLikeAsync(question);
                // After a like, the list already shown is reordered through the service instead of
                // being fetched again.
                questionAdapter.Items = questionService.GetQuestionsOrdered(questionAdapter.Items);
            }
            catch (Exception e)
            {
            LogService.Error(this, e);
            ToastHelper.ShowError(Activity, e);
            }
        }

        /// <summary>
        /// The keyboard's Send action takes the same path as the button, so it gets the same id and
        /// empty-text checks.
        /// </summary>
        void etQuestion_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Send)
            {
                btnSend_Click(sender, e);
            }
        }

        async void btnSend_Click(object sender, EventArgs e)
        {
            // An id of 0 means no presentation was given, so a long toast is shown and nothing is
            // sent.
            if (presentationID == 0)
            {
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_qna_not_available), Android.Widget.ToastLength.Long);
                return;
            }

            // Whitespace-only text shows an inline error with the alert icon and moves focus back
            // to the question box.
            if (string.IsNullOrWhiteSpace(etQuestion.Text))
            {
                etQuestion.SetError(GetString(Resource.String.question_required),
                    ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                etQuestion.RequestFocus();
                return;
            }

            await SendQuestionAsync();
        }

        /// <summary>
        /// The progress dialog is shown only after the connectivity check, so an offline attempt
        /// leaves no dialog to dismiss.
        /// </summary>
        private async Task SendQuestionAsync()
        {
            if (String.IsNullOrWhiteSpace(etQuestion.Text))
                return;

            if (!CheckInternetConnection())
                return;

            progressDialog.Show();

            try
            {
                await questionService.SendQuestionAsync(new Question
                {
                    PresentationID = presentationID,
                    Content = etQuestion.Text,
                    IsAnonymous = chbAnonymous.Checked
                });
                // The text is cleared only after a successful send, so a failed send keeps the
                // question for another try.
                etQuestion.Text = String.Empty;
                await LoadQuestionsAsync(presentationID);
            }
            catch (Exception e)
            {
            LogService.Error(this, e);
            ToastHelper.ShowError(Activity, e);
            }

            // The first catch swallows send errors, so this dismissal runs after both success and
            // failure; errors while dismissing are only logged.
            try
            {
                if (progressDialog != null && progressDialog.IsShowing)
                {
                    progressDialog.Dismiss();
                }
            }
            catch (Exception e)
            {
            LogService.Error(this, e);
            }
        }
        
        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(presentationTitle ?? GetString(Resource.String.lbl_questions), MenuType.Questions);
            // The load is started without being awaited, so OnStart returns at once and the list
            // fills in later.
            LoadQuestionsAsync(presentationID).Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each resume adds every handler once and the matching pause removes it, so handlers
            // are not doubled over repeated pause and resume cycles.
            refreshLayout.Refresh += RefreshLayout_Refresh;
            btnSend.Click += btnSend_Click;
            etQuestion.EditorAction += etQuestion_EditorAction;
            etQuestion.TextChanged += etQuestion_TextChanged;
            questionAdapter.OnLikeChange += questionAdapter_OnLikeChange;
        }
        
        public override void OnPause()
        {
            base.OnPause();
            refreshLayout.Refresh -= RefreshLayout_Refresh;
            btnSend.Click -= btnSend_Click;
            etQuestion.EditorAction -= etQuestion_EditorAction;
            etQuestion.TextChanged -= etQuestion_TextChanged;
            questionAdapter.OnLikeChange -= questionAdapter_OnLikeChange;
        }

        /// <summary>
        /// Without a connection this only stops the refresh indicator that a swipe started.
        /// </summary>
        private async Task LoadQuestionsAsync(Int32 presentationId)
        {
            if (!CheckInternetConnection())
            {
                refreshLayout.Refreshing = false;
                return;
            }

            try
            {
                // The spinner is turned on for every load, including those from OnStart and the
                // menu, not just swipes.
                refreshLayout.Refreshing = true;
                var questions = await questionService.GetQuestionsAsync(presentationId);
                // The view may have been destroyed while the request was awaited; in that case no
                // view is touched.
                if (IsViewDestroyed)
                    return;
                // An empty result shows the empty message but is still assigned to the adapter,
                // which clears any earlier items.
                if (questions.Count == 0)
                {
                    txtEmpty.Visibility = ViewStates.Visible;
                }
                else
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                }

                questionAdapter.Items = questions;
                refreshLayout.Refreshing = false;
            }
            catch (Exception e)
            {
                LogService.Error(this, e);
                ToastHelper.ShowError(Activity, e);
                refreshLayout.Refreshing = false;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // No menu is inflated while the fragment is not added to an activity.
            if (!IsAdded)
                return;
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.refresh, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The menu refresh item and the swipe gesture share HandleRefresh, so both reload the
            // current presentation.
            if (item.ItemId == Resource.Id.btnRefresh)
            {
                HandleRefresh();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void HandleRefresh()
        {
            LoadQuestionsAsync(presentationID).Forget();
        }
    }
}
