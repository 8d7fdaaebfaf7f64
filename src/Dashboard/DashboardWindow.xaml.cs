/*
 * Runs the admin dashboard window. It switches pages by toggling their visibility and keeps four
 * observable collections that the XAML binds to: computers, logbook submissions, local transfer
 * files and admin accounts. On load it fetches computers and submissions once, then a ten-second
 * dispatcher timer repeats both fetches, and a flag per poll keeps a slow query from overlapping
 * the next tick. The first successful submission fetch only records the known IDs, so the alert
 * sound plays only for IDs that appear on later polls. Right-clicking a computer row builds a
 * fresh context menu whose items prompt for input, hash kiosk PINs locally and queue commands
 * through the client control service. The Settings page uses one form for both creating and
 * editing admin accounts, tracked by the editing ID and a flag that stops the tab switch from
 * wiping the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using MySql.Data.MySqlClient;

namespace belvonix.Dashboard
{
    public partial class DashboardWindow : Window
    {
        /// <summary>
        /// Rebuilt in full on every computer poll; its CollectionChanged event drives the online
        /// count and the empty-state panel.
        /// </summary>
        public ObservableCollection<ComputerRow> Computers { get; } = new();
        /// <summary>
        /// Default view over Computers, which is also the view the bound DataGrid shows, so the
        /// search filter set on it hides rows in the grid.
        /// </summary>
        private readonly ICollectionView computerView;
        public ObservableCollection<ClientLogbookSubmission> ClientSubmissions { get; } = new();
        /// <summary>
        /// Holds each local path at most once, compared without regard to case.
        /// </summary>
        public ObservableCollection<TransferFileRow> LocalTransferFiles { get; } = new();
        public ObservableCollection<AdminAccountRecord> AdminAccounts { get; } = new();

        private readonly ComputerService computerService = new();
        private readonly ClientLogbookService logbookService = new();
        private readonly AdminAccountService adminAccountService = new();
        private readonly ClientControlService clientControlService = new();
        /// <summary>
        /// Ticks on the UI thread; it is started only after the first load finishes and is stopped
        /// when the window closes.
        /// </summary>
        private readonly DispatcherTimer notificationTimer = new()
        {
            Interval = TimeSpan.FromSeconds(10)
        };
        /// <summary>
        /// Every submission ID ever fetched; it is never cleared, so an ID counts as new only the
        /// first time it appears.
        /// </summary>
        private readonly HashSet<ulong> knownSubmissionIds = new();
        private string currentAdminUsername;
        /// <summary>
        /// Null puts the account form in create mode; a value means Save updates the account with
        /// that ID.
        /// </summary>
        private ulong? editingAdminAccountId;
        /// <summary>
        /// True only while EditSelectedAdminAccount_Click switches tabs, so
        /// AdminSettingsTabs_SelectionChanged does not clear the form that was just filled.
        /// </summary>
        private bool openingEditAccountTab;
        /// <summary>
        /// Stays false until one submission fetch succeeds; IDs from that first fetch never count
        /// as new.
        /// </summary>
        private bool hasInitialSubmissionSnapshot;
        /// <summary>
        /// Set while a submission fetch is awaiting, so a timer tick that arrives meanwhile returns
        /// at once.
        /// </summary>
        private bool submissionPollInProgress;
        /// <summary>
        /// Same guard for computer fetches.
        /// </summary>
        private bool computerPollInProgress;

        public DashboardWindow(string adminUsername)
        {
            InitializeComponent();
            currentAdminUsername = adminUsername;
            // The control service needs the admin name before any command or pairing request is
            // sent.
            clientControlService.AdminUsername = currentAdminUsername;
            AdminUsernameText.Text = currentAdminUsername;
            computerView = CollectionViewSource.GetDefaultView(Computers);
            // Lets the XAML bindings such as {Binding Computers} resolve against this window's
            // properties.
            DataContext = this;
            // Fires once per Clear and once per added row, so a refresh of 30 PCs recomputes the
            // count 31 times.
            Computers.CollectionChanged += (_, _) => UpdateComputerListState();
            // Uses the tunnelling preview event so the row is selected and its menu attached
            // before the grid opens the context menu.
            ComputerGrid.PreviewMouseRightButtonDown += ComputerRow_RightButtonDown;
            notificationTimer.Tick += NotificationTimer_Tick;
            Loaded += DashboardWindow_Loaded;
            Closed += (_, _) => notificationTimer.Stop();
            // Computers is still empty here, so this shows the "No computers registered" panel
            // until the first fetch.
            UpdateComputerListState();
        }

        /// <summary>
        /// The online count covers every row, but grid visibility follows the filtered view, so a
        /// search can hide every row while the count stays unchanged.
        /// </summary>
        private void UpdateComputerListState()
        {
            var onlineCount = Computers.Count(computer => computer.IsOnline);
            ConnectedPcCountText.Text = onlineCount.ToString();

            var hasVisibleRows = !computerView.IsEmpty;
            ComputerGrid.Visibility = hasVisibleRows ? Visibility.Visible : Visibility.Collapsed;
            ComputerEmptyState.Visibility = hasVisibleRows ? Visibility.Collapsed : Visibility.Visible;

            // When rows are visible the texts are left as they are, because the empty panel is
            // hidden.
            if (Computers.Count == 0)
            {
                ComputerEmptyTitle.Text = "No computers registered";
                ComputerEmptyMessage.Text = "Active computers from the computers table will appear here.";
            }
            else if (!hasVisibleRows)
            {
                ComputerEmptyTitle.Text = "No matching computers";
                ComputerEmptyMessage.Text = "Try another PC name or clear the search field.";
            }
        }

        /// <summary>
        /// The page name is the button's string content, so sidebar labels must match the strings
        /// in NavigateToPage exactly.
        /// </summary>
        private async void Navigate_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { Content: string page })
                return;

            NavigateToPage(page);
            // Accounts are reloaded from the database every time Settings is opened.
            if (page == "Settings")
            {
                await LoadAdminAccountsAsync();
            }
        }

        /// <summary>
        /// Shows only the page whose name matches; an unknown name hides every page but still sets
        /// the breadcrumb.
        /// </summary>
        private void NavigateToPage(string page)
        {
            OverviewPage.Visibility = page == "Overview" ? Visibility.Visible : Visibility.Collapsed;
            ComputersPage.Visibility = page == "Computers" ? Visibility.Visible : Visibility.Collapsed;
            ActivityLogsPage.Visibility = page == "Activity Logs" ? Visibility.Visible : Visibility.Collapsed;
            TransferFilesPage.Visibility = page == "Transfer Files" ? Visibility.Visible : Visibility.Collapsed;
            LogBookPage.Visibility = page == "Log Book" ? Visibility.Visible : Visibility.Collapsed;
            SettingsPage.Visibility = page == "Settings" ? Visibility.Visible : Visibility.Collapsed;
            BreadcrumbText.Text = page;
            ContentScroll.ScrollToTop();
        }

        /// <summary>
        /// Replaces the whole list on success; on a MySqlException the previous list stays and the
        /// status turns red. For example, 1 gives "1 account in MySQL" and 3 gives "3 accounts in
        /// MySQL".
        /// </summary>
        private async System.Threading.Tasks.Task LoadAdminAccountsAsync()
        {
            try
            {
                var accounts = await adminAccountService.GetAllAsync();
                AdminAccounts.Clear();
                foreach (var account in accounts)
                    AdminAccounts.Add(account);

                AccountStoreStatusText.Text = $"{accounts.Count} account{(accounts.Count == 1 ? "" : "s")} in MySQL";
                AccountStoreStatusText.Foreground = Brushes.Gray;
            }
            catch (MySqlException)
            {
                AccountStoreStatusText.Text = "Could not load accounts from MySQL. Check the database connection.";
                AccountStoreStatusText.Foreground = Brushes.Firebrick;
            }
        }

        /// <summary>
        /// Edit works for any selected account, but delete and enable/disable are turned off for
        /// the signed-in admin's own row, matched without regard to case.
        /// </summary>
        private void AdminAccountsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = AdminAccountsListBox.SelectedItem as AdminAccountRecord;
            EditAccountButton.IsEnabled = selected is not null;
            if (selected is null)
            {
                DeleteAccountButton.IsEnabled = false;
                ToggleAccountButton.IsEnabled = false;
                return;
            }

            var protectedAccount = string.Equals(selected.Username, currentAdminUsername, StringComparison.OrdinalIgnoreCase);
            DeleteAccountButton.IsEnabled = !protectedAccount;
            ToggleAccountButton.IsEnabled = !protectedAccount;
            // The label follows the current state: an active account offers "Disable".
            ToggleAccountButton.Content = selected.IsActive ? "Disable" : "Activate";
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in the nested account ListBox
        /// bubble up here too. Only the TabControl's own changes to the create tab reset the form,
        /// which means opening that tab by hand always returns to create mode.
        /// </summary>
        private void AdminSettingsTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ReferenceEquals(e.Source, AdminSettingsTabs)
                || openingEditAccountTab
                || !ReferenceEquals(AdminSettingsTabs.SelectedItem, CreateAccountTab))
                return;

            ClearNewAccountForm();
        }

        /// <summary>
        /// Fills the shared form with the selected account and leaves the password boxes empty.
        /// </summary>
        private void EditSelectedAdminAccount_Click(object sender, RoutedEventArgs e)
        {
            if (AdminAccountsListBox.SelectedItem is not AdminAccountRecord account)
                return;

            editingAdminAccountId = account.Id;
            CreateAccountTab.Header = "Edit account";
            AccountFormTitle.Text = "Edit account";
            AccountUsernameBox.Text = account.Username;
            AccountPasswordBox.Clear();
            AccountConfirmPasswordBox.Clear();
            AccountPasswordHint.Text = "Leave both password fields empty to keep the current password.";
            SaveAccountButton.Content = "Save changes";

            // The flag wraps the tab switch so the SelectionChanged handler skips its reset.
            openingEditAccountTab = true;
            AdminSettingsTabs.SelectedItem = CreateAccountTab;
            openingEditAccountTab = false;
        }

        private void CancelAccountEdit_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is the "Manage accounts" tab.
            AdminSettingsTabs.SelectedIndex = 0;
            ClearNewAccountForm();
        }

        /// <summary>
        /// Returns the form to create mode; focus moves only when the form's tab is the one
        /// showing.
        /// </summary>
        private void ClearNewAccountForm()
        {
            editingAdminAccountId = null;
            CreateAccountTab.Header = "Create new account";
            AccountFormTitle.Text = "Create new account";
            AccountUsernameBox.Clear();
            AccountPasswordBox.Clear();
            AccountConfirmPasswordBox.Clear();
            AccountPasswordHint.Text = "Use at least 8 characters. Passwords are stored as secure hashes.";
            SaveAccountButton.Content = "Create account";

            if (AdminSettingsTabs.SelectedItem is TabItem selectedTab && ReferenceEquals(selectedTab, CreateAccountTab))
                AccountUsernameBox.Focus();
        }

        /// <summary>
        /// Validation runs in order: username, then password length for new accounts, then length
        /// of any typed password, then confirmation. For example, " ab " trims to "ab", which has 2
        /// characters and is rejected.
        /// </summary>
        private async void SaveAdminAccount_Click(object sender, RoutedEventArgs e)
        {
            var username = AccountUsernameBox.Text.Trim();
            var password = AccountPasswordBox.Password;
            var confirmation = AccountConfirmPasswordBox.Password;

            if (username.Length is < 3 or > 50 || username.Any(char.IsWhiteSpace))
            {
                MessageBox.Show(
                    "Username must be 3–50 characters and cannot contain spaces.",
                    "Check username",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var isCreating = editingAdminAccountId is null;
            // New accounts always need a password of at least 8 characters.
            if (isCreating && password.Length < 8)
            {
                MessageBox.Show(
                    "New admin passwords must be at least 8 characters.",
                    "Check password",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // When editing, an empty password is allowed and keeps the old one, but any typed
            // password must still have at least 8 characters.
            if (password.Length > 0 && password.Length < 8)
            {
                MessageBox.Show(
                    "Passwords must be at least 8 characters.",
                    "Check password",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // When editing, two empty boxes match and pass.
            if (password != confirmation)
            {
                MessageBox.Show(
                    "The passwords do not match.",
                    "Check password",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // Disabled while the save is awaited so the button cannot be pressed twice; the
            // finally block turns it back on.
            SaveAccountButton.IsEnabled = false;
            try
            {
                if (isCreating)
                {
                    await adminAccountService.CreateAsync(username, password);
                }
                else
                {
                    // Read before the update so the old username can show whether the signed-in
                    // account itself is being renamed.
                    var original = AdminAccounts.FirstOrDefault(account => account.Id == editingAdminAccountId);
                    // A null password tells the service to keep the stored password.
                    await adminAccountService.UpdateAsync(
                        editingAdminAccountId!.Value,
                        username,
                        password.Length == 0 ? null : password);

                    // After a rename of the signed-in account, the protection checks in the
                    // selection, toggle and delete handlers must compare against the new name, and
                    // later commands and pairing codes record it.
                    if (original is not null
                        && string.Equals(original.Username, currentAdminUsername, StringComparison.OrdinalIgnoreCase))
                    {
                        currentAdminUsername = username;
                        clientControlService.AdminUsername = currentAdminUsername;
                        AdminUsernameText.Text = currentAdminUsername;
                    }
                }

                // The list is reloaded before the form is reset and the manage tab is shown again.
                await LoadAdminAccountsAsync();
                ClearNewAccountForm();
                AdminSettingsTabs.SelectedIndex = 0;
                MessageBox.Show(
                    isCreating ? "Admin account created." : "Admin account updated.",
                    "Settings",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (MySqlException exception) when (exception.Number == 1062)
            {
                // 1062 is MySQL's duplicate-entry error, raised here when the username is already
                // taken.
                MessageBox.Show(
                    "That username is already in use. Choose another username.",
                    "Username already exists",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (MySqlException)
            {
                MessageBox.Show(
                    "Could not save the account. Check that MySQL is running and the users table is set up.",
                    "Database error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                SaveAccountButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Repeats the own-account check even though the button is disabled for that row.
        /// </summary>
        private async void ToggleAdminAccount_Click(object sender, RoutedEventArgs e)
        {
            if (AdminAccountsListBox.SelectedItem is not AdminAccountRecord account
                || string.Equals(account.Username, currentAdminUsername, StringComparison.OrdinalIgnoreCase))
                return;

            try
            {
                // Sends the opposite of the state shown in the list.
                await adminAccountService.SetActiveAsync(account.Id, !account.IsActive);
                await LoadAdminAccountsAsync();
                // Clearing the selection disables the action buttons again through the selection
                // handler.
                AdminAccountsListBox.SelectedItem = null;
            }
            catch (InvalidOperationException exception)
            {
                // Messages from an InvalidOperationException raised by the service are shown to
                // the admin as they are.
                MessageBox.Show(exception.Message, "Admin account", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (MySqlException)
            {
                MessageBox.Show(
                    "Could not update the account status. Check the MySQL connection.",
                    "Database error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks for confirmation, then passes the signed-in username to the service with the ID.
        /// </summary>
        private async void DeleteAdminAccount_Click(object sender, RoutedEventArgs e)
        {
            if (AdminAccountsListBox.SelectedItem is not AdminAccountRecord account)
                return;

            if (MessageBox.Show(
                    $"Permanently delete the admin account '{account.Username}'?",
                    "Delete admin account",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                await adminAccountService.DeleteAsync(account.Id, currentAdminUsername);
                await LoadAdminAccountsAsync();
                AdminAccountsListBox.SelectedItem = null;
            }
            catch (InvalidOperationException exception)
            {
                MessageBox.Show(exception.Message, "Admin account", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (MySqlException)
            {
                MessageBox.Show(
                    "Could not delete the account. Check the MySQL connection.",
                    "Database error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The null check stops the handler from failing if it runs before SearchHint is connected.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchHint is not null)
                SearchHint.Visibility = string.IsNullOrEmpty(SearchBox.Text) ? Visibility.Visible : Visibility.Collapsed;

            // The trimmed query is captured when the filter is built; an empty query matches every
            // row, and for example "lab" matches "LAB-PC-04".
            var query = SearchBox.Text.Trim();
            computerView.Filter = item =>
            {
                if (item is not ComputerRow computer) return false;
                return query.Length == 0 || computer.Name.Contains(query, StringComparison.OrdinalIgnoreCase);
            };
            // Changing the filter does not raise CollectionChanged on Computers, so the empty
            // state has to be updated by hand.
            computerView.Refresh();
            UpdateComputerListState();
        }

        private void ViewClient_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag is bound to the row's ComputerRow.
            if ((sender as FrameworkElement)?.Tag is not ComputerRow computer)
                return;

            var clientView = new ClientViewWindow(computer)
            {
                Owner = this
            };
            // Modal: the dashboard waits until the client view closes.
            clientView.ShowDialog();
        }

        /// <summary>
        /// Each chosen file is added once; paths already listed, compared without regard to case,
        /// are skipped, including repeats within the same selection.
        /// </summary>
        private void BrowseTransferFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Add local files to the transfer list",
                CheckFileExists = true,
                Multiselect = true
            };

            if (dialog.ShowDialog(this) != true)
                return;

            foreach (var filePath in dialog.FileNames)
            {
                if (LocalTransferFiles.Any(file => string.Equals(file.FullPath, filePath, StringComparison.OrdinalIgnoreCase)))
                    continue;

                // Name and size are read when the file is added; the size text is not refreshed if
                // the file changes later.
                var fileInfo = new FileInfo(filePath);
                LocalTransferFiles.Add(new TransferFileRow
                {
                    Name = fileInfo.Name,
                    FullPath = fileInfo.FullName,
                    Size = FormatFileSize(fileInfo.Length)
                });
            }
        }

        private void RemoveTransferFile_Click(object sender, RoutedEventArgs e)
        {
            // Each Remove button's Tag is bound to its row's TransferFileRow.
            if ((sender as FrameworkElement)?.Tag is TransferFileRow file)
                LocalTransferFiles.Remove(file);
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the unit reaches TB. For example,
        /// 1536 bytes becomes "1.5 KB" and 512 bytes stays "512 B" with no decimal place.
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            string[] units = ["B", "KB", "MB", "GB", "TB"];
            double size = bytes;
            int unitIndex = 0;
            while (size >= 1024 && unitIndex < units.Length - 1)
            {
                size /= 1024;
                unitIndex++;
            }
            return unitIndex == 0 ? $"{size:0} {units[unitIndex]}" : $"{size:0.0} {units[unitIndex]}";
        }

        /// <summary>
        /// The two fetches run in turn, and the timer starts only after both have finished.
        /// </summary>
        private async void DashboardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await RefreshComputersAsync();
            await RefreshClientSubmissionsAsync(playSoundForNew: false);
            notificationTimer.Start();
        }

        /// <summary>
        /// Each poll is skipped on its own if its previous run is still awaiting.
        /// </summary>
        private async void NotificationTimer_Tick(object? sender, EventArgs e)
        {
            await RefreshComputersAsync();
            await RefreshClientSubmissionsAsync(playSoundForNew: true);
        }

        /// <summary>
        /// Clears and re-adds every row, so the grid selection is lost on each poll.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshComputersAsync()
        {
            if (computerPollInProgress) return;
            computerPollInProgress = true;
            try
            {
                var computers = await computerService.GetActiveComputersAsync();
                Computers.Clear();
                foreach (var computer in computers)
                {
                    Computers.Add(new ComputerRow
                    {
                        Id = computer.Id,
                        Name = computer.Name,
                        IsOnline = computer.IsOnline,
                        Status = computer.Status,
                        LastSeen = computer.LastSeen
                    });
                }
            }
            catch (MySqlException)
            {
                // On failure the old rows stay; the error text is shown only when there is nothing
                // to display.
                if (Computers.Count == 0)
                {
                    ComputerEmptyTitle.Text = "Could not load computers";
                    ComputerEmptyMessage.Text = "Check that MySQL is running and the computers table is set up.";
                }
            }
            finally
            {
                computerPollInProgress = false;
            }
        }

        /// <summary>
        /// The playSoundForNew argument decides only whether the sound may play; detecting new
        /// submissions also depends on the initial snapshot.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshClientSubmissionsAsync(bool playSoundForNew)
        {
            if (submissionPollInProgress) return;
            submissionPollInProgress = true;
            try
            {
                // Requests the 250 latest submissions.
                var submissions = await logbookService.GetLatestAsync(250);
                var hasNewSubmission = false;
                foreach (var submission in submissions)
                {
                    // HashSet.Add returns true only for unseen IDs, so it records each ID and
                    // detects new ones in one step.
                    if (knownSubmissionIds.Add(submission.Id) && hasInitialSubmissionSnapshot)
                        hasNewSubmission = true;
                }

                ClientSubmissions.Clear();
                foreach (var submission in submissions)
                    ClientSubmissions.Add(submission);

                EmptyLogbookText.Visibility = ClientSubmissions.Count == 0
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                // Counts unread rows only within the fetched batch; the badge shows "99+" once the
                // count is over 99, for example at 120.
                var unreadCount = submissions.Count(submission => !submission.IsRead);
                NotificationCountText.Text = unreadCount > 99 ? "99+" : unreadCount.ToString();
                NotificationBadge.Visibility = unreadCount > 0 ? Visibility.Visible : Visibility.Collapsed;
                LogbookConnectionStatusText.Text = submissions.Count == 0
                    ? "Waiting for submissions"
                    : $"{submissions.Count} submission{(submissions.Count == 1 ? "" : "s")} received";

                // Runs the sound on a pool thread without awaiting it, so the UI does not wait for
                // playback.
                if (playSoundForNew && hasNewSubmission)
                    _ = System.Threading.Tasks.Task.Run(TingNotificationSound.Play);

                // Set after the first success, so if the first fetch fails, the next successful
                // fetch becomes the silent seed.
                hasInitialSubmissionSnapshot = true;
            }
            catch (MySqlException)
            {
                LogbookConnectionStatusText.Text = "MySQL unavailable";
            }
            finally
            {
                submissionPollInProgress = false;
            }
        }

        /// <summary>
        /// Opens the log book first, then marks everything read in the database and refetches
        /// without sound, which clears the badge.
        /// </summary>
        private async void NotificationBell_Click(object sender, RoutedEventArgs e)
        {
            NavigateToPage("Log Book");
            try
            {
                await logbookService.MarkAllAsReadAsync();
                foreach (var submission in ClientSubmissions)
                    submission.IsRead = true;
                await RefreshClientSubmissionsAsync(playSoundForNew: false);
            }
            catch (MySqlException)
            {
                LogbookConnectionStatusText.Text = "Could not update read status";
            }
        }

        /// <summary>
        /// ContainerFromElement walks up from the clicked element to its DataGridRow; clicks on the
        /// header or on empty grid space give null and attach no menu.
        /// </summary>
        private void ComputerRow_RightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            var row = source is not null
                ? ItemsControl.ContainerFromElement(ComputerGrid, source) as DataGridRow
                : null;
            if (row == null) return;
            row.IsSelected = true;
            ComputerGrid.SelectedItem = row.Item;
            // The menu is rebuilt on each right-click, so item states reflect the row's current
            // online flag.
            row.ContextMenu = CreateComputerContextMenu(row.Item as ComputerRow);
        }

        private ContextMenu CreateComputerContextMenu(ComputerRow? computer)
        {
            var menu = new ContextMenu();
            if (computer is null) return menu;
            // The menu's DataContext is inherited by its items, which is how
            // ContextPcDetails_Click finds the computer.
            menu.DataContext = computer;
            menu.Items.Add(CreateComputerCommandItem("Open session", computer, "start-session"));
            menu.Items.Add(CreateComputerCommandItem("Close session", computer, "end-session"));
            menu.Items.Add(CreateComputerCommandItem("Set startup web URL", computer, "set-startup-url", requiresPayload: true));
            menu.Items.Add(CreateComputerCommandItem("Display admin message", computer, "display-message", requiresPayload: true));
            menu.Items.Add(CreateComputerCommandItem("Change wallpaper (HTTPS URL)", computer, "set-wallpaper", requiresPayload: true));
            menu.Items.Add(CreateComputerCommandItem("Rotate offline kiosk PIN", computer, "set-offline-pin", requiresPayload: true));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateComputerCommandItem("Restart PC (60 second warning)", computer, "restart"));
            menu.Items.Add(CreateComputerCommandItem("Shut down PC (60 second warning)", computer, "shutdown"));
            menu.Items.Add(new Separator());
            // Unlike the command items, the status item is always enabled.
            menu.Items.Add(CreateMenuItem("Recent command status", async (_, _) =>
            {
                try
                {
                    var status = await clientControlService.GetRecentStatusAsync(computer.Id);
                    MessageBox.Show(status, $"Recent commands — {computer.Name}", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Command status", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }));
            menu.Items.Add(CreateMenuItem("PC details", ContextPcDetails_Click));
            return menu;
        }

        /// <summary>
        /// Commands without a payload send an empty string. For restart and shutdown, confirmation
        /// is asked after any prompt and before queueing.
        /// </summary>
        private MenuItem CreateComputerCommandItem(string label, ComputerRow computer, string command, bool requiresPayload = false)
        {
            var item = CreateMenuItem(label, async (_, _) =>
            {
                var payload = string.Empty;
                if (command == "set-offline-pin")
                {
                    // Cancelling the PIN dialog queues nothing.
                    if (!PromptForPin(out var pin))
                        return;
                    // Derives a 32-byte PBKDF2-SHA256 hash with 310000 iterations and a random
                    // 16-byte salt; only the salt, hash and iteration count are sent, never the
                    // PIN itself.
                    var salt = RandomNumberGenerator.GetBytes(16);
                    var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pin), salt, 310000, HashAlgorithmName.SHA256, 32);
                    payload = JsonSerializer.Serialize(new
                    {
                        Salt = Convert.ToBase64String(salt),
                        Hash = Convert.ToBase64String(hash),
                        Iterations = 310000
                    });
                }
                else if (requiresPayload && !PromptForText(label, $"Enter the value to send to {computer.Name}:", out payload))
                {
                    // Cancelling the text prompt queues nothing; other payload commands send the
                    // trimmed text, which may be empty.
                    return;
                }
                if (command is "restart" or "shutdown")
                {
                    var confirmation = MessageBox.Show(
                        $"Schedule {command} for {computer.Name}? The client should display a 60-second warning.",
                        "Confirm client command",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);
                    if (confirmation != MessageBoxResult.Yes) return;
                }
                try
                {
                    // Success means the command was queued for the agent, not that it has run.
                    await clientControlService.EnqueueAsync(computer.Id, command, payload);
                    MessageBox.Show("Command queued for the client agent.", "Client command", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Client command", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });
            // Enabled only for an online row with a positive ID; the tooltip explains why an item
            // is disabled.
            item.IsEnabled = computer.IsOnline && computer.Id > 0;
            item.ToolTip = item.IsEnabled
                ? null
                : "Requires a paired, online client agent.";
            return item;
        }

        private async void CreatePairingCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog text states that the code is valid for 15 minutes.
                var code = await clientControlService.CreatePairingCodeAsync();
                MessageBox.Show(
                    $"Pairing code (valid for 15 minutes):\n\n{code}\n\nConfigure the client with this code, the HTTPS API URL, and its inventory label, then install the agent service.",
                    "Pair a client PC",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Pair a client PC", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds a modal input dialog in code, owned by the application's main window. The default
        /// button accepts on Enter and the cancel button closes on Esc; it returns the trimmed
        /// text, or an empty string with false when cancelled.
        /// </summary>
        private static bool PromptForText(string title, string prompt, out string value)
        {
            var dialog = new Window
            {
                Title = title,
                Width = 440,
                Height = 180,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = Application.Current.MainWindow
            };
            var textBox = new TextBox
            {
                Margin = new Thickness(14, 6, 14, 10),
                MinHeight = 30,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            var okButton = new Button
            {
                Content = "Queue command",
                Width = 120,
                Height = 32,
                IsDefault = true,
                Margin = new Thickness(0, 0, 14, 12)
            };
            var cancelButton = new Button
            {
                Content = "Cancel",
                Width = 85,
                Height = 32,
                IsCancel = true,
                Margin = new Thickness(0, 0, 8, 12)
            };
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            okButton.Click += (_, _) => { dialog.DialogResult = true; };
            var buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            buttonRow.Children.Add(cancelButton);
            buttonRow.Children.Add(okButton);
            dialog.Content = new StackPanel { Children =
            {
                new TextBlock
                {
                    Text = prompt,
                    Margin = new Thickness(14, 14, 14, 0),
                    TextWrapping = TextWrapping.Wrap
                },
                textBox,
                buttonRow
            } };
            var accepted = dialog.ShowDialog() == true;
            value = accepted ? textBox.Text.Trim() : string.Empty;
            return accepted;
        }
        /// <summary>
        /// Same kind of dialog for the PIN; the check runs inside the OK handler, so an invalid
        /// entry keeps the dialog open. For example, "12a4" and "123" are rejected, and "0042" is
        /// accepted as typed, without trimming.
        /// </summary>
        private static bool PromptForPin(out string value)
        {
            var dialog = new Window
            {
                Title = "Rotate offline kiosk PIN",
                Width = 380,
                Height = 170,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = Application.Current.MainWindow
            };
            // MaxLength also stops typing past 12 characters.
            var pinBox = new PasswordBox
            {
                Margin = new Thickness(14, 8, 14, 12),
                FontSize = 18,
                MaxLength = 12
            };
            var okButton = new Button { Content = "Rotate PIN", Width = 100, Height = 32, IsDefault = true, Margin = new Thickness(0, 0, 14, 12) };
            var cancelButton = new Button { Content = "Cancel", Width = 85, Height = 32, IsCancel = true, Margin = new Thickness(0, 0, 8, 12) };
            okButton.Click += (_, _) =>
            {
                var pin = pinBox.Password;
                if (pin.Length < 4 || pin.Length > 12 || pin.Any(character => !char.IsAsciiDigit(character)))
                {
                    MessageBox.Show(dialog, "Enter a 4–12 digit PIN.", "Invalid PIN", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                dialog.DialogResult = true;
            };
            var root = new StackPanel();
            root.Children.Add(new TextBlock { Text = "Enter a 4–12 digit kiosk-only PIN. It never unlocks Windows.", Margin = new Thickness(14, 14, 14, 0), TextWrapping = TextWrapping.Wrap });
            root.Children.Add(pinBox);
            root.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { cancelButton, okButton } });
            dialog.Content = root;
            var accepted = dialog.ShowDialog() == true;
            value = accepted ? pinBox.Password : string.Empty;
            return accepted;
        }

        /// <summary>
        /// The defaults give an enabled item with no tooltip; a handler is attached only when one
        /// is given.
        /// </summary>
        private static MenuItem CreateMenuItem(string label, RoutedEventHandler? handler, bool enabled = true, string? unavailableReason = null)
        {
            var item = new MenuItem { Header = label, IsEnabled = enabled, ToolTip = unavailableReason };
            if (handler is not null)
                item.Click += handler;
            return item;
        }

        /// <summary>
        /// The sender is the clicked MenuItem, whose DataContext comes from the menu it belongs to.
        /// </summary>
        private void ContextPcDetails_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not ComputerRow computer)
                return;

            MessageBox.Show(
                $"PC: {computer.Name}\nStatus: {computer.Status}\nLast seen: {computer.LastSeen}",
                "PC details",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
