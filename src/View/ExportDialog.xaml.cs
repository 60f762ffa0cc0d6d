/*
 * Code-behind for the export dialog; it only loads its XAML.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class ExportDialog : Window
    {
        public ExportDialog()
        {
            InitializeComponent();
        }
    }
}
