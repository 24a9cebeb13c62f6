// The app's saved settings, kept through Plugin.Settings.
using Plugin.Settings;

namespace Associazioni
{
    public static class Settings
    {
        public static bool AddedToCalendar
        {
            get { return CrossSettings.Current.GetValueOrDefault("added_to_calendar", false); }
            set { CrossSettings.Current.AddOrUpdateValue("added_to_calendar", value); }
        }
    }
}
