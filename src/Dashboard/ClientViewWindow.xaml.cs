/*
 * Per-client window whose heading shows the given computer's Name.
 */
using System.Windows;

namespace belvonix.Dashboard;

public partial class ClientViewWindow : Window
{
    public ClientViewWindow(ComputerRow computer)
    {
        InitializeComponent();
        ClientTitle.Text = computer.Name;
    }
}
