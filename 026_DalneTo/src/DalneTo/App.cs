using System.Windows;

namespace DalneTo
{
    public class App : Application
    {
    }
}
