/*
 * Code-behind for the options dialog; it only loads its XAML.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
        }
    }
}
