/*
 * Code-behind for a serial info dialog whose OK button ends ShowDialog with DialogResult true.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class SerialInfoDialog : Window
    {
        public SerialInfoDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
