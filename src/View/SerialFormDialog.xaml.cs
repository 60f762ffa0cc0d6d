using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class SerialFormDialog : Window
    {
        public SerialFormDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
