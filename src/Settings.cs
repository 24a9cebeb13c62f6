/*
 * Stores the added_to_calendar flag in settings; nothing here reads it back.
 */
using Plugin.Settings;

namespace Associazioni
{
    public static class Settings
    {
        public static bool AddedToCalendar
        {
            set { CrossSettings.Current.AddOrUpdateValue("added_to_calendar", value); }
        }
    }
}
