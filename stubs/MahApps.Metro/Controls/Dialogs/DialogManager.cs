// Stand-in for the MahApps.Metro library (not served by any package registry here): message dialogs
// are WPF message boxes owned by the window, shown on its dispatcher thread. An
// AffirmativeAndNegative dialog has Yes and No buttons, any other one an OK button; the button texts
// and colour scheme of MetroDialogSettings are not applied (a message box has fixed buttons).
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle { Affirmative, AffirmativeAndNegative }

    public enum MessageDialogResult { Negative, Affirmative }

    public enum MetroDialogColorScheme { Accented }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public static class DialogManager
    {
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var result = await window.Dispatcher.InvokeAsync(() => MessageBox.Show(window, message ?? "", title ?? "", buttons));
            return result == MessageBoxResult.No ? MessageDialogResult.Negative : MessageDialogResult.Affirmative;
        }
    }
}
