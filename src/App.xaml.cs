using System.Windows;

namespace TensorVSTrianglePatches
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
