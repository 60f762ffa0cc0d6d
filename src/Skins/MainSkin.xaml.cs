using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultitrackPlayer.Skins
{
    public partial class MainSkin : ResourceDictionary
    {
        /// <summary>
        /// Double-clicking the pan slider recentres the pan. The slider's DataContext must be a
        /// ChannelViewModel or the cast throws.
        /// </summary>
        private void Slider_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // sender is the slider object; we have to get the element bound to the slider
            // In our case, this is the channel viewmodel
            Slider sl = (Slider)sender;
            ViewModel.ChannelViewModel ch = (ViewModel.ChannelViewModel)sl.DataContext;
            ch.ResetPanToCenterButtonCommand.Execute(null);
            
        }
    }
}
