/*
 * Sign-in window that can also create the first administrator. Loaded asks the auth service
 * whether an admin exists and relabels the form for first-time setup when none does.
 * SignInButton_Click checks the setup input, creates the admin if needed, then signs in with the
 * same credentials and opens the dashboard. Enter in a text or password box triggers the same
 * handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using belvonix.Dashboard;

namespace belvonix.Login;

public partial class LoginWindow : Window
{
    private readonly AuthService authService = new();
    /// <summary>
    /// True only while the form is in first-admin mode. It is cleared once an admin exists, so
    /// later clicks only sign in.
    /// </summary>
    private bool isFirstAdminSetup;

    public LoginWindow()
    {
        InitializeComponent();
    }

    private void LoginWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The IsEnabled check keeps Enter from starting a second attempt while one is still
        // running.
        if (e.Key != Key.Enter || !SignInButton.IsEnabled)
            return;

        var focusedElement = Keyboard.FocusedElement;
        if (focusedElement is not TextBox and not System.Windows.Controls.PasswordBox)
            return;

        e.Handled = true;
        // Calls the click handler directly, so Enter follows the same path as a mouse click.
        SignInButton_Click(SignInButton, new RoutedEventArgs(Button.ClickEvent, SignInButton));
    }

    private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
    {
        LoginErrorText.Visibility = Visibility.Collapsed;
        // The button stays disabled until the setup status arrives. It is re-enabled for any
        // result, including an unreachable database.
        SignInButton.IsEnabled = false;

        AdminSetupStatus setupStatus = await authService.GetAdminSetupStatusAsync();
        SignInButton.IsEnabled = true;

        if (setupStatus == AdminSetupStatus.NeedsFirstAdmin)
        {
            isFirstAdminSetup = true;
            FormTitleText.Text = "Set up administrator";
            FormDescriptionText.Text = "Create the first administrator account to finish setting up this system.";
            UsernameLabel.Text = "Administrator username";
            PasswordLabel.Text = "Create password";
            ConfirmPasswordPanel.Visibility = Visibility.Visible;
            RememberMeCheckBox.Visibility = Visibility.Collapsed;
            SignInButton.Content = "Create administrator";
        }
        else if (setupStatus == AdminSetupStatus.DatabaseUnavailable)
        {
            LoginErrorText.Text = "Unable to connect to the user database. Check MySQL and the database connection settings.";
            LoginErrorText.Visibility = Visibility.Visible;
        }
    }

    private async void SignInButton_Click(object sender, RoutedEventArgs e)
    {
        LoginErrorText.Visibility = Visibility.Collapsed;
        SignInButton.IsEnabled = false;
        LoadingOverlay.Visibility = Visibility.Visible;

        // Yields at render priority so the loading overlay is drawn before the awaited database
        // work.
        await Dispatcher.Yield(DispatcherPriority.Render);

        try
        {
            string username = UsernameTextBox.Text.Trim();
            string password = PasswordBox.Password;

            if (isFirstAdminSetup)
            {
                // Validates the trimmed name: "ab" and "a b c" are rejected, while "labadmin"
                // passes.
                if (username.Length < 3 || username.Length > 50 || username.Any(char.IsWhiteSpace))
                {
                    ShowError("Username must be 3–50 characters and cannot contain spaces.");
                    return;
                }

                if (password.Length < 8)
                {
                    ShowError("Use a password with at least 8 characters.");
                    return;
                }

                if (!string.Equals(password, ConfirmPasswordBox.Password, StringComparison.Ordinal))
                {
                    ShowError("The passwords do not match.");
                    return;
                }

                FirstAdminResult setupResult = await authService.CreateFirstAdminAsync(username, password);

                if (setupResult == FirstAdminResult.DatabaseUnavailable)
                {
                    ShowError("Could not create the administrator. Check that MySQL is running and the users table is set up.");
                    return;
                }

                // Another admin already exists, so the form switches back to normal sign-in
                // instead of creating one.
                if (setupResult == FirstAdminResult.AlreadyExists)
                {
                    isFirstAdminSetup = false;
                    ConfirmPasswordPanel.Visibility = Visibility.Collapsed;
                    RememberMeCheckBox.Visibility = Visibility.Visible;
                    FormTitleText.Text = "Welcome back";
                    FormDescriptionText.Text = "Enter your account details to continue.";
                    UsernameLabel.Text = "Username or email";
                    PasswordLabel.Text = "Password";
                    SignInButton.Content = "Sign in";
                    ShowError("An administrator account already exists. Sign in with that account.");
                    return;
                }

                // After a new admin is created, execution continues into the sign-in below with
                // the same username and password.
                isFirstAdminSetup = false;
            }

            LoginResult result = await authService.LoginAsync(username, password);

            if (result == LoginResult.Success)
            {
                // A failure while building the dashboard shows the full exception and leaves the
                // login window open.
                try
                {
                    var dashboardWindow = new DashboardWindow(username);
                    Application.Current.MainWindow = dashboardWindow;
                    dashboardWindow.Show();
                    Close();
                }
                catch (Exception dashboardError)
                {
                    MessageBox.Show(dashboardError.ToString(), "Dashboard failed to load");
                }
            }
            else
            {
                // Any result other than Success or DatabaseUnavailable is reported as wrong
                // credentials.
                ShowError(result == LoginResult.DatabaseUnavailable
                    ? "Unable to connect to MySQL. Check that the server is running and the connection settings are correct."
                    : "The username or password is incorrect.");
            }
        }
        finally
        {
            // Runs on every exit, including the early validation returns, so the overlay never
            // stays up and the button always comes back.
            LoadingOverlay.Visibility = Visibility.Collapsed;
            SignInButton.IsEnabled = true;
        }
    }

    private void ShowError(string message)
    {
        LoginErrorText.Text = message;
        LoginErrorText.Visibility = Visibility.Visible;
    }
}
