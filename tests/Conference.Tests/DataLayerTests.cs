/*
 * Tests of the local data layer: each one writes rows through the repositories and reads them back
 * to check clearing, the delegate search index and unique key, lookups by note type, soft
 * deletion, time zone conversion, seeding and ignored columns. The tests run on the repositories
 * alone, without the app's screens or the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Xunit;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Tests
{
    public class DataLayerTests : DatabaseTest
    {
        /// <summary>
        /// ClearDatabaseAsync empties notes and users but leaves the log table.
        /// </summary>
        [Fact]
        public async Task ClearDatabaseKeepsLogRows()
        {
            await new LogRepository().InsertAsync(new Log { Message = "kept" });
            await new NoteRepository().InsertAsync(new Note { Title = "gone" });
            await new UserRepository().InsertAsync(new User { UserID = 7 });

            await Database.ClearDatabaseAsync();

            Assert.Equal("kept", Assert.Single(await new LogRepository().GetItemsAsync()).Message);
            Assert.Empty(await new NoteRepository().GetItemsAsync());
            Assert.Null(await new UserRepository().GetUserAsync());
        }

        /// <summary>
        /// SaveAsync inserts a new delegate, updates an existing one and rebuilds SearchIndex each
        /// time; a second insert with the same DelegateID throws.
        /// </summary>
        [Fact]
        public async Task DelegateSearchIndexFollowsEveryWriteAndDelegateIdIsUnique()
        {
            var repo = new DelegateRepository();
            var person = new Delegate { DelegateID = 1, FirstName = "Ann", LastName = "Lee", CompanyName = "Acme", JobTitle = "CTO" };
            await repo.SaveAsync(person);
            Assert.NotEqual(0, person.ID);
            // The index is first name, last name, company and job title, joined with spaces and
            // lower-cased.
            Assert.Equal("ann lee acme cto", (await repo.GetByDelegateIdAsync(1)).SearchIndex);

            person.CompanyName = "Globex";
            await repo.SaveAsync(person);
            // The second save updates the same row, since person.ID was set by the first.
            var stored = Assert.Single(await repo.GetItemsAsync());
            Assert.Equal("ann lee globex cto", stored.SearchIndex);

            await Assert.ThrowsAnyAsync<Exception>(() => repo.InsertAsync(new Delegate { DelegateID = 1, FirstName = "Bob" }));
        }

        /// <summary>
        /// FindByTypeAsync(id, type) matches id against that type's column (NoteID for Custom,
        /// otherwise DelegateID, SponsorID or PresentationID).
        /// </summary>
        [Fact]
        public async Task NotesAreFoundPerTypeWithoutSoftDeletedOnes()
        {
            var repo = new NoteRepository();
            await repo.InsertAsync(new Note { NoteID = 5, Title = "custom", DateUnix = 1 });
            await repo.InsertAsync(new Note { NoteID = 6, DelegateID = 10, Title = "person", DateUnix = 3 });
            await repo.InsertAsync(new Note { NoteID = 7, SponsorID = 10, Title = "sponsor", DateUnix = 2 });
            await repo.InsertAsync(new Note { NoteID = 8, PresentationID = 10, Title = "talk", DateUnix = 4, IsDeleted = true });

            Assert.Equal("custom", (await repo.FindByTypeAsync(5, NoteType.Custom)).Title);
            Assert.Equal("person", (await repo.FindByTypeAsync(10, NoteType.Delegate)).Title);
            Assert.Equal("sponsor", (await repo.FindByTypeAsync(10, NoteType.Sponsor)).Title);
            // The talk note exists but is soft-deleted, so none is found.
            Assert.Null(await repo.FindByTypeAsync(10, NoteType.Presentation));
            // Notes come newest first by DateUnix (3, 2, 1); the deleted note with 4 is left out.
            Assert.Equal(new[] { "person", "sponsor", "custom" }, (await repo.GetNotesAsync()).Select(x => x.Title));
        }

        [Fact]
        public async Task SoftDeletedScheduleIsHiddenUnlessAskedFor()
        {
            var repo = new ScheduleRepository();
            await repo.InsertAsync(new Schedule { ScheduleID = 1 });
            await repo.InsertAsync(new Schedule { ScheduleID = 2, IsDeleted = true });

            Assert.Equal(1, Assert.Single(await repo.GetItemsAsync()).ScheduleID);
            // Passing true includes soft-deleted rows.
            Assert.Equal(2, (await repo.GetItemsAsync(true)).Count);
        }

        [Fact]
        public async Task MeetingTimesMoveToTheEventZoneButBookedTalksKeepNone()
        {
            var repo = new ScheduleRepository();
            // 2024-05-03 08:00 UTC
            await repo.InsertAsync(new Schedule { ScheduleID = 1, DateFromUnix = 1714723200, DateToUnix = 1714726800 });
            await repo.InsertAsync(new Schedule { ScheduleID = 2, PresentationID = 3 });

            await repo.UpdateToTimeZoneAsync("Europe/Prague");

            var items = await repo.GetItemsAsync();
            var meeting = items.Single(x => x.ScheduleID == 1);
            Assert.Equal(new DateTime(2024, 5, 3, 10, 0, 0), meeting.DateFromEventLocal);
            // Entry 2 books presentation 3 and stays without a time zone.
            Assert.Null(items.Single(x => x.ScheduleID == 2).TimeZoneIANA);
        }

        [Fact]
        public async Task HelpItemsAreSeededOnce()
        {
            var repo = new HelpItemRepository();
            // Seeding twice still leaves the 3 help items, with no duplicates.
            await repo.Seed();
            await repo.Seed();

            Assert.Equal(3, (await repo.GetItemsAsync()).Count);
            Assert.Equal("Help_Profile.png", (await repo.GetByHelpItemTitleAsync("Profile")).ImageName);
        }

        [Fact]
        public async Task IgnoredColumnsAreNotStored()
        {
            var repo = new SponsorRepository();
            await repo.InsertAsync(new Sponsor { SponsorID = 1, Title = "Acme", IsMediaPartner = true, Sessions = new System.Collections.Generic.List<Session> { new Session() } });

            // GetSponsors(true) returns media partners, GetSponsors(false) the others, and Acme is
            // only a media partner.
            var stored = Assert.Single(await repo.GetSponsors(true));
            // Sessions comes back null because it is not stored.
            Assert.Null(stored.Sessions);
            Assert.Empty(await repo.GetSponsors(false));
        }
    }
}
