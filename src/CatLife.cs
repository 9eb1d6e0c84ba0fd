using System;

namespace 猫娘
{
    public enum Season { Spring, Summer, Autumn, Winter }

    public static class MoodSystem
    {
        public static string Emoji => "";
        public static string MoodName => "";
        public static string Reason => "";
        public static int GetAffectionModifier() { return 0; }
        public static void OnInteraction(string action) { OnInteraction(action, false); }
        public static void OnInteraction(string action, bool comfort) { }
    }

    public static class SeasonSystem
    {
        public static Season CurrentSeason => Season.Spring;
        public static void Display() { }
    }

    public static class PhotoAlbum
    {
        public static void Snap(string id) { }
        public static void Display() { }
    }

    public static class RandomEvents
    {
        public static void Initialize() { }
        public static void TriggerDailyEvent() { }
        public static void CheckLateNight() { }
    }

    public static class EasterEggs
    {
        public static bool TryTrigger(string input) { return false; }
        public static void CheckDateEasterEgg() { }
    }

    public static class BirthdaySystem
    {
        public static void Trigger() { }
    }
}
