/*
 * Edits one note. The note is either an existing one found by its id, or the note tied to a
 * delegate, sponsor or presentation, which is created on the first save. The factory methods store
 * their inputs in the arguments Bundle, and OnCreate reads them back. OnStart loads the note
 * asynchronously and fills the title and content fields. The delete item is shown only once a note
 * is loaded, so the menu is rebuilt after loading. Save checks both fields, then updates or
 * creates the note and goes back. Delete asks for confirmation, then opens the note list.
 */
using System;
using System.Text;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

using Conference.Helpers;
using Conference.Screens.Activities;
using Conference.Shared;
using Conference.Shared.Model;
using Conference.Shared.Services;

namespace Conference.Screens.Fragments
{
    public class NoteFragment : BaseFragment
    {
        private const string NOTE_ID = "NoteID";
        private const string ENTITY_ID = "EntityID";
        private const string NOTE_TYPE = "NoteType";
        private const string NOTE_TITLE = "Title";

        /// <summary>
        /// Zero means no id was given, because GetInt returns 0 for a key that was not stored. In
        /// that case LoadDataAsync falls back to entityId.
        /// </summary>
        private int noteId;
        /// <summary>
        /// Stays null until a load finds a note. It decides whether saving updates or creates, and
        /// whether delete is offered.
        /// </summary>
        private Note note;
        private NoteType noteType;
        private int entityId;
        private string title;

        private NoteService noteService;

        private EditText etTitle, etContent;

        public static NoteFragment NewInstance(int noteId)
        {
            var bundle = new Bundle();
            bundle.PutInt(NOTE_ID, noteId);

            var fragment = new NoteFragment();
            fragment.Arguments = bundle;

            return fragment;
        }

        /// <summary>
        /// Used for a note attached to another entity. The title pre-fills the title field before
        /// any note is loaded.
        /// </summary>
        public static NoteFragment NewInstance(int entityId, NoteType type, string title)
        {
            var bundle = new Bundle();
            bundle.PutInt(ENTITY_ID, entityId);
            bundle.PutInt(NOTE_TYPE, (int)type);
            bundle.PutString(NOTE_TITLE, title);

            var fragment = new NoteFragment();
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            noteService = new NoteService(ConnectivityHelper);

            if (Arguments != null)
            {
                noteId = Arguments.GetInt(NOTE_ID);
                // With the id-only factory, none of these keys are stored, so the ints read as 0
                // and the title as null.
                noteType = (NoteType)Arguments.GetInt(NOTE_TYPE);
                entityId = Arguments.GetInt(ENTITY_ID);
                title = Arguments.GetString(NOTE_TITLE);

                Activity?.SupportInvalidateOptionsMenu();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_note, container, false);

            etTitle = view.FindViewById<EditText>(Resource.Id.editTextTitle);
            etContent = view.FindViewById<EditText>(Resource.Id.editTextContent);

            // Shows the passed title at once. A note found by LoadDataAsync later overwrites it.
            etTitle.Text = title;

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(Resource.String.menu_notes, MenuType.Notes);

            // Not awaited. Because it runs on every start, coming back to this screen reloads the
            // note into the fields.
            LoadDataAsync().Forget();
        }

        public async System.Threading.Tasks.Task LoadDataAsync()
        {
            // The id takes priority over the entity lookup. If both are 0, note keeps its current
            // value.
            if (noteId != 0)
            {
                note = await noteService.NoteRepo.FindAsync(noteId);
            }
            else if (entityId != 0)
            {
                note = await noteService.NoteRepo.FindByTypeAsync(entityId, noteType);
            }

            // The view can be torn down while the lookup is awaited, and the EditText fields must
            // not be touched then.
            if (IsViewDestroyed)
            {
                return;
            }

            if (note != null)
            {
                etTitle.Text = note.Title;
                etContent.Text = note.Content;
                // Only custom notes get an editable title. Notes tied to an entity keep their
                // title fixed.
                etTitle.Enabled = note.Type == NoteType.Custom;

                // Rebuilds the menu so OnCreateOptionsMenu sees the non-null note and shows
                // delete.
                Activity?.InvalidateOptionsMenu();
            }
            else
            {
                // No stored note yet, so editability follows the type given in the arguments.
                etTitle.Enabled = noteType == NoteType.Custom;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (!IsAdded)
            {
                return;
            }

            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.note, menu);

            var itemDelete = menu.FindItem(Resource.Id.menu_delete);

            // Delete stays hidden until a note is loaded, since there is nothing to remove before
            // then.
            itemDelete.SetVisible(note != null);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int itemId = item.ItemId;

            if (itemId == Resource.Id.menu_delete)
            {
                HandleDelete();
                return true;
            }
            else if (itemId == Resource.Id.menu_save)
            {
                HandleSaveAsync().Forget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void HandleDelete()
        {
            var alert = AlertDialogFragment.NewInstance(GetString(Resource.String.title_delete), GetString(Resource.String.message_delete), null, true);
            // Deletion runs only when the positive button is pressed. Dismissing the dialog leaves
            // the note as it is.
            alert.OnPositive += async () => await DeleteNoteAsync();
            alert.Show(Activity.SupportFragmentManager, "dialog");
        }

        private async System.Threading.Tasks.Task DeleteNoteAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                await this.noteService.DeleteAsync(note);

                FragmentActivity?.StartFragment(new NoteListFragment(), null, false, null, true, false, null);
            }
            catch (System.Exception exc)
            {
                LogService.Error(this, exc);
                // On failure the error is logged and shown, and the progress bar is hidden so the
                // screen can be used again.
                ToastHelper.ShowError(Activity, exc);
                ProgressBarActivity?.HideProgressBar();
            }
        }

        private async System.Threading.Tasks.Task HandleSaveAsync()
        {
            if (!IsValid())
            {
                return;
            }

            KeyboardHelper.HideKeyboard(Activity);

            try
            {
                // An existing note is changed in place and saved.
                if (note != null)
                {
                    note.Title = this.etTitle.Text;
                    note.Content = this.etContent.Text;

                    await this.noteService.SaveAsync(note, true);
                }
                else
                {
                    Note newNote = new Note();
                    newNote.Title = this.etTitle.Text;
                    newNote.Content = this.etContent.Text;

                    // Links the new note by type. For example, entityId 5 with Presentation sets
                    // PresentationID = 5. Types with no case here get no link.
                    if (entityId != 0)
                    {
                        switch (noteType)
                        {
                            case NoteType.Delegate:
                                newNote.DelegateID = entityId;
                                break;
                            case NoteType.Sponsor:
                                newNote.SponsorID = entityId;
                                break;
                            case NoteType.Presentation:
                                newNote.PresentationID = entityId;
                                break;
                        }
                    }

                    await this.noteService.SaveAsync(newNote, true);
                }

                // Leaves the screen only after a successful save. On failure the typed text stays
                // and a toast shows the error.
                Activity?.OnBackPressed();
            }
            catch (System.Exception exc)
            {
                ToastHelper.ShowError(Activity, exc);
            }
        }

        /// <summary>
        /// Checks the title first, then the content. Only the first empty field gets focus and an
        /// error icon. Whitespace-only text such as "  " counts as empty.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(etTitle.Text))
            {
                this.etTitle.RequestFocus();
                this.etTitle.SetError(GetString(Resource.String.validation_field_mandatory), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            if (string.IsNullOrWhiteSpace(etContent.Text))
            {
                this.etContent.RequestFocus();
                this.etContent.SetError(GetString(Resource.String.validation_content_mandatory), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            return true;
        }
    }
}
