/*
 * Code-behind for the LoadingSave window; it only loads its XAML.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class LoadingSave : Window
    {
        public LoadingSave()
        {
            InitializeComponent();
        }
    }
}
