using Conference.Shared.Model;

namespace Conference.Shared.Services
{
    /// <summary>
    /// Reminders of schedule entries, given by the platform; keyed by the entry's local ID.
    /// </summary>
    public interface IReminderService
    {
        void ScheduleNotification(Schedule schedule);

        void CancelNotification(int scheduleID);
    }
}
