using System.Windows;
using Iveonik.Hubble;

namespace BrowserExample
{
    /// <summary>
    /// The host's part for the browser controls: the agent's store is the documents provider,
    /// and the window's content joins the navigation bus once loaded
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            DocumentAgregatorProvider.Instance = new SqLiteDocumentAgregatorProvider();
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NavigationManager.Instance.AddRoot(root);
        }
    }
}
