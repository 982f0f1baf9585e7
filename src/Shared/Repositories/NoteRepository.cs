/*
 * Looks up and lists notes while hiding soft-deleted ones (IsDeleted set). A single note is found
 * through the id of whatever it is attached to, with the id column chosen by NoteType.
 */
namespace Conference.Shared.Repositories
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Model;
	using Services;
	using Infrastructure;

	public class NoteRepository : EntityRepository<Note>
	{
		/// <summary>
		/// entityId means the NoteID itself for Custom notes and the linked DelegateID, SponsorID
		/// or PresentationID otherwise; any other NoteType returns null. Only the first matching
		/// non-deleted note is returned.
		/// </summary>
		public async Task<Note> FindByTypeAsync (int entityId, NoteType noteType)
		{
			Note result = null;

			switch (noteType) {
				case NoteType.Custom:
					result = (await QueryAsync ("SELECT * FROM Note WHERE NoteID = ? AND IsDeleted = 0", entityId)).FirstOrDefault ();
					break;
				case NoteType.Delegate:
					result = (await QueryAsync ("SELECT * FROM Note WHERE DelegateID = ? AND IsDeleted = 0", entityId)).FirstOrDefault ();
					break;
				case NoteType.Sponsor:
					result = (await QueryAsync ("SELECT * FROM Note WHERE SponsorID = ? AND IsDeleted = 0", entityId)).FirstOrDefault ();
					break;
				case NoteType.Presentation:
					result = (await QueryAsync ("SELECT * FROM Note WHERE PresentationID = ? AND IsDeleted = 0", entityId)).FirstOrDefault ();
					break;
			}

			if (result != null && result.IsDeleted)
				return null;
			
			return result;
		}

		/// <summary>
		/// Filters deleted notes in memory and sorts newest first by DateUnix.
		/// </summary>
		public async Task<List<Note>> GetNotesAsync ()
		{
			return (await GetItemsAsync ()).Where (x => !x.IsDeleted).OrderByDescending (x => x.DateUnix).ToList ();
		}
	}
}
