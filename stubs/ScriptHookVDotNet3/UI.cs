// Stand-in for the game's script hook (GTA.UI), not the real library: notifications are kept
// in order and the help text is kept for this frame, so the host can print them.
namespace GTA.UI
{
    public static class Notification
    {
        public static int Show(string message, bool blinking = false)
        {
            Host.Notifications.Add(message);
            return Host.Notifications.Count;
        }
    }

    public static class Screen
    {
        public static void ShowHelpTextThisFrame(string helpText) => Host.HelpText = helpText;
    }
}
