/*
 * Code-behind for the main window that turns keyboard shortcuts, file drops, double clicks, mouse
 * clicks and startup activation arguments into calls on the MainViewModel held in DataContext.
 * Every handler casts DataContext to MainViewModel, so the window has to be bound to that view
 * model before any of these events fire. Files are recognised only by their extension, and
 * playlist files (.opl) are opened only from activation arguments. On closing, the constructor's
 * handler runs ViewModelLocator.Cleanup, and Window_Closing_1 calls the view model's own Cleanup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MultitrackPlayer.Model;
using System.IO;
using MultitrackPlayer.ViewModel;
using System.Xml.Serialization;
using Microsoft.Win32;


namespace MultitrackPlayer
{
    public partial class MainWindow : Window
    {    
        public MainWindow()
        {
            InitializeComponent();
            // Subscribed once per window, so the locator's cleanup runs whenever this window
            // starts closing.
            this.Closing += (s, e) => ViewModelLocator.Cleanup();
        }

        // key shortcuts
        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement;

            // This compares the exact runtime type, so a control derived from TextBox does not
            // count as a text box here and still gets the shortcuts.
            if (focusedElement.GetType() != typeof(System.Windows.Controls.TextBox)) // don't trigger shortcuts while typing in a textbox
            {
                // Each listed key sets e.Handled in the preview stage, so focused controls never
                // receive it. Keys not listed fall to default and pass through unchanged.
                switch (e.Key)
                {
                    // Play / pause
                    case Key.NumPad0:
                        // If playing and not paused, this runs the Play button's command. If
                        // playing and paused, it runs the Stop button's command. If not playing,
                        // it runs nothing but still marks the key as handled.
                        MainViewModel mvmZero = (MainViewModel)DataContext;
                        if (mvmZero.IsPlaying && !mvmZero.IsPaused)
                        {
                            PlayButton.Command.Execute(null);
                        }
                        else if (mvmZero.IsPlaying )
                        {
                            StopButton.Command.Execute(null);
                        }

                        e.Handled = true;
                        break;

                    // Stop
                    case Key.Space:
                        // Space and Decimal both run the Stop button's command, so the two keys
                        // act the same.
                        StopButton.Command.Execute(null);
                        e.Handled = true;
                        break;

                    case Key.Decimal:
                        StopButton.Command.Execute(null);
                        e.Handled = true;
                        break;
                    
                    // Start playback
                    case Key.Return:
                        // Return runs the Play button's command whatever the current playback
                        // state is.
                        PlayButton.Command.Execute(null);
                        e.Handled = true;
                        break;

                    // Set cut marker
                    case Key.C:
                        // The marker keys call view model commands directly instead of going
                        // through buttons on the window.
                        MainViewModel mvmC = (MainViewModel)DataContext;
                        mvmC.SetCutCommand.Execute(null);
                        e.Handled = true;
                        break;

                    // Set left marker
                    case Key.L:
                        MainViewModel mvmL = (MainViewModel)DataContext;
                        mvmL.SetLeftMarkerCommand.Execute(null);
                        e.Handled = true;
                        break;
                    
                    // Set right marker
                    case Key.R:
                        MainViewModel mvmR = (MainViewModel)DataContext;
                        mvmR.SetRightMarkerCommand.Execute(null);
                        e.Handled = true;
                        break;

                    // Press 1 key
                    case Key.D1:
                        // D1 and NumPad1 both jump to the left marker, and D2 and NumPad2 both
                        // jump to the cut marker, so the top-row and numpad digits behave the
                        // same.
                        MainViewModel mvmD1 = (MainViewModel)DataContext;
                        mvmD1.GoToLeftMarkerCommand.Execute(null);
                        e.Handled = true;
                        break;

                    // Press numpad 1 key
                    case Key.NumPad1:
                        MainViewModel mvmNum1 = (MainViewModel)DataContext;
                        mvmNum1.GoToLeftMarkerCommand.Execute(null);
                        e.Handled = true;
                        break;

                    // Press 2 key
                    case Key.D2:
                        MainViewModel mvmD2 = (MainViewModel)DataContext;
                        mvmD2.GoToCutCommand.Execute(null);
                        e.Handled = true;
                        break;

                    // Press numpad 2 key
                    case Key.NumPad2:
                        MainViewModel mvmNum2 = (MainViewModel)DataContext;
                        mvmNum2.GoToCutCommand.Execute(null);
                        e.Handled = true;
                        break;
                    default:
                        break;
                }

            }
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // cleanup ASIO drivers etc
            ((MainViewModel)DataContext).Cleanup();
        }

        /// <summary>
        /// A double click anywhere on the list plays the view model's current selection, not
        /// necessarily the item under the pointer.
        /// </summary>
        private void ListBox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            ((MainViewModel)DataContext).PlaySelectedSong();
        }

        #region Drag and Drop
        // on Drag into main box -> new song or open playlist
        private void Grid_Drop_1(object sender, DragEventArgs e)
        {
            // Unlike the playlist drop, this handler never sets e.Handled.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // Only the first dropped file is used; the rest are ignored. The extension check
                // is case-sensitive, so "a.mp3" opens but "A.MP3" does not.
                string ext = System.IO.Path.GetExtension(files[0]);

                if (ext == ".mt16" || 
                    ext == ".mp3" ||
                    ext == ".flac" ||
                    ext == ".ogg" ||
                    ext == ".wav" ||
                    ext == ".wma")
                {
                    ((MainViewModel)DataContext).OpenWmp(files[0]);
                }
            }
        }

        // on Drag into playlist box -> add song to playlist
        private void ListBox_Drop_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // The drop data is read only when it holds file paths; other drag content is
                // ignored.
                MainViewModel mvm = (MainViewModel)DataContext;

                var files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // create new playlist if currently no playlist is playing back
                if (mvm.PlayingPlaylist == null)
                {
                    // The playlist is created first so that HandleAddSongToPlaylist has a target
                    // when nothing is playing yet.
                    mvm.NewPlaylistCommand.Execute(null);
                }

                // add songs one by one
                foreach (var item in files)
                {
                    // only allow multitrack files
                    string ext = System.IO.Path.GetExtension(item);

                    // Unsupported files are skipped silently while the rest keep their order. For
                    // example, dropping a.mp3, b.txt and c.wav adds a.mp3 and then c.wav.
                    if (ext == ".mt16" ||
                        ext == ".mp3" ||
                        ext == ".flac" ||
                        ext == ".ogg" ||
                        ext == ".wav" ||
                        ext == ".wma")
                    {
                        mvm.HandleAddSongToPlaylist(item);
                    }
                }

                // Marked handled so the drop does not go on to drop handlers on parent elements.
                e.Handled = true;
            }
        }
        #endregion

        // open file via command line parameter if exists
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // ActivationArguments is null unless the app domain was started with activation
                // data, and then no file is opened.
                if (System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null)
                {
                    String[] activationData = System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
                    foreach (string file in activationData)
                    {
                        if (file != null)
                        {
                            // Each entry is parsed as a URI, and LocalPath turns it into a file
                            // path. A string that cannot be parsed throws into the catch below,
                            // which also skips every later entry.
                            Uri fileUri = new Uri(file);
                            string filename = fileUri.LocalPath;

                            string ext = System.IO.Path.GetExtension(filename);

                            // The match is case-sensitive. Audio files and .mt16 files go to
                            // OpenWmp, and .opl goes to DoOpenPlaylist with true. When there are
                            // several entries, each one is opened in turn.
                            switch (ext)
                            {
                                case ".mp3":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;

                                case ".ogg":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;

                                case ".wav":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;

                                case ".flac":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;

                                case ".mt16":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;
                                
                                case ".wma":
                                    ((MainViewModel)DataContext).OpenWmp(filename);
                                    break;

                                case ".opl":
                                    ((MainViewModel)DataContext).DoOpenPlaylist(filename, true);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // invalid activation arguments are ignored
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press in the window first collapses the playlist menu.
            PlaylistMenuExpander.IsExpanded = false;

            // Only buttons tagged "PlaylistMenuButton" have their command run here, so clicking a
            // menu entry still runs its command even though the menu has just collapsed.
            if (e.Source as Visual is Button)
            {
                Button button = e.Source as Button;

                if (button.Tag != null && button.Tag as string == "PlaylistMenuButton")
                {
                    button.Command.Execute(null);
                }
            }
        }

        // toggle expander
        private void InfosBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the info border toggles the expander open or closed.
            InfosExpander.IsExpanded = !InfosExpander.IsExpanded;
        }
    }
}
