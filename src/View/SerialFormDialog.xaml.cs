using System.Windows;
using System.Windows.Controls;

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
            // The binding writes the key only when the text changes: an untouched field hands on
            // its empty text.
            SerialKeyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            DialogResult = true;
        }
    }
}
