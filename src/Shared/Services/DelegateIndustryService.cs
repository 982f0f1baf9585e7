/*
 * Builds a delegate's industry choices for display by combining the full industry list with the
 * delegate's own industry links of one DelegateIndustryType. The parameterless constructor creates
 * fresh repositories; the other takes them from the caller.
 */
namespace Conference.Shared.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using Model;
	using Repositories;
	using System.Threading.Tasks;
	using ViewModel;

	public class DelegateIndustryService
	{
		public const string TAG = "coDelegateIndustryService";

		public IndustryRepository IndustryRepo { get; set; }
		public DelegateRepository DelegateRepo { get; set; }
		public DelegateIndustryRepository DelegateIndustryRepo { get; set; }

		public DelegateIndustryService() : this(new IndustryRepository(), new DelegateRepository(), new DelegateIndustryRepository())
		{
		}

		public DelegateIndustryService(IndustryRepository industryRepo, DelegateRepository delegateRepo, DelegateIndustryRepository delegateIndustryRepo)
		{
			IndustryRepo = industryRepo;
			DelegateIndustryRepo = delegateIndustryRepo;
			DelegateRepo = delegateRepo;
		}

		/// <summary>
		/// Loads all of the delegate's links, then keeps only the requested type in memory.
		/// </summary>
		public async Task<List<DelegateIndustry>> GetDelegateIndustries(int delegateID, DelegateIndustryType type)
		{
			var delegateIndustries = await DelegateIndustryRepo.GetByDelegateID(delegateID);
			return delegateIndustries.Where(x => x.Type == type).ToList();
		}

		/// <summary>
		/// Walks every industry, so output order follows IndustryRepo's list. Example: industries
		/// 1, 2, 3 with the delegate linked to 2: onlySelected true gives just industry 2, marked
		/// Selected; false gives all three, with only 2 Selected.
		/// </summary>
		public async Task<List<DelegateIndustryViewModel>> GetDelegateIndustriesViewModel(int delegateID, DelegateIndustryType type, bool onlySelected = true)
		{
			var industries = await IndustryRepo.GetItemsAsync();
			var delegateIndustries = await GetDelegateIndustries(delegateID, type);

			var list = new List<DelegateIndustryViewModel>();
			foreach (var industry in industries)
			{
				var selected = delegateIndustries.Where(x => x.IndustryID == industry.IndustryID).FirstOrDefault();

				if (onlySelected && selected == null)
					continue;

				list.Add(new DelegateIndustryViewModel
				{
					Name = industry.Title,
					IndustryID = industry.IndustryID,
					Type = type,
					Selected = selected != null
				});
			}

			return list;
		}
	}
}
