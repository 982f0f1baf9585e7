/*
 * Builds a delegate's tag choices for display by matching every tag against the TagIDs linked to
 * the delegate. The parameterless constructor creates fresh repositories; the other takes them
 * from the caller.
 */
namespace Conference.Shared.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using Model;
	using Repositories;
	using System.Threading.Tasks;
	using ViewModel;

	public class DelegateTagService
	{
		public const string TAG = "coDelegateTagService";

		public TagRepository TagRepo { get; set; }
		public DelegateRepository DelegateRepo { get; set; }
		public DelegateTagRepository DelegateTagRepo { get; set; }

		public DelegateTagService () : this (new TagRepository (), new DelegateRepository (), new DelegateTagRepository ())
		{
		}

		public DelegateTagService (TagRepository tagRepo, DelegateRepository delegateRepo, DelegateTagRepository delegateTagRepo)
		{
			TagRepo = tagRepo;
			DelegateTagRepo = delegateTagRepo;
			DelegateRepo = delegateRepo;
		}

		/// <summary>
		/// Returns only the linked TagID values.
		/// </summary>
		public async Task<List<int>> GetDelegateTags (int delegateID)
		{
			var delegateTags = await DelegateTagRepo.GetByDelegateID (delegateID);
			return delegateTags.Select (x => x.TagID).ToList ();
		}

		/// <summary>
		/// Output follows TagRepo's order; onlySelected true keeps only linked tags, while false
		/// returns every tag, with Selected showing whether the delegate has it.
		/// </summary>
		public async Task<List<DelegateTagViewModel>> GetDelegateTagsViewModel (int delegateID, bool onlySelected = true)
		{
			   var tags = await TagRepo.GetItemsAsync ();
			   var delegateTags = await GetDelegateTags (delegateID);

			   var list = new List<DelegateTagViewModel> ();
			   foreach (var item in tags) {
					var selected = delegateTags.Contains (item.TagID);

					if (onlySelected && !selected)
						continue;
					
					list.Add (new DelegateTagViewModel
					{
						Name = item.Title,
						TagID = item.TagID,
						Selected = selected
				   });
			   }

			   return list;
		 }
	}
}
