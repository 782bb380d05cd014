// Stand-in for the MahApps.Metro package: the package registry does not serve it, so this
// assembly holds only the type the windows derive from, as a plain Window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Plain window in the place of the package's styled window
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
