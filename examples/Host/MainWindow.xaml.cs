using System.Windows;
using belsatra;
using belsatra.Views;

namespace Host
{
    /// <summary>
    /// The two frames that MainBridge holds; each button puts one of the wizard's first pages into
    /// the second frame.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainBridge.Mainframe = Mainframe;
            MainBridge.Seccondframe = Seccondframe;
        }

        private void AddPrinter_Click(object sender, RoutedEventArgs e)
        {
            MainBridge.Seccondframe.Content = new PageSelFunction();
        }

        private void SetNetwork_Click(object sender, RoutedEventArgs e)
        {
            MainBridge.Seccondframe.Content = new SetNetwork();
        }

        private void Diagnose_Click(object sender, RoutedEventArgs e)
        {
            MainBridge.Seccondframe.Content = new PagePrinterDiagSel();
        }
    }
}
