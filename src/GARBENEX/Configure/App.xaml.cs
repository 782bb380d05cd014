using System.Windows;

namespace GARBENEX.Configure
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public class App : Application
    {
    }
}
