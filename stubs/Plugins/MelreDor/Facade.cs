// Stand-in for the platform SDK's facade (MelreDor): no parental lock, no modal, no intro movie player.
namespace MelreDor
{
    public static class Facade
    {
        static bool _guiVisible;

        public static bool IsGUIVisible()
        {
            return _guiVisible;
        }

        public static void ShowGUI()
        {
            _guiVisible = true;
        }

        public static void HideGUI()
        {
            _guiVisible = false;
        }

        public static bool IsParentalLockVisible()
        {
            return ParentalLock.visible;
        }

        public static bool IsModalOpen()
        {
            return false;
        }

        /// <summary>There is no movie player here: returns at once.</summary>
        public static void PlayIntroMovie(string clipName)
        {
            UnityEngine.Debug.Log("Intro movie (not played): " + clipName);
        }

        public static void OnApplicationStart()
        {
        }
    }
}

/// <summary>Stand-in for the SDK's parental-lock overlay state; never shown here.</summary>
public static class ParentalLock
{
    public static bool visible;
}
