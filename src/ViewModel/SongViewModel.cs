/*
 * Wraps a Song for binding, building a ChannelViewModel for each model channel in both
 * collections. Metadata is passed through read-only, while Beginning, Ending and Loop first push
 * their new value to every channel's FMOD channel and then store it in the model. Length and ID
 * tags come from the first channel's FMOD sound, so that sound must be loaded before DurationMs,
 * Ending or RaiseInfosChanged is used. ValidateChannels writes the channel models back into the
 * Song, and Cleanup releases the sounds and stops the channels.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using MultitrackPlayer.Model;
using System.Collections.ObjectModel;
using MultitrackPlayer.Helpers;
using FMOD;
using System.IO;
using System.Runtime.InteropServices;
using Channel = MultitrackPlayer.Model.Channel;

namespace MultitrackPlayer.ViewModel
{
    // Basically, it is a viewmodel of the song model class, except that it contains a collection of channelviewmodels instead of channelmodels
    public class SongViewModel : ViewModelBase
    {
        #region Attributes
        private Song song;
        private TimeSpan duration;
        /// <summary>
        /// A value of 0 means the length has not been read yet.
        /// </summary>
        private uint durationMs;

        private ObservableCollection<ChannelViewModel> channels;
        private ObservableCollection<ChannelViewModel> clicDecChannels;

        private bool isPlaying;
        private int playlistOrder;

        /// <summary>
        /// True only for songs whose source file has one of the plain audio extensions.
        /// </summary>
        private bool isFormatExotic;
        
        #endregion
        #region Constructors

        public SongViewModel(Song song)
        {
            this.song = song;
            this.channels = new ObservableCollection<ChannelViewModel>();
            this.clicDecChannels = new ObservableCollection<ChannelViewModel>();

            // For each channel in the song model
            foreach (Channel ch in song.Channels)
            {
                // Create channelviewmodels for the songviewmodel channel collection
                
                channels.Add(new ChannelViewModel(ch));
            }

            foreach(Channel ch in song.ClicDecChannels)
            {
                clicDecChannels.Add(new ChannelViewModel(ch));
            }

            // Determine if audio file isn't supported by multitrack player
            string ext = Path.GetExtension(song.WMPPath);
            // The comparison is case-sensitive, so ".MP3" is treated as a package.
            if(ext == ".mp3" || ext == ".flac" || ext == ".ogg" || ext == ".wav" || ext == ".wma")
            {
                this.isFormatExotic = true;
            }
            else
            {
                this.isFormatExotic = false;
            }

        }
        #endregion
        /// <summary>
        /// Reads the ARTIST and TITLE tags from the first channel's sound and converts them as ANSI
        /// strings. When the title is empty it falls back to the file name of WmpPath, extension
        /// included, and the first channel's name gets the same "000" prefix that XmlHelper uses.
        /// </summary>
        private void SetArtistAndTitleFromIDTags()
        {
            TAG artistTag = new TAG();
            this.Channels[0].FMODSound.getTag("ARTIST", 0, ref artistTag);
            Song.Artist = Marshal.PtrToStringAnsi(artistTag.data);

            TAG titleTag = new TAG();
            this.Channels[0].FMODSound.getTag("TITLE", 0, ref titleTag);
            string title = Marshal.PtrToStringAnsi(titleTag.data);
            if(string.IsNullOrEmpty(title))
            {
                // No title tag was found, so we take the name from the filepath
                title = Path.GetFileName(this.WmpPath);
            }
            Song.Title = title;
            Channels[0].Name = "000" + title;

        }
        //Here, we create a Song viewmodel property for each property in the song model
        // Say, we add a new song property to the model : we should also create an associated viewmodel property for the song viewmodel !
        #region Song properties

        public Song Song
        {
            get{
                return this.song;
            }
        }

        public bool IsFormatExotic
        {
            get{
                return isFormatExotic;
            }
        }

        public TimeSpan Duration
        {
            get{
                return duration;
            }
        }

        public uint DurationMs
        {
            get{
                // The length is fetched on first use and cached, and Duration is refreshed and
                // announced at the same time. For example, 215000 ms becomes 00:03:35. Until then
                // Duration stays zero, and a sound of length 0 is queried again on every read.
                if (durationMs == 0) {

                    Channels[0].FMODSound.getLength(ref durationMs, TIMEUNIT.MS);
                    duration = TimeSpan.FromMilliseconds(durationMs);
                    RaisePropertyChanged("Duration");

                }
                return durationMs;
            }
        }
        
        public int NBChannels
        {
            get{
                return Channels.Count;
            }
        }

        public string Artist
        {
            get
            {
                return song.Artist;
            }
        }

        public string Title
        {
            get
            {
                return song.Title;
            }
        }

        public string OriginalArtist
        {
            get
            {
                return song.OriginalArtist;
            }
        }

        public string Tempo
        {
            get
            {
                return song.Tempo;
            }
        }

        public string Key
        {
            get
            {
                return song.Key;
            }
        }

        public string Arrangements
        {
            get
            {
                return song.Arrangements;
            }
        }        

        public string Production
        {
            get
            {
                return song.Production;
            }
        }

        public string Participants
        {
            get
            {
                return song.Participants;
            }
        }

        public string Assignees
        {
            get
            {
                return song.Assignees;
            }
        }

        public string Compression
        {
            get
            {
                return song.Compression;
            }
        }

        public string ExtraInfos
        {
            get
            {
                return song.ExtraInfos;
            }
        }

        public string ISRC
        {
            get
            {
                return song.ISRC;
            }
        }

        // Cut point is where all songs start playing
        public uint Cut
        {
            get
            {
                return song.Cut;
            }
            set
            {
                song.Cut = value;
                RaisePropertyChanged("Cut");
            }
        }

        public uint Beginning
        {
            get
            {
                return song.Beginning;
            }
            set
            {
                // You cannot refresh beginning until ending is less than beginning
                if (value < Ending)
                {
                    // Refresh loop points for all channels
                    foreach (ChannelViewModel ch in Channels)
                    {
                        // Channels are updated before the model, so the model never holds a
                        // beginning that the channels have not received.
                        ch.FMODChannel.setLoopPoints(value,TIMEUNIT.MS, Ending, TIMEUNIT.MS);
                    }

                    // Refresh loop points for all clicdec channels
                    foreach (ChannelViewModel ch in ClicDecChannels)
                    {
                        ch.FMODChannel.setLoopPoints(value, TIMEUNIT.MS, Ending, TIMEUNIT.MS);
                    }


                    song.Beginning = value;
                    RaisePropertyChanged("Beginning");
                }
            }
        }

        public uint Ending
        {
            get
            {
                if (song.Ending == 0)
                {
                    return DurationMs;
                }
                else
                {
                    return song.Ending;
                }
            }
            set
            {
                // You cannot refresh ending until it is more than beginning
                if (value > Beginning || value == 0)
                {

                    if (value == 0)
                    {
                        // Ending at 0 means using the channel duration
                        value = DurationMs;
                    }

                     // Refresh loop points for all channels
                    foreach (ChannelViewModel ch in Channels)
                    {
                        ch.FMODChannel.setLoopPoints(Beginning, TIMEUNIT.MS, value, TIMEUNIT.MS);
                    }

                    // Refresh loop points for all clicdec channels
                    foreach (ChannelViewModel ch in ClicDecChannels)
                    {
                        ch.FMODChannel.setLoopPoints(Beginning, TIMEUNIT.MS, value, TIMEUNIT.MS);
                    }

                    song.Ending = value;
                    RaisePropertyChanged("Ending");
                }
            }
        }

        public bool Loop
        {
            get
            {
                return song.Loop;
            }
            set
            {
                int loopcount = 0;
                if (value)
                {
                    // An FMOD loop count of -1 loops forever and 0 plays once.
                    loopcount = -1;
                }

                // Refresh loop count on all songs
                foreach (ChannelViewModel ch in Channels)
                {
                    ch.FMODChannel.setLoopCount(loopcount);
                }

                // Refresh loop count on all clicdec songs
                foreach (ChannelViewModel ch in ClicDecChannels)
                {
                    ch.FMODChannel.setLoopCount(loopcount);
                }

                song.Loop = value;
                RaisePropertyChanged("Loop");
            }
        }

        #endregion
        #region Channels

        public ObservableCollection<ChannelViewModel> Channels
        {
            get
            {
                return channels;
            }
        }

        public ObservableCollection<ChannelViewModel> ClicDecChannels
        {
            get
            {
                return clicDecChannels;
            }
        }

        #endregion
        /// <summary>
        /// Each sound is released only when present, but FMODChannel is used without a null check,
        /// so every channel in both collections must have one when this runs.
        /// </summary>
        public override void Cleanup()
        {
            // Unload fmod stream of each channel
            foreach (ChannelViewModel ch in Channels)
            {
                if (ch.FMODSound != null)
                {
                    ch.FMODSound.release();
                }
                ch.FMODChannel.stop();
            }

            // Cleanup clicdec songs
            foreach (ChannelViewModel ch in ClicDecChannels)
            {
                if (ch.FMODSound != null)
                {
                    ch.FMODSound.release();
                }
                ch.FMODChannel.stop();
            }
        }

        /// <summary>
        /// Stored in the model, unlike PlaylistOrder, which exists only in this view model.
        /// </summary>
        public int PlaylistID
        {
            get
            {
                return Song.PlaylistID;
            }
            set
            {
                Song.PlaylistID = value;
            }
        }

        public int PlaylistOrder
        {
            get
            {
                return playlistOrder;
            }
            set
            {
                this.playlistOrder = value;
                RaisePropertyChanged("PlaylistOrder");
                // OrderDisplay is derived from PlaylistOrder, so it is announced as well.
                RaisePropertyChanged("OrderDisplay");
            }
        }

        public string OrderDisplay
        {
            get
            {
                // Converts the order to a 1-based number padded to two digits: order 0 shows "01",
                // 9 shows "10" and 99 shows "100".
                int ord = PlaylistOrder + 1;
                string displaystring = ord.ToString();
                if (ord < 10)
                {
                    displaystring = "0" + displaystring;
                }
                return displaystring;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                isPlaying = value;
                RaisePropertyChanged("IsPlaying");
            }
        }

        public bool DisplayExportWarningMessage
        {
            get
            {
                // Returns true as soon as any channel reports HasMoreOutputsThan1And2, and false
                // when there are no channels.
                foreach (ChannelViewModel ch in this.Channels)
                {
                    if (ch.HasMoreOutputsThan1And2)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string WmpPath
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds both model collections from the view models' Channel objects, so additions,
        /// removals and reordering in the view collections carry over to the Song.
        /// </summary>
        public void ValidateChannels()
        {
            // Validate channel models collection
            song.Channels = new System.Collections.ObjectModel.Collection<MultitrackPlayer.Model.Channel>();
            foreach (ChannelViewModel ch in Channels)
            {
                song.Channels.Add(ch.Channel);
            }

            // Validate clicdec channel models collection
            song.ClicDecChannels = new System.Collections.ObjectModel.Collection<MultitrackPlayer.Model.Channel>();
            foreach (ChannelViewModel ch in ClicDecChannels)
            {
                song.ClicDecChannels.Add(ch.Channel);
            }
        }

        /// <summary>
        /// Beginning is checked against the current Ending before Ending changes. With Beginning
        /// 10000, Ending 20000 and defaults of 30000 and 40000, the new Beginning is rejected
        /// because 30000 is not below 20000; Ending then becomes 40000, and the Beginning stays at
        /// 10000.
        /// </summary>
        public void ResetDefaults()
        {
            Beginning = Song.DefaultBeginning;
            Ending = Song.DefaultEnding;
            Loop = Song.DefaultLoop;
        }

        /// <summary>
        /// Runs in the same order as ResetDefaults, so the same rejection of a beginning beyond the
        /// current ending applies here.
        /// </summary>
        public void ResetLast(Song lastSong)
        {
            Beginning = lastSong.Beginning;
            Ending = lastSong.Ending;
            Loop = lastSong.Loop;
        }
        

        public void RaiseDurationsChanged()
        {
            // Bindings that re-read DurationMs trigger its lazy length lookup, which also
            // refreshes Duration.
            RaisePropertyChanged("DurationMs");
            RaisePropertyChanged("Duration");
        }

        public void RaiseInfosChanged()
        {
            // Songs loaded straight from an audio file take their artist and title from the ID
            // tags before the notifications go out.
            if (IsFormatExotic)
            {
                SetArtistAndTitleFromIDTags();
            }
            RaisePropertyChanged("Artist");
            RaisePropertyChanged("Title");
            
        }

    }
}
