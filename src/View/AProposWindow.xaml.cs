/*
 * Code-behind for an about window; it only loads its XAML.
 */
using System.Windows;

namespace MultitrackPlayer.View
{
    public partial class AProposWindow : Window
    {
        public AProposWindow()
        {
            InitializeComponent();
        }
    }
}
