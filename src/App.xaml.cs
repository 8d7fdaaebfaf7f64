/*
 * Application class; App.xaml's StartupUri opens MainWindow.
 */
using System.Windows;

namespace belvonix;

public partial class App : Application
{
}
