using System.Windows;

namespace DalneTo
{
    public partial class App : Application
    {
    }
}
