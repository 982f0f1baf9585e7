/*
 * Builds a new conversation. The people list is loaded from the delegate service without the
 * current user, and the autocomplete offers those not yet chosen. Picks go into the recipient
 * adapter, whose removals refresh the offers. The people list and both adapters are fields shared
 * by loading, picking and sending; the adapters are made in OnCreate, so chosen recipients survive
 * a recreated view. Sending posts the trimmed text with every recipient's user ID and replaces
 * this screen with the resulting conversation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Services;

using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// Starts a conversation: recipients are picked by name (or fixed to the one user given to
    /// NewInstance), then the text is sent to all of them and their conversation opens.
    /// </summary>
    public class MessageNewFragment : BaseFragment
    {
        const string USER_ID = "UserID";

        int userID;
        DelegateService delegateService;
        MessageService messageService;
        /// <summary>
        /// Starts empty rather than null, so the filters in UpdateAutocomplete work even if a
        /// handler runs before the first load completes.
        /// </summary>
        List<Delegate> people = new List<Delegate>();

        AutoCompleteTextView actvRecipient;
        RecyclerView recipientList;
        EditText etMessage;
        Button btnSend;
        PersonAutocompleteAdapter autocompleteAdapter;
        RecipientAdapter recipientAdapter;

        public static MessageNewFragment NewInstance(int userID)
        {
            var args = new Bundle();
            args.PutInt(USER_ID, userID);
            return new MessageNewFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            userID = Arguments?.GetInt(USER_ID) ?? 0;
            delegateService = new DelegateService(ConnectivityHelper);
            messageService = new MessageService(ConnectivityHelper);
            recipientAdapter = new RecipientAdapter();
            // The autocomplete starts with no entries; UpdateAutocomplete fills it once people are
            // loaded.
            autocompleteAdapter = new PersonAutocompleteAdapter(new List<Delegate>(), true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_message_new, container, false);
            actvRecipient = view.FindViewById<AutoCompleteTextView>(Resource.Id.actvRecipient);
            actvRecipient.Adapter = autocompleteAdapter;
            recipientList = view.FindViewById<RecyclerView>(Resource.Id.recipientList);
            recipientList.SetLayoutManager(new LinearLayoutManager(Activity));
            recipientList.SetAdapter(recipientAdapter);
            etMessage = view.FindViewById<EditText>(Resource.Id.etNewMessage);
            btnSend = view.FindViewById<Button>(Resource.Id.btnNewSend);
            // With a fixed recipient there is nobody else to pick.
            actvRecipient.Visibility = userID != 0 ? ViewStates.Gone : ViewStates.Visible;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.message_new_title, MenuType.Message);
            // Loading starts on every start, so returning to the screen refreshes the people list.
            LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Attached here and detached in OnPause, so each handler is subscribed once per
            // resume.
            actvRecipient.ItemClick += actvRecipient_ItemClick;
            recipientAdapter.OnRecipientRemoved += recipientAdapter_OnRecipientRemoved;
            btnSend.Click += btnSend_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            actvRecipient.ItemClick -= actvRecipient_ItemClick;
            recipientAdapter.OnRecipientRemoved -= recipientAdapter_OnRecipientRemoved;
            btnSend.Click -= btnSend_Click;
        }

        async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                // Whether people are active is asked from the server, so only when online.
                people = (await delegateService.GetPeopleAsync(CheckInternetConnection())).Where(x => !x.IsCurrentUser).ToList();

                // The count check keeps a reload after returning to the screen from adding the
                // fixed recipient a second time. If the loaded list lacks that person they are
                // fetched by ID; if neither finds them nobody is added, and sending warns about
                // the missing recipient.
                if (userID != 0 && recipientAdapter.ItemCount == 0)
                {
                    var person = people.FirstOrDefault(x => x.UserID == userID) ?? await delegateService.GetDelegateByUserIDAsync(userID);
                    if (person != null)
                        recipientAdapter.Add(person);
                }
                UpdateAutocomplete();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Offers everybody who is not a recipient yet.
        /// </summary>
        void UpdateAutocomplete()
        {
            // Example: people A(1), B(2) and C(3), with B already a recipient, give the offers A
            // and C.
            autocompleteAdapter.Items = people.Where(x => !recipientAdapter.Items.Any(r => r.UserID == x.UserID)).ToList();
        }

        void actvRecipient_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The click position indexes the filtered list the adapter holds, not the full people
            // list.
            var person = autocompleteAdapter[e.Position];
            // The typed text is cleared so the field is ready for the next name; the check below
            // keeps a person from being added twice.
            actvRecipient.Text = string.Empty;
            if (!recipientAdapter.Items.Any(x => x.UserID == person.UserID))
                recipientAdapter.Add(person);
            UpdateAutocomplete();
        }

        void recipientAdapter_OnRecipientRemoved(Delegate person)
        {
            // The removed person becomes available in the autocomplete again.
            UpdateAutocomplete();
        }

        async void btnSend_Click(object sender, EventArgs e)
        {
            await SendAsync();
        }

        async Task SendAsync()
        {
            // Only newlines, carriage returns and spaces are trimmed. An empty text returns
            // silently, whereas a missing recipient is warned about.
            var text = etMessage.Text?.Trim('\n', '\r', ' ');
            if (string.IsNullOrWhiteSpace(text))
                return;

            if (recipientAdapter.ItemCount == 0)
            {
                ToastHelper.ShowWarning(Activity, GetString(Resource.String.message_new_no_recipient));
                return;
            }

            ProgressBarActivity?.ShowProgressBar();
            // The button stays disabled after success because the screen is left; only a failure
            // enables it again.
            btnSend.Enabled = false;
            try
            {
                var sent = await messageService.SendAsync(text, 0, null, recipientAdapter.Items.Select(x => x.UserID).ToList());
                KeyboardHelper.HideKeyboard(Activity);

                // The new conversation takes this screen's place.
                Activity.SupportFragmentManager.PopBackStack(null, 0);
                // When the sent message carries an original message ID, the conversation is opened
                // by that ID; otherwise it is opened by the new message's own ID.
                FragmentActivity?.StartFragment(MessageListFragment.NewInstance(sent.OriginalMessageID ?? sent.MessageID));
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
                btnSend.Enabled = true;
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }
    }
}
