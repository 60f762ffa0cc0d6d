/*
 * Code-behind for a loading dialog; it only loads its XAML.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class LoadingDialog : Window
    {
        public LoadingDialog()
        {
            InitializeComponent();
        }
    }
}
