using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using MultitrackPlayer.Model;
using System.IO;
using FMOD;
using System.Windows;

namespace MultitrackPlayer.ViewModel
{
    // Basically, it is a viewmodel of the playlist model class, except that it contains a collection of songviewmodels instead of songmodels
    public class PlaylistViewModel : ViewModelBase
    {

        #region Constructors

        // We need a constructor from a model, because we should be able to know from the model how to create the viewmodel instances
        public PlaylistViewModel(Playlist model)
        {
            // Every file gets its own extraction folder, named after its playlist order. If the
            // user cancels on an unreadable file, everything loaded so far is dropped.
            this.Playlist = model;
            this.Songs = new ObservableCollection<SongViewModel>();
            int playlistOrder = 0;
            bool songLoadingCanceled = false;

            foreach(string file in model.WMPFiles)
            {
                // The order only advances when a song is added. For files A, B, C with B
                // unreadable, A gets 0 and C gets 1, and C reuses the folder created for B.
                if (Songs.Count > 0)
                {
                    // Get next playlist id (max of old playlist ids plus one)
                    playlistOrder = Songs.Max(song => song.PlaylistID) + 1;
                }

                
                // The trailing separator is required because XmlHelper appends "config.xml"
                // directly to this path.
                string destdir = App.AppDataPlaylistFolder + "\\" + playlistOrder.ToString() + "\\";
                // Create directory for song playlist
                Directory.CreateDirectory(destdir);

                // Get song model from wmpfile (which is a .wdp or a regular music file)
                Song sModel;
                try
                {
                    sModel = XmlHelper.GetSongFromWMPFile(file, destdir);
                }
                catch (Exception)
                {
                    // A corrupt package is reported as not accessible, like a missing file.
                    sModel = null;
                }

                if (sModel == null)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("Oups... le fichier "+file+ " n'est pas accessible", "Impossible de charger le fichier", System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    // OK skips this file and loading goes on; Cancel stops the whole load.
                    if (messageBoxResult.Equals(MessageBoxResult.Cancel))
                    {
                        // Cancel loading selected songs
                        songLoadingCanceled = true;
                        break;
                    }
                }
                else
                {
                    sModel.PlaylistID = playlistOrder;

                    // Create songviewmodel from song model  

                    SongViewModel song = new SongViewModel(sModel);
                    song.PlaylistOrder = playlistOrder;
                    song.WmpPath = file;

                    // Add song to collection
                    this.Songs.Add(song);
                }
                
            }

            if (songLoadingCanceled)
            {
                // Empty loaded songs
                this.Songs.Clear();
            }
            

        }

        /// <summary>
        /// Creates an empty playlist with no songs.
        /// </summary>
        public PlaylistViewModel()
        {
            this.Playlist = new Playlist();
            this.Songs = new ObservableCollection<SongViewModel>();
        }

        #endregion
        #region Properties

        public Playlist Playlist
        {
            get;
            private set;
        }

        public ObservableCollection<SongViewModel> Songs{
            get;
            private set;
        }

        public string Name
        {
            get{
                return this.Playlist.Name;
            }
            set{
                this.Playlist.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string FilePath
        {
            get;
            set;
        }

        public TimeSpan TotalDuration
        {
            get
            {
                // A song adds zero until its DurationMs has been read once, because that read
                // fills Duration.
                TimeSpan totalDur = new TimeSpan(0, 0, 0);
                foreach (SongViewModel song in Songs)
                {
                    totalDur += song.Duration;
                }
                return totalDur;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns 0 for an empty playlist, otherwise the highest ID plus one. Gaps are not reused:
        /// IDs 0 and 3 give 4.
        /// </summary>
        public int GetNextSongID()
        {
            int songID = 0;

            if (Songs.Count > 0)
            {
                // Get next playlist id (max of old playlist ids plus one)
                songID = Songs.Max(s => s.PlaylistID) + 1;
            }

            return songID;
        }

        /// <summary>
        /// Same rule applied to PlaylistOrder: 0 when empty, otherwise the highest order plus one.
        /// </summary>
        public int GetNextSongOrder()
        {
            int songOrder = 0;

            if (Songs.Count > 0)
            {
                // Get next playlist order (max of old playlist orders plus one)
                songOrder = Songs.Max(s => s.PlaylistOrder) + 1;
            }

            return songOrder;
        }

        /// <summary>
        /// Rebuilds the model's file list from the current song order, so saving reflects any
        /// reordering.
        /// </summary>
        public void UpdateFileList()
        {
            // Empty collection
            Playlist.WMPFiles.Clear();

            // Refill collection
            foreach (SongViewModel song in Songs)
            {
                Playlist.WMPFiles.Add(song.Song.WMPPath);
            }
        }

        /// <summary>
        /// With a null playingSong every song is cleaned up. Otherwise every song except the one
        /// equal to playingSong is cleaned up.
        /// </summary>
        public void SafeCleanup(SongViewModel playingSong)
        {
            // Dispose all unused sounds, but keep the playing sound
            foreach (SongViewModel song in Songs)
            {
                // If song is not null and song is not playing 
                if (playingSong == null || !song.Equals(playingSong))
                {
                    // Dispose song
                    song.Cleanup();
                }
            }
            
        }

        public void Cleanup()
        {
            // Dispose collection of songs
            foreach (SongViewModel song in Songs)
            {
                song.Cleanup();
            }
        }

        

        #endregion

    }
}
