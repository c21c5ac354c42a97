// Stand-in for MahApps.Metro, which the package registry here does not serve. It holds only what
// this program uses: a plain WPF window, and a dialog call that shows its message in a MessageBox.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using MahApps.Metro.Controls.Dialogs;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls {
    public class MetroWindow : Window {
        public DialogOptions MetroDialogOptions { get; } = new DialogOptions();
    }
}

namespace MahApps.Metro.Controls.Dialogs {
    public enum MetroDialogColorScheme {
        Accented
    }

    public class DialogOptions {
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public static class DialogManager {
        public static Task ShowMessageAsync(MetroWindow window, string title, string message) {
            MessageBox.Show(message, title);
            return Task.CompletedTask;
        }
    }
}
