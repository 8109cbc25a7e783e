using System.Media;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// Plays one of the Windows system sounds a notification setting names; "N" (the default) or
    /// an unknown name plays nothing.
    /// </summary>
    public static class PlaySound
    {
        public const string None = "N";

        public static void PlayDefaultSound(string sound)
        {
            switch (sound)
            {
                case "Asterisk": SystemSounds.Asterisk.Play(); break;
                case "Beep": SystemSounds.Beep.Play(); break;
                case "Exclamation": SystemSounds.Exclamation.Play(); break;
                case "Hand": SystemSounds.Hand.Play(); break;
                case "Question": SystemSounds.Question.Play(); break;
            }
        }
    }
}
