/*
 * Start window whose only button swaps it for the login window.
 */
using System.Windows;
using belvonix.Login;

namespace belvonix
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void StartSession_Click(object sender, RoutedEventArgs e)
        {
            var loginWindow = new LoginWindow();
            // The login window becomes the application's main window before this one closes.
            Application.Current.MainWindow = loginWindow;
            loginWindow.Show();
            Close();
        }
    }
}
