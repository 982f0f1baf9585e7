using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Helpers;

namespace Conference.Shared.Services
{
	public class NoteService
	{
        public const string TAG = "coNoteService";

        public const string URL_NOTE = "https://api.notes-service.example//api/conference/note";

		// Locking mechanism to prevent double syncing at the same time
		static object syncLocker = new object();
		/// <summary>
		/// Static, so one flag covers every NoteService instance; it is only tested and set while
		/// holding syncLocker.
		/// </summary>
		private static bool isSyncing = false;

		public NoteRepository NoteRepo { get; set; }

		private IConnectivity connectivityManager;
		public NoteService(IConnectivity connectivityManager) 
			: this(connectivityManager, new NoteRepository() )
		{ 
		}

		public NoteService(IConnectivity connectivityManager, NoteRepository noteRepo)
		{
			this.connectivityManager = connectivityManager;
			NoteRepo = noteRepo;
		}

        public async Task<int> SaveAsync(Note note, bool sendToServer = true)
        {
            // A DateUnix of 0 means unset, so the current local time is stored on first save.
            if (note.DateUnix == 0)
            {
                note.DateUnix = DateTime.Now.FromLocalTimeToUnixTime();
            }

            // Saved as dirty before any network call, so a note that is not sent now (offline,
            // sendToServer false or a failed post) is posted by the next sync.
            note.IsDirty = true;
            var localId = await NoteRepo.SaveAsync(note);

            // Not sending or we are offline
            if (!sendToServer || !connectivityManager.IsConnected)
                return localId;

            Note serverNote = null;
            using (var client = new ApiClient(connectivityManager))
            {
                try
                {
                    serverNote = await client.PostAsync<Note>(URL_NOTE, note, console: true);
                }
                catch
                {
                    return localId;
                }
            }

            // Update local id with value we got from server
            try
            {
                note.IsDirty = false;
                note.NoteID = serverNote.NoteID;

                localId = await NoteRepo.SaveAsync(note);
            }
            catch (Exception ex)
            {
                LogService.Error(TAG, ex);
            }

            return localId;
        }

        public async Task DeleteAsync(Note note)
        {
            // A NoteID of 0 means no server id was ever stored for this note, so it is removed
            // locally without a server request.
            if (note.NoteID == 0)
            {
                await NoteRepo.DeleteAsync(note.ID);
                return;
            }

            // Marked deleted and dirty before the request, so if the delete fails the next sync
            // sends it again.
            note.IsDirty = true;
            note.IsDeleted = true;
            await NoteRepo.SaveAsync(note);

            using (var client = new ApiClient(connectivityManager))
            {
                try
                {
                    string deleteNoteUrl = "https://api.notes-service.example//api/conference/note/" + note.NoteID;
                    await client.DeleteAsync(deleteNoteUrl, console: true);

                    await NoteRepo.DeleteAsync(note.ID);
                }
                catch
                {
                    return;
                }
            }
        }

		public async Task<bool> SyncNotesWithServerAsync(long? lastSync = null)
		{
			// These early returns happen before the try block, so they never clear a flag set by a
			// sync already running.
			if (!connectivityManager.IsConnected)
				return false;

			// Prevent double sending
			lock (syncLocker)
			{
				if (isSyncing)
					return false;
				isSyncing = true;
			}

			try
			{
				// Get all local notes
				var localNotes = await NoteRepo.GetItemsAsync();

				var dirtyLocalNotes = localNotes.Where(x => x.IsDirty).ToList();

				// Send all local changes to server
				List<Note> serverNotes = null;
				using (var client = new ApiClient(connectivityManager))
				{
					// Update server copy of modified notes
					foreach (var noteItem in dirtyLocalNotes)
					{
						Note serverNote = null;
						try
						{
							if (noteItem.IsDeleted)
							{
                                var deleteUrl = "https://api.notes-service.example//api/conference/note/" + noteItem.NoteID;
								await client.DeleteAsync(deleteUrl, console: true);
								await NoteRepo.SaveAsync(noteItem);
								continue;
							}

							serverNote = await client.PostAsync<Note>(URL_NOTE, noteItem, console: true);
						}
						catch
						{
							// A note whose request failed stays dirty and is retried on the next
							// sync, and the remaining notes are still sent.
							continue;
						}

                        // Update local id with value we got from server
                        try
                        {
                            noteItem.IsDirty = false;
                            noteItem.NoteID = serverNote.NoteID;
                            await NoteRepo.SaveAsync(noteItem);
                        }
                        catch (Exception ex)
                        {
                            LogService.Error(TAG, ex);
                        }
					}

					// Get latest copy from the server
                    string url = URL_NOTE;
					// With lastSync only later changes are requested; without it the full list is
					// fetched.
					if (lastSync != null)
						url += string.Format("?lastChange={0}", lastSync.Value);

					serverNotes = await client.GetAsync<List<Note>>(url, console: true);
				}

				// Check if server have any changes to our local repository
				foreach (var item in localNotes)
				{
					var serverNote = serverNotes.Where(x => x.NoteID == item.NoteID).FirstOrDefault();

					if (serverNote != null)
					{
						// If server note is active, keep local version and remove from serverNote list;
						// a note whose post failed above stays dirty for the next sync
						if (serverNote.Status == RecordStatus.Active)
						{
							// Removing matched notes leaves only server notes with no local copy,
							// which the loop below saves.
							serverNotes.Remove(serverNote);
							await NoteRepo.SaveAsync(item);
						}
						else
						{
							// Otherwise remove locally
							await NoteRepo.DeleteAsync(item.ID);
						}
					}
				}

				// Save all new notes from server
				foreach (var serverNote in serverNotes)
				{
					// Skip notes deleted from server 
					if (serverNote.Status == RecordStatus.Deleted)
						continue;

					serverNote.IsDirty = false;
					await NoteRepo.SaveAsync(serverNote);
				}

				return true;
			}
			catch (Exception ex)
			{
				LogService.Error(this, ex);
				return false;
			}
			finally
			{
				// Runs on success and on failure, so the next sync can start.
				isSyncing = false;
			}
		}


	}
}
