/*
 * Relays sync progress to subscribers through two events: DataService calls Log as each module
 * starts, and LogProgress carries a current and total count for a module.
 */
using Conference.Shared.Model;

namespace Conference.Shared.Services
{
    public class DataServiceLogger
    {
    
            public delegate void ModuleSyncChangedEventHandler(ModuleType type);

            public delegate void ModuleSyncProgressChangedEventHandler(ModuleType type, int current, int total);
            public event ModuleSyncChangedEventHandler OnModuleSyncChanged;

            public event ModuleSyncProgressChangedEventHandler OnModuleSyncProgressChanged;


            public void Log(ModuleType type)
            {
                // Both methods do nothing when no handler is attached, so an unobserved logger is
                // a no-op.
                if (OnModuleSyncChanged != null)
                {
                    OnModuleSyncChanged(type);
                }
            }

            public void LogProgress(ModuleType type, int current, int total)
            {
                if (OnModuleSyncProgressChanged != null)
                {
                    OnModuleSyncProgressChanged(type, current, total);
                }
            }
    }
}
