/*
 * Runs a multitrack player on FMOD: song packages are extracted into app data folders, each track
 * gets its own FMOD sound and channel, and a UI-thread DispatcherTimer polls the first channel
 * every 10 ms for state, position and vu meters. Seeking goes through the TimePlayedMs setter,
 * which moves track and click/cue channels together, while play and pause act on the master
 * channel group. Playlists order songs by PlaylistOrder, and the first channel's END callback can
 * load the next one. WAV export swaps the shared FMOD system for a WAV writer, renders from the
 * left to the right marker, then restores the device, the song and its mix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FMOD;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using Ionic.Zip;
using Ionic.Zlib;
using Microsoft.Win32;
using MultitrackPlayer.Helpers;
using MultitrackPlayer.Messages;
using MultitrackPlayer.Model;
using MultitrackPlayer.View;
using Song = MultitrackPlayer.Model.Song;
using Timer = System.Timers.Timer;

namespace MultitrackPlayer.ViewModel
{
    /// <summary>
    /// Holds the one FMOD system of the application together with all transport, file, playlist and
    /// export state. Most members expect Song to be loaded and its channels to have been created
    /// through LoadSong.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region FMOD
        /// <summary>
        /// The one FMOD system in use. It is replaced rather than reused: InitAutodetect and
        /// InitExportWAV first release it through Cleanup and then create a new one, so every sound
        /// has to be created again afterwards, which LoadSong does.
        /// </summary>
        FMOD.System system = null;
        /// <summary>
        /// Last FMOD result, shared by every call site and checked by ERRCHECK; a value other than
        /// OK ends the application.
        /// </summary>
        FMOD.RESULT result;
        /// <summary>
        /// Delegate for the END callback that DoPlay installs on the first track channel. It is
        /// kept in a field so the delegate handed to native code stays referenced for as long as
        /// this view model lives.
        /// </summary>
        private CHANNEL_CALLBACK channelCallBack;
        #endregion FMOD

        #region export
        /// <summary>
        /// Destination picked in the export save dialog; HandleExportingEndCallBack writes the
        /// processed WAV to this path.
        /// </summary>
        private String exportFileName;
        /// <summary>
        /// True from the start of export playback until HandleExportingEndCallBack clears it.
        /// timer_Tick, EndCallBackCustom and DoCancelWAVExport all branch on it.
        /// </summary>
        private Boolean exporting;
        private ExportDialog exportDialog;
        /// <summary>
        /// Path of the playlist that was open when the export began, or null. After the export the
        /// playlist is reopened from here and the exported song is found in it again.
        /// </summary>
        private String exportPlaylistPath;
        /// <summary>
        /// Package path of the song being exported. It is taken before LoadSong switches
        /// Song.WmpPath to the temporary copy, so the original can be loaded again afterwards.
        /// </summary>
        private String exportOriginalFilePath;
        /// <summary>
        /// Clone of the song model taken before the export. It is applied with ResetLast once the
        /// original is reloaded, so the song gets back the mix settings it had when the export
        /// started.
        /// </summary>
        private Song exportLastSong;
        #endregion export

        #region constructor
        /// <summary>
        /// Order matters here. The driver list is read from a throwaway FMOD system,
        /// SelectedDriverIndex is set from the saved name, and only then does InitAutodetect
        /// release that system and initialise a new one on the chosen driver. The timer is enabled
        /// before any song exists; until a song with channels is loaded, timer_Tick only calls
        /// system.update.
        /// </summary>
        public MainViewModel()
        {
            IsMainWindowEnabled = true;

            // UI refresh timer
            timer.IsEnabled = true;
            // 10 ms between ticks. Each tick polls the cursor and the vu meters and pumps FMOD
            // through system.update, which is also where FMOD fires its callbacks.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            timer.Tick += new EventHandler(timer_Tick);

            // list the available drivers
            result = FMOD.Factory.System_Create(ref system);
            ERRCHECK(result);
            int numDrivers = 0;
            system.getNumDrivers(ref numDrivers);
            availableDrivers = new ObservableCollection<String>();
            for (int i = 0; i < numDrivers; i++)
            {
                // Buffer of 256 characters; its Capacity is passed as the maximum length FMOD may
                // write for the name.
                StringBuilder driverName = new StringBuilder(256);
                FMOD.GUID driverGuid = new FMOD.GUID();
                system.getDriverInfo(i, driverName, driverName.Capacity, ref driverGuid);
                availableDrivers.Add(driverName.ToString());
            }

            // restore the saved driver
            NoDriver = numDrivers == 0;
            // The saved name wins unless it is the literal "default", in which case the first
            // listed driver is used. With no drivers at all, driver is null.
            String driver = availableDrivers.FirstOrDefault();
            if (Properties.Settings.Default.DriverName != "default")
            {
                driver = Properties.Settings.Default.DriverName;
            }
            // A name that is not in the list gives IndexOf -1 and falls back to index 0; index 0
            // itself also lands in the else branch, with the same result. Example: drivers [A, B],
            // saved B gives 1, saved C gives 0.
            if (availableDrivers.IndexOf(driver) > 0)
            {
                this.SelectedDriverIndex = availableDrivers.IndexOf(driver);
            }
            else
            {
                this.SelectedDriverIndex = 0;
            }

            // Needs SelectedDriverIndex to be set already. Through Cleanup this also deletes the
            // extracted files left in the standalone and playlist app data folders.
            InitAutodetect();

            channelCallBack = new CHANNEL_CALLBACK(EndCallback);
        }
        #endregion constructor

        #region properties
        public String EnteredSerialKey { get; set; }
        public bool NoDriver { get; set; }

        public String BackgroundPath
        {
            get
            {
                // A new ActivationHelper validates the saved key on every read, so the value only
                // changes when a binding reads it again; InitSerialKey raises BackgroundPath and
                // FreePro for that reason.
                return new ActivationHelper().ValidateSavedSerialKey() ? proBackgroundPath : normalBackgroundPath;
            }
        }

        public String FreePro
        {
            get
            {
                return new ActivationHelper().ValidateSavedSerialKey() ? "PRO" : "gratuite";
            }
        }

        private MasterChannelViewModel masterChannel;

        /// <summary>
        /// Set by DoPlay once channels exist and cleared by LoadSong and DoStop. timer_Tick reads
        /// FMOD channel state only while it is true.
        /// </summary>
        private Boolean channelsCreated = false;

        /// <summary>
        /// Shared by DoOpenPlaylist, HandleAddSongToPlaylist, LoadSong and zipFile_ExtractProgress.
        /// Each of them replaces it, so the dialog that gets closed is the one shown last.
        /// </summary>
        private LoadingDialog loadingDialog;

        /// <summary>
        /// Snapshot taken by DoResetDefault; a non-null value means the bypass can bring back the
        /// earlier mix. DoResetLast clears it, so each reset allows one restore.
        /// </summary>
        private Song lastSong = null;

        private bool isMainWindowEnabled;
        public bool IsMainWindowEnabled
        {
            get { return isMainWindowEnabled; }
            set
            {
                isMainWindowEnabled = value;
                RaisePropertyChanged("IsMainWindowEnabled");
            }
        }

        private String playlistsConfigFilePath = App.AppDataFolder + "playlists.xml";
        private String normalBackgroundPath = "Images/FOND-LOGICIEL.png";
        private String proBackgroundPath = "Images/FOND-LOGICIEL---pro.png";

        public String WMPPath
        {
            get
            {
                return Song.WmpPath;
            }
        }

        public MasterChannelViewModel MasterChannel
        {
            get
            {
                return this.masterChannel;
            }
            set
            {
                this.masterChannel = value;
                RaisePropertyChanged("MasterChannel");
            }
        }

        private SongViewModel song;
        public SongViewModel Song
        {
            get
            {
                return this.song;
            }
            set
            {
                this.song = value;
                RaisePropertyChanged("Song");
                // WMPPath reads Song.WmpPath, so it has to be refreshed whenever Song changes.
                RaisePropertyChanged("WMPPath");
            }
        }

        private Boolean isPlaying = false;
        /// <summary>
        /// Mirrors FMOD: timer_Tick sets it from the first track channel's isPlaying, and DoStop
        /// clears it. DoPlay uses it to choose between unpausing the existing channels and starting
        /// new ones.
        /// </summary>
        public Boolean IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
            set
            {
                this.isPlaying = value;
                RaisePropertyChanged("IsPlaying");
                RaisePropertyChanged("DisplayPause");
            }
        }

        /// <summary>
        /// Set by timer_Tick from the master group's paused state. DoPause only pauses FMOD; this
        /// flag follows on the next tick.
        /// </summary>
        private Boolean isPaused = false;
        public Boolean IsPaused
        {
            get
            {
                return this.isPaused;
            }
            set
            {
                this.isPaused = value;
                RaisePropertyChanged("IsPaused");
                RaisePropertyChanged("DisplayPause");
            }
        }


        /// <summary>
        /// affiche le bouton pause si la piste est en lecture, play s'il y a mise en pause ou si la piste est en stop
        /// </summary>
        public bool DisplayPause
        {
            get
            {
                return IsPaused || !IsPlaying;
            }
        }

        /// <summary>
        /// affiche le bouton bypass + pastille si restauration des réglages de mixage possible
        /// </summary>
        public bool DisplayBypass
        {
            get
            {
                return CanResetLast();
            }
        }

        public Boolean IsSoloEnabled
        {
            get
            {
                // Only Song.Channels are searched for a solo; ClicDecChannels are not consulted.
                // Song must be set.
                ChannelViewModel isSolo = Song.Channels.FirstOrDefault(channel => channel.Solo);
                if (isSolo != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// This value will be used for UI display and for any direct control of the first FMOD channel
        /// </summary>
        private uint timePlayedMs;
        /// <summary>
        /// Setting this property seeks: every track channel and click/cue channel moves to the same
        /// millisecond, so they stay aligned. timer_Tick writes the backing field instead, so
        /// polling never seeks. A target at or past Song.Ending turns Loop off and briefly widens
        /// each channel's loop window to DurationMs, then restores it to Beginning..Ending.
        /// Example: Beginning 0, Ending 180000, DurationMs 200000, set 190000: setPosition runs
        /// inside 0..200000, and the window returns to 0..180000.
        /// </summary>
        public uint TimePlayedMs
        {
            get
            {
                return timePlayedMs;
            }
            set
            {
                bool specialLoopPoints = false;
                if (value >= (Song.Ending))
                {
                    specialLoopPoints = true;
                    // reset loop IsChecked when reaching song end
                    if (Song.Loop)
                    {
                        Song.Loop = false;
                    }
                }
                timePlayedMs = value;
                
                TimePlayed = TimeSpan.FromMilliseconds(timePlayedMs);
                TimeLeft = Song.Duration.Subtract(TimePlayed);
                foreach (ChannelViewModel channel in Song.Channels)
                {
                    if (specialLoopPoints)
                    {
                        // set loop points beyond song end. Needed to set player time
                        channel.FMODChannel.setLoopPoints(Song.Beginning, TIMEUNIT.MS,
                                                     Song.DurationMs, TIMEUNIT.MS);
                        // reset loop count if enabled
                        if (Song.Loop)
                        {
                            channel.FMODChannel.setLoopCount(0);
                        }
                    }
                    // set position
                    result = channel.FMODChannel.setPosition(value, TIMEUNIT.MS);
                    // restore song loop points
                    if (specialLoopPoints)
                    {
                        channel.FMODChannel.setLoopPoints(Song.Beginning, TIMEUNIT.MS,
                                                     Song.Ending, TIMEUNIT.MS);
                    }
                }

                // The click/cue channels get the same treatment, so every output stays on one
                // timeline.
                foreach (ChannelViewModel channel in Song.ClicDecChannels)
                {
                    if (specialLoopPoints)
                    {
                        // set loop points beyond song end. Needed to set player time
                        channel.FMODChannel.setLoopPoints(Song.Beginning, TIMEUNIT.MS,
                                                     Song.DurationMs, TIMEUNIT.MS);
                        // reset loop count if enabled
                        if (Song.Loop)
                        {
                            channel.FMODChannel.setLoopCount(0);
                        }
                    }
                    // set position
                    result = channel.FMODChannel.setPosition(value, TIMEUNIT.MS);
                    // restore song loop points
                    if (specialLoopPoints)
                    {
                        channel.FMODChannel.setLoopPoints(Song.Beginning, TIMEUNIT.MS,
                                                     Song.Ending, TIMEUNIT.MS);
                    }
                }
                RaisePropertyChanged("TimePlayedMs");
            }
        }

        private TimeSpan timePlayed = TimeSpan.FromMilliseconds(0);
        public TimeSpan TimePlayed
        {
            get
            {
                return timePlayed;
            }
            set
            {
                timePlayed = value;
                RaisePropertyChanged("TimePlayed");
            }
        }

        private TimeSpan timeLeft = TimeSpan.FromMilliseconds(0);
        public TimeSpan TimeLeft
        {
            get
            {
                return timeLeft;
            }
            set
            {
                timeLeft = value;
                RaisePropertyChanged("TimeLeft");
            }
        }

        private SongViewModel selectedSong;
        public SongViewModel SelectedSong
        {
            get
            {
                return selectedSong;
            }
            set
            {
                selectedSong = value;
                RaisePropertyChanged("SelectedSong");
            }
        }

        private PlaylistViewModel playingPlaylist;
        public PlaylistViewModel PlayingPlaylist
        {
            get
            {
                return playingPlaylist;
            }
            set
            {
                playingPlaylist = value;
                RaisePropertyChanged("PlayingPlaylist");
            }
        }

        private Boolean autoPlay = false;
        public Boolean AutoPlay
        {
            get
            {
                return autoPlay;
            }
            set
            {
                autoPlay = value;
                RaisePropertyChanged("AutoPlay");
            }
        }

        public String AppVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        // helps for prevent autoplay a song if user puts a stop manually
        private bool preventAutoPlayFromStop = false;

        private ObservableCollection<String> availableDrivers;
        public ObservableCollection<String> AvailableDrivers
        {
            get { return availableDrivers; }
            
        }

        public int SelectedDriverIndex { get; set; }
        #endregion

        #region commands
        /// <summary>
        /// Each command below is created on the first read of its property and reused after that.
        /// When a second constructor argument is present, it is the CanExecute check that enables
        /// or disables the bound control.
        /// </summary>
        private RelayCommand playPauseButtonCommand;
        public RelayCommand PlayButtonCommand
        {
            get
            {
                if (playPauseButtonCommand == null)
                {
                    playPauseButtonCommand = new RelayCommand(DoPlay);
                }
                return playPauseButtonCommand;
            }
        }

        private RelayCommand pauseButtonCommand;
        public RelayCommand PauseButtonCommand
        {
            get
            {
                if (pauseButtonCommand == null)
                {
                    pauseButtonCommand = new RelayCommand(DoPause);
                }
                return pauseButtonCommand;
            }
        }

        private RelayCommand stopButtonCommand;
        public RelayCommand StopButtonCommand
        {
            get
            {
                if (stopButtonCommand == null)
                {
                    stopButtonCommand = new RelayCommand(DoStop);
                }
                return stopButtonCommand;
            }
        }


        // open a wmp
        private RelayCommand openButtonCommand;
        public RelayCommand OpenButtonCommand
        {
            get
            {
                if (openButtonCommand == null)
                {
                    openButtonCommand = new RelayCommand(DoOpen);
                }
                return openButtonCommand;
            }
        }

        // save a wmp
        private RelayCommand saveButtonCommand;
        public RelayCommand SaveButtonCommand
        {
            get
            {
                if (saveButtonCommand == null)
                {
                    // Save needs a song loaded from a .mt16 package (CanSave). Save As accepts any
                    // loaded song, because other formats are turned into a new package.
                    saveButtonCommand = new RelayCommand(DoSave, CanSave);
                }
                return saveButtonCommand;
            }
        }

        // save a wmp under
        private RelayCommand saveAsButtonCommand;
        public RelayCommand SaveAsButtonCommand
        {
            get
            {
                if (saveAsButtonCommand == null)
                {
                    saveAsButtonCommand = new RelayCommand(DoSaveAs, CanSaveAs);
                }
                return saveAsButtonCommand;
            }
        }

        // export mixage as WAV
        private RelayCommand exportWAVCommand;
        public RelayCommand ExportWAVCommand
        {
            get
            {
                if (exportWAVCommand == null)
                {
                    // Export, track extraction and the mix bypass reuse CanSave, so they are only
                    // available for .mt16 packages.
                    exportWAVCommand = new RelayCommand(DoExportWAV, CanSave);
                }
                return exportWAVCommand;
            }
        }

        private RelayCommand extractMP3Command;
        public RelayCommand ExtractMP3Command
        {
            get
            {
                if (extractMP3Command == null)
                {
                    extractMP3Command = new RelayCommand(DoExtractMP3, CanSave);
                }
                return extractMP3Command;
            }
        }

        private RelayCommand mixBypassButtonCommand;
        public RelayCommand MixBypassButtonCommand
        {
            get
            {
                if (mixBypassButtonCommand == null)
                {
                    mixBypassButtonCommand = new RelayCommand(BypassMix, CanSave);
                }
                return mixBypassButtonCommand;
            }
        }

        private RelayCommand loopButtonCommand;
        public RelayCommand LoopButtonCommand
        {
            get
            {
                if (loopButtonCommand == null)
                {
                    loopButtonCommand = new RelayCommand(DoSetLoop);
                }
                return loopButtonCommand;
            }
        }

        // left marker control
        private RelayCommand setLeftMarkerCommand;
        public RelayCommand SetLeftMarkerCommand
        {
            get
            {
                if (setLeftMarkerCommand == null)
                {
                    // The marker and cut commands only need a loaded song.
                    setLeftMarkerCommand = new RelayCommand(setLeftMarker, CanSaveAs);
                }
                return setLeftMarkerCommand;
            }
        }

        // right marker control
        private RelayCommand setRightMarkerCommand;
        public RelayCommand SetRightMarkerCommand
        {
            get
            {
                if (setRightMarkerCommand == null)
                {
                    setRightMarkerCommand = new RelayCommand(setRightMarker, CanSaveAs);
                }
                return setRightMarkerCommand;
            }
        }

        // cut marker control
        private RelayCommand setCutCommand;
        public RelayCommand SetCutCommand
        {
            get
            {
                if (setCutCommand == null)
                {
                    setCutCommand = new RelayCommand(DoSetCut, CanSaveAs);
                }
                return setCutCommand;
            }
        }

        // go to left marker
        private RelayCommand goToLeftMarkerCommand;
        public RelayCommand GoToLeftMarkerCommand
        {
            get
            {
                if (goToLeftMarkerCommand == null)
                {
                    goToLeftMarkerCommand = new RelayCommand(DoGoToLeftMarker, CanSaveAs);
                }
                return goToLeftMarkerCommand;
            }
        }

        // go to right marker
        private RelayCommand goToRightMarkerCommand;
        public RelayCommand GoToRightMarkerCommand
        {
            get
            {
                if (goToRightMarkerCommand == null)
                {
                    goToRightMarkerCommand = new RelayCommand(DoGoToRightMarker, CanSaveAs);
                }
                return goToRightMarkerCommand;
            }
        }

        // go to cut
        private RelayCommand goToCutCommand;
        public RelayCommand GoToCutCommand
        {
            get
            {
                if (goToCutCommand == null)
                {
                    goToCutCommand = new RelayCommand(DoGoToCut, CanSaveAs);
                }
                return goToCutCommand;
            }
        }

        // create playlist
        private RelayCommand newPlaylistCommand;
        public RelayCommand NewPlaylistCommand
        {
            get
            {
                if (newPlaylistCommand == null)
                {
                    newPlaylistCommand = new RelayCommand(DoAddPlaylist);
                }
                return newPlaylistCommand;
            }
        }

        // open element playlist
        private RelayCommand openPlaylistCommand;
        public RelayCommand OpenPlaylistCommand
        {
            get
            {
                if (openPlaylistCommand == null)
                {
                    openPlaylistCommand = new RelayCommand(OpenPlaylist);
                }
                return openPlaylistCommand;
            }
        }

        // save the playlist
        private RelayCommand savePlaylistCommand;
        public RelayCommand SavePlaylistCommand
        {
            get
            {
                if (savePlaylistCommand == null)
                {
                    // Saving, save-as, closing and adding songs all need an open playlist.
                    savePlaylistCommand = new RelayCommand(SavePlaylist, PlayingPlaylistIsNotNull);
                }
                return savePlaylistCommand;
            }
        }

        // save as the playlist
        private RelayCommand savePlaylistAsCommand;
        public RelayCommand SavePlaylistAsCommand
        {
            get
            {
                if (savePlaylistAsCommand == null)
                {
                    savePlaylistAsCommand = new RelayCommand(SavePlaylistAs, PlayingPlaylistIsNotNull);
                }
                return savePlaylistAsCommand;
            }
        }

        // close the playlist
        private RelayCommand closePlaylistCommand;
        public RelayCommand ClosePlaylistCommand
        {
            get
            {
                if (closePlaylistCommand == null)
                {
                    closePlaylistCommand = new RelayCommand(ClosePlaylist, PlayingPlaylistIsNotNull);
                }
                return closePlaylistCommand;
            }
        }

        // add a song to the playlist
        private RelayCommand addSongToPlaylist;
        public RelayCommand AddSongToPlaylistCommand
        {
            get
            {
                if (addSongToPlaylist == null)
                {
                    addSongToPlaylist = new RelayCommand(DoAddSongToPlaylist, PlayingPlaylistIsNotNull);
                }
                return addSongToPlaylist;
            }
        }

        // remove a song from the playlist
        private RelayCommand deleteSongFromPlaylist;
        public RelayCommand DeleteSongFromPlaylistCommand
        {
            get
            {
                if (deleteSongFromPlaylist == null)
                {
                    // Enabled by a selection alone; DoDeleteSongFromPlaylist also uses
                    // PlayingPlaylist.
                    deleteSongFromPlaylist = new RelayCommand(DoDeleteSongFromPlaylist, SelectedSongIsNotNull);
                }
                return deleteSongFromPlaylist;
            }
        }

        // set the song order up
        private RelayCommand setOrderUpCommand;
        public RelayCommand SetOrderUpCommand
        {
            get
            {
                if (setOrderUpCommand == null)
                {
                    setOrderUpCommand = new RelayCommand(SetOrderUp, CanSetOrderUp);
                }
                return setOrderUpCommand;
            }
        }

        // set the song order down
        private RelayCommand setOrderDownCommand;
        public RelayCommand SetOrderDownCommand
        {
            get
            {
                if (setOrderDownCommand == null)
                {
                    setOrderDownCommand = new RelayCommand(SetOrderDown, CanSetOrderDown);
                }
                return setOrderDownCommand;
            }
        }

        // play next song
        private RelayCommand nextSongCommand;
        public RelayCommand NextSongCommand
        {
            get
            {
                if (nextSongCommand == null)
                {
                    nextSongCommand = new RelayCommand(PlayNextSong, CanPlayNextSong);
                }
                return nextSongCommand;
            }
        }

        // play previous song
        private RelayCommand previousSongCommand;
        public RelayCommand PreviousSongCommand
        {
            get
            {
                if (previousSongCommand == null)
                {
                    previousSongCommand = new RelayCommand(PlayPreviousSong, CanPlayPreviousSong);
                }
                return previousSongCommand;
            }
        }

        //toogle autoPlay
        private RelayCommand toggleAutoPlayOnCommand;
        public RelayCommand ToggleAutoPlayOnCommand
        {
            get
            {
                if (toggleAutoPlayOnCommand == null)
                {
                    toggleAutoPlayOnCommand = new RelayCommand(ToggleAutoPlayOn);
                }
                return toggleAutoPlayOnCommand;
            }
        }

        private RelayCommand toggleAutoPlayOffCommand;
        public RelayCommand ToggleAutoPlayOffCommand
        {
            get
            {
                if (toggleAutoPlayOffCommand == null)
                {
                    toggleAutoPlayOffCommand = new RelayCommand(ToggleAutoPlayOff);
                }
                return toggleAutoPlayOffCommand;
            }
        }

        // cancel wav export
        private RelayCommand cancelWAVExport;
        public RelayCommand CancelWAVExport
        {
            get
            {
                if (cancelWAVExport == null)
                {
                    cancelWAVExport = new RelayCommand(DoCancelWAVExport);
                }
                return cancelWAVExport;
            }
        }

        // weblink aide
        private RelayCommand webLinkAideCommand;
        public RelayCommand WebLinkAideCommand
        {
            get
            {
                if (webLinkAideCommand == null)
                {
                    webLinkAideCommand = new RelayCommand(DoOpenWebLinkAide);
                }
                return webLinkAideCommand;
            }
        }

        // weblink forums
        private RelayCommand webLinkForumsCommand;
        public RelayCommand WebLinkForumsCommand
        {
            get
            {
                if (webLinkForumsCommand == null)
                {
                    webLinkForumsCommand = new RelayCommand(DoOpenWebLinkForums);
                }
                return webLinkForumsCommand;
            }
        }

        // weblink playbacks
        private RelayCommand webLinkPlaybacksCommand;
        public RelayCommand WebLinkPlaybacksCommand
        {
            get
            {
                if (webLinkPlaybacksCommand == null)
                {
                    webLinkPlaybacksCommand = new RelayCommand(DoOpenWebLinkPlaybacks);
                }
                return webLinkPlaybacksCommand;
            }
        }

        // quit
        private RelayCommand quitCommand;
        public RelayCommand QuitCommand
        {
            get
            {
                if (quitCommand == null)
                {
                    quitCommand = new RelayCommand(DoQuit);
                }
                return quitCommand;
            }
        }

        // propos
        private RelayCommand aProposCommand;
        public RelayCommand AProposCommand
        {
            get
            {
                if (aProposCommand == null)
                {
                    aProposCommand = new RelayCommand(DoAPropos);
                }
                return aProposCommand;
            }
        }

        // show options
        private RelayCommand showOptionsCommand;
        public RelayCommand ShowOptionsCommand
        {
            get
            {
                if (showOptionsCommand == null)
                {
                    showOptionsCommand = new RelayCommand(DoShowOptions);
                }
                return showOptionsCommand;
            }
        }

        // save driver selection
        private RelayCommand saveDriverSelectionCommand;
        public RelayCommand SaveDriverSelectionCommand
        {
            get
            {
                if (saveDriverSelectionCommand == null)
                {
                    saveDriverSelectionCommand = new RelayCommand(DoSaveDriverSelection);
                }
                return saveDriverSelectionCommand;
            }
        }

        // cancel driver selection
        private RelayCommand cancelDriverSelectionCommand;
        public RelayCommand CancelDriverSelectionCommand
        {
            get
            {
                if (cancelDriverSelectionCommand == null)
                {
                    cancelDriverSelectionCommand = new RelayCommand(DoCancelDriverSelection);
                }
                return cancelDriverSelectionCommand;
            }
        }
        #endregion

        #region methods

        #region command methods

        /// <summary>
        /// UI-thread timer. Its ticks run on the dispatcher, so timer_Tick and the handlers it
        /// calls can set bound properties directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// transports methods
        /// </summary>
        #region transports methods
        private void DoPlay()
        {
            // Does nothing without a song or without track channels. There are two paths. When
            // IsPlaying is set, only the master group is unpaused. Otherwise each track and
            // click/cue sound is started on a free FMOD channel, and that channel's mute, volume,
            // pan and output routing are pushed again, so the new FMOD channel carries the
            // settings held by the view model.
            if (Song != null)
            {
                if (Song.Channels.Count > 0)
                {
                    if (IsPlaying)
                    {
                        result = MasterChannel.FMODChannelGroup.setPaused(false);
                        ERRCHECK(result);
                    }
                    else
                    {
                        {
                            // play channels
                            foreach (ChannelViewModel channel in Song.Channels)
                            {
                                FMOD.Channel chann = channel.FMODChannel;
                                result = system.playSound(FMOD.CHANNELINDEX.FREE, channel.FMODSound, false, ref chann);
                                ERRCHECK(result);

                                //mute channel if channel needed to be automuted
                                if (!channel.SaveMute && channel.Mute)
                                {
                                    channel.AutoMute();
                                }
                                else if (channel.SaveMute && channel.Mute)
                                {
                                    channel.Mute = true;
                                }

                                //apply volume and pan
                                channel.Volume = channel.Volume;
                                channel.Pan = channel.Pan;

                                // send channel outputs within the song
                                channel.InitOutputs(channel);
                            }

                            // play clicdec channels
                            foreach (ChannelViewModel channel in Song.ClicDecChannels)
                            {
                                FMOD.Channel chann = channel.FMODChannel;
                                result = system.playSound(FMOD.CHANNELINDEX.FREE, channel.FMODSound, false, ref chann);
                                ERRCHECK(result);

                                //mute channel if channel needed to be automuted
                                if (!channel.SaveMute && channel.Mute)
                                {
                                    channel.AutoMute();
                                }
                                else if (channel.SaveMute && channel.Mute)
                                {
                                    channel.Mute = true;
                                }

                                //apply volume and pan
                                channel.Volume = channel.Volume;
                                channel.Pan = channel.Pan;

                                // send channel outputs within the song
                                channel.InitOutputs(channel);
                            }
                        }

                        // Reset song CUT, Beginning, Ending & Loop (in case of custom player time, this will reset playback position to properties value)
                        Song.Cut = Song.Cut;
                        Song.Beginning = Song.Beginning;
                        Song.Ending = Song.Ending;
                        Song.Loop = Song.Loop;     
                
                        result = MasterChannel.FMODChannelGroup.setPaused(false);
                        ERRCHECK(result);

                        // Set player cursor to wmp cut value 
                        TimePlayedMs = TimePlayedMs;
                    }

                    if (!channelsCreated)
                    {
                        channelsCreated = true;
                    }
                    
                    // set callback on first channel
                    Song.Channels[0].FMODChannel.setCallback(channelCallBack);

                    FillVuMeters();

                    RaisePropertyChanged("IsPlaying");
                    RaisePropertyChanged("IsPaused");
                    RaisePropertyChanged("DisplayPause");
                }
            }
        }

        private void DoPause()
        {
            if (Song != null)
            {
                // Pausing the master channel group pauses every track and click/cue channel at
                // once; IsPaused follows on the next timer tick.
                result = MasterChannel.FMODChannelGroup.setPaused(true);
                ERRCHECK(result);
                EmptyVuMeters();

                RaisePropertyChanged("IsPlaying");
                RaisePropertyChanged("IsPaused");
                RaisePropertyChanged("DisplayPause");
            }
            
        }

        /// <summary>
        /// Stop has two steps. While IsPlaying, every channel is stopped, the cursor goes back to
        /// Song.Cut, and channelsCreated is cleared, so the next DoPlay starts fresh channels and
        /// timer_Tick stops polling. When playback is already stopped with the cursor on the cut, a
        /// second stop moves the cursor to 0. Example: Cut 8000, playing at 60000: the first stop
        /// shows 8000, the second shows 0. The field is written directly, because stopped channels
        /// need no seek.
        /// </summary>
        private void DoStop()
        {
            if (Song != null)
            {
                // prevent autoplay
                preventAutoPlayFromStop = true;

                if (IsPlaying)
                {
                    foreach (ChannelViewModel channel in Song.Channels)
                    {
                        // stop song 
                        channel.FMODChannel.stop();
                        ERRCHECK(result);
                    }
                    foreach (ChannelViewModel channel in Song.ClicDecChannels)
                    {
                        // stop song 
                        channel.FMODChannel.stop();
                        ERRCHECK(result);
                    }
                    timePlayedMs = Song.Cut;
                    RaisePropertyChanged("TimePlayedMs");
                    // Reset cursor to wmp cut value 
                    TimePlayed = TimeSpan.FromMilliseconds(Song.Cut);

                    // Reset playing state and pausing state to prevent errors
                    channelsCreated = false;

                    IsPlaying = false;


                    RaisePropertyChanged("IsPaused");
                    RaisePropertyChanged("DisplayPause");
                }
                else if (TimePlayedMs == Song.Cut)
                {
                    // user wants to set time player to song start
                    timePlayedMs = 0;
                    RaisePropertyChanged("TimePlayedMs");
                    TimePlayed = TimeSpan.FromMilliseconds(0);
                }

                EmptyVuMeters();
            }
        }

        #endregion

        private void DoSetCut()
        {
            if (Song != null)
            {
                // The cut point is where playback starts after loading and where a stop returns
                // to. Raising Song refreshes the bindings on its members.
                Song.Cut = TimePlayedMs;
                RaisePropertyChanged("Song");
            }
        }

        private void DoGoToLeftMarker()
        {
            if (Song != null)
            {
                TimePlayedMs = Song.Beginning;
            }
        }

        private void DoGoToRightMarker()
        {
            if (Song != null)
            {
                // Seeking 10 ms before the right marker keeps the target below Song.Ending, so the
                // TimePlayedMs setter seeks normally instead of taking its past-the-end path that
                // turns Loop off. Example: Ending 95000 gives 94990.
                TimePlayedMs = Song.Ending - 10;
            }
        }

        private void DoGoToCut()
        {
            if (Song != null)
            {
                TimePlayedMs = Song.Cut;
            }
        }

        /// <summary>
        /// Open a wmp file
        /// </summary>
        private void DoOpen()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Fichiers Audio (*.mt16, *.mp3, *.flac, *.ogg, *.wav, *.wma)|*.mt16;*.mp3;*.flac;*.ogg;*.wav;*.wma";
            openDialog.Multiselect = false;
            // One file at a time; the filter lists the package format and plain audio formats, and
            // OpenWmp handles both.
            if (openDialog.ShowDialog() == true)
            {
                OpenWmp(openDialog.FileName);
            }
            openDialog = null;
        }

        /// <summary>
        /// save wmp file
        /// </summary>
        private void DoSave()
        {
            // The progress window is shown before any work starts and is closed before the
            // confirmation message.
            LoadingSave loadingSave = new LoadingSave();
            loadingSave.Show();

            var pathLaunchedFile = Path.GetExtension(Song.WmpPath);
            // Only a .mt16 package has a config entry to replace.
            if (pathLaunchedFile == ".mt16")
            {
                // Save the config file
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Song));
                // The config is written to the app data folder first and then added to the
                // archive; the staged file stays there after saving.
                var writer = new StreamWriter(App.AppDataFolder + "config.xml", false);
                Song.ValidateChannels();
                serializer.Serialize(writer, Song.Song);
                writer.Close();

                // then overwrite config.xml in mt16 file and save
                using (ZipFile zipFile = ZipFile.Read(Song.WmpPath))
                {
                    // delete actual config.xml
                    zipFile.RemoveEntry("config.xml");
                    // set as non compressed (performance on save)
                    zipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                    // add now config.xml
                    zipFile.AddFile(App.AppDataFolder + "config.xml", "");
                    // Save without a path writes back to the package that was read. The empty
                    // directory argument to AddFile above puts config.xml at the archive root,
                    // where the removed entry was.
                    zipFile.Save();
                }
            }

            loadingSave.Close();
            MessageBox.Show("Sauvegarde effectuée", "Enregistrement", MessageBoxButton.OK);
        }

        /// <summary>
        /// save a wav loaded file (PRO)
        /// </summary>
        /// <param name="createPath"></param>
        private void DoSaveWavToMT16(String createPath)
        {
            LoadingSave loadingSave = new LoadingSave();
            loadingSave.Show();

            // Builds a new package from scratch: the loaded audio file and a freshly serialised
            // config.xml, both at the archive root and stored uncompressed, saved to createPath.
            using (ZipFile zipFile = new ZipFile())
            {
                // Set as non compressed (performance on save)
                zipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                zipFile.AddFile(Song.WmpPath, ""); //Path to wav file that should be compressed
                Song.ValidateChannels();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Song));
                // This is a relative path, so config.xml is written to and read from the process's
                // current directory, whereas DoSave stages it in the app data folder.
                string configPath = "config.xml";
                var configWriter = new StreamWriter(configPath);
                serializer.Serialize(configWriter, Song.Song);
                configWriter.Close();
                zipFile.AddFile(configPath);
                zipFile.Save(createPath); //Folder where to save the zip file and what is its name
            }

            loadingSave.Close();
            MessageBox.Show("Sauvegarde effectuée", "Enregistrement", MessageBoxButton.OK);
        }

        /// <summary>
        /// Produces a copy of the loaded package that carries the current mix as its config, placed
        /// in the temp export folder, so the export can load that copy without writing to the
        /// user's file. A previous tempExport.mt16 is overwritten. The method returns the path of
        /// the copy.
        /// </summary>
        private String DoSaveTempFileForExport()
        {
            // Copy song file for export
            File.Copy(Song.WmpPath, App.AppDataTempExportFolder + "tempExport.mt16", true);

            // Save the config file
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Song));
            var writer = new StreamWriter(App.AppDataTempExportFolder + "config.xml", false);
            Song.ValidateChannels();
            serializer.Serialize(writer, Song.Song);
            writer.Close();

            // then overwrite config.xml in mt16 file and save
            using (ZipFile zipFile = ZipFile.Read(App.AppDataTempExportFolder + "tempExport.mt16"))
            {
                // delete actual config.xml
                zipFile.RemoveEntry("config.xml");
                // set as non compressed (performance on save)
                zipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                // add now config.xml
                zipFile.AddFile(App.AppDataTempExportFolder + "config.xml", "");
                zipFile.Save();
            }

            return App.AppDataTempExportFolder + "tempExport.mt16";
        }

        /// <summary>
        /// Save wmp file under (PRO)
        /// </summary>
        private void DoSaveAs()
        {
            Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
            var pathLaunchedFile = Path.GetExtension(Song.WmpPath);
            saveDlg.DefaultExt = ".mt16";
            saveDlg.Filter = "Fichiers MT16|*.mt16";

            // For a .mt16 song, DoSave first writes the current config into the open package, and
            // then the whole package is copied to the new name. The copy is skipped when the
            // target is the open file itself. Other formats become a new package through
            // DoSaveWavToMT16. Any exception ends in a message box.
            if (saveDlg.ShowDialog() == true)
            {
                try
                {
                    if (pathLaunchedFile == ".mt16")
                    {
                        // Save the config file
                        DoSave();

                        //Copy song file to save folder
                        if (saveDlg.FileName != Song.WmpPath)
                        {
                            // WMPPath is Song.WmpPath, the package DoSave has just updated; an
                            // existing target file is overwritten.
                            File.Copy(WMPPath, saveDlg.FileName, true);
                        }
                    }
                    else
                    {
                        DoSaveWavToMT16(saveDlg.FileName);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Impossible de sauvegarder", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// save and save as method conditions
        /// </summary>
        /// <returns></returns>
        private Boolean CanSave()
        {
            if (Song != null)
            {
                // The extension comparison is exact and case-sensitive, so a file named x.MT16
                // does not qualify.
                var pathLaunchedFile = Path.GetExtension(Song.WmpPath);
                return pathLaunchedFile == ".mt16";
            }
            else
            {
                return false;
            }
        }

        private Boolean CanSaveAs()
        {
            return Song != null;
        }

        /// <summary>
        /// Export WAV method
        /// </summary>
        private void DoExportWAV()
        {
            // Export requires PRO. Without a valid saved key, InitSerialKey shows the activation
            // dialogs and returns false, so nothing is exported in this call.
            bool export = true;

            if (InitSerialKey())
            {
                // Taken before the playlist is closed, so that the export's end can reopen it.
                String playlistPath = PlayingPlaylistIsNotNull() ? PlayingPlaylist.FilePath : null;
                // Closing the playlist matters because InitExportWAV later runs Cleanup, which
                // deletes the playlist's extracted song folders. Declining the prompt cancels the
                // export.
                if (PlayingPlaylistIsNotNull())
                {
                    if (MessageBox.Show("Une playlist est ouverte. Avant de démarrer l'export, la playlist doit se fermer. Voulez-vous continuer et fermer la playlist ?", "Exporter", MessageBoxButton.OKCancel, MessageBoxImage.Warning).Equals(MessageBoxResult.OK))
                    {
                        ClosePlaylist();
                    }
                    else
                    {
                        export = false;
                    }
                }
                // Display export routing warning
                if (export && Song.DisplayExportWarningMessage)
                {
                    if (MessageBox.Show("Attention : certaines pistes sont routées vers des sorties autres que les sorties 1 et 2. L'export n'intègre que les sortie 1 et 2. Cliquez sur Ok pour procéder malgré tout à l'export, et sur Annuler pour revoir votre configuration.", "Exporter", MessageBoxButton.OKCancel, MessageBoxImage.Warning).Equals(MessageBoxResult.Cancel))
                    {
                        export = false;
                    }
                }
                if (export)
                {
                    // Open export modal
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.Title = "Exporter";
                    saveDlg.FileName = Path.GetFileNameWithoutExtension(WMPPath);
                    saveDlg.DefaultExt = ".wav";
                    saveDlg.Filter = "Fichiers WAV (*.wav)|*.wav";

                    if (saveDlg.ShowDialog() == true)
                    {
                        // Taken before LoadSong switches WMPPath to the temporary copy.
                        exportOriginalFilePath = WMPPath;

                        // save temp export file
                        String exportTempFile = DoSaveTempFileForExport();
                        // Save last song state object for restoring after export
                        exportLastSong = Song.Song.CloneItself();

                        // store save export path name
                        exportFileName = saveDlg.FileName;

                        // The main window is disabled and the export dialog stays shown for the
                        // whole render; HandleExportingEndCallBack reverses both.
                        IsMainWindowEnabled = false;
                        exportDialog = new ExportDialog();
                        
                        
                        // With its Owner set, the export dialog stays above the main window.
                        exportDialog.Owner = Application.Current.MainWindow;
                        exportDialog.Show();

                        // The order from here on is fixed. InitExportWAV must come before LoadSong
                        // so the sounds are created on the WAV-writer system. exporting must be
                        // set before DoPlay so that timer_Tick ends the export at the right
                        // marker. Going to the left marker makes the render cover Beginning to
                        // Ending.
                        exportPlaylistPath = playlistPath;

                        // init export system
                        InitExportWAV();

                        // Load song
                        LoadSong(exportTempFile, false);

                        // set special render settings
                        Song.Loop = false;
                        // unmute & max volume master bus
                        MasterChannel.Mute = false;
                        // The master bus is unmuted and set to 0.6 for rendering, whatever master
                        // settings the user had.
                        MasterChannel.Volume = 0.6f;

                        // activate exporting mode
                        exporting = true;

                        // go to start 
                        GoToLeftMarkerCommand.Execute(null);

                        // Click play
                        DoPlay();
                    }
                }
            }
        }

        /// <summary>
        /// Extract mp3s Method (PRO)
        /// </summary>
        private void DoExtractMP3()
        {
            // Extraction requires PRO, like the export. Each extracted track file of the loaded
            // song is copied into the chosen folder under its own file name, click/cue tracks
            // first, and files of the same name are replaced.
            if (InitSerialKey())
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                // initial display folder
                fbd.SelectedPath = Path.GetDirectoryName(Song.WmpPath);

                // This local result hides the FMOD result field inside this method.
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    
                    foreach (ChannelViewModel channel in Song.ClicDecChannels)
                    {
                        // copier les mp3 de la temp au dossier selectionné
                        CopyChannelFile(channel.FilePath, fbd.SelectedPath);
                    }
                    foreach (ChannelViewModel channel in Song.Channels)
                    {
                        // copier les mp3 de la temp au dossier selectionné
                        CopyChannelFile(channel.FilePath, fbd.SelectedPath);
                    }

                    MessageBoxResult msgResult = MessageBox.Show("Extraction terminée. Voulez-vous ouvrir le dossier de destination ?", "Extraction terminée", MessageBoxButton.YesNo ,MessageBoxImage.Question);
                    if (msgResult.Equals(MessageBoxResult.Yes))
                    {
                        // Process.Start with a folder path opens that folder in the shell's file
                        // browser.
                        Process.Start(fbd.SelectedPath);
                    }
                }
            }
        }

        /// <summary>
        /// copies a track file from the standalone folder to the destination folder
        /// </summary>
        private void CopyChannelFile(String channelFilePath, String destinationFolder)
        {
            // Both source and destination are built from a file name that comes from the package
            // config, so each is checked to stay inside its base folder before copying. A song of
            // the playlist was extracted into its own folder, named after its PlaylistID.
            String sourceFolder = PlayingPlaylistIsNotNull() && PlayingPlaylist.Songs.Contains(Song) ? App.AppDataPlaylistFolder + "\\" + Song.PlaylistID + "\\" : App.AppDataStandaloneFolder;
            // Example: a FilePath of "..\other.txt" resolves outside the source folder, so
            // IsInsideFolder fails and that file is skipped without any message.
            String source = sourceFolder + channelFilePath;
            String destination = destinationFolder + "\\" + channelFilePath;
            if (!IsInsideFolder(sourceFolder, source) || !IsInsideFolder(destinationFolder, destination))
            {
                return;
            }
            File.Copy(source, destination, true);
        }

        private static Boolean IsInsideFolder(String folder, String path)
        {
            // The base folder is made absolute and ends with exactly one separator, so a sibling
            // such as C:\Out2 does not pass as being inside C:\Out. A null or empty folder means
            // the current directory. The comparison ignores case.
            String baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// set or restore mix settings
        /// </summary>
        private void BypassMix()
        {
            // Works as a toggle. With a stored snapshot, the earlier mix comes back. Without one,
            // the current mix is stored and every channel goes to its defaults. Example: the first
            // press shows the defaults and the bypass marker; the second press brings the mix back
            // and hides the marker.
            if (CanResetLast())
            {
                DoResetLast();
            }
            else
            {
                DoResetDefault();
            }
            RaisePropertyChanged("DisplayBypass");
        }

        private void DoResetDefault()
        {
            // save last states
            lastSong = Song.Song.CloneItself();

            // The snapshot is taken before any channel changes, so DoResetLast restores the mix
            // exactly as it was before the reset.
            foreach (ChannelViewModel channel in Song.Channels)
            {
                channel.ResetDefaults();
            }
            foreach (ChannelViewModel channel in Song.ClicDecChannels)
            {
                channel.ResetDefaults();
            }
        }

        private void DoResetLast()
        {
            foreach (ChannelViewModel channel in Song.Channels)
            {
                // Channels are matched by Order, not by list position. A channel whose Order is
                // missing from the snapshot keeps its current settings.
                MultitrackPlayer.Model.Channel lastChannel = lastSong.Channels.FirstOrDefault(ch => ch.Order == channel.Order);
                if (lastChannel != null)
                {
                    channel.ResetLast(lastChannel);
                }
            }
            foreach (ChannelViewModel channel in Song.ClicDecChannels)
            {
                MultitrackPlayer.Model.Channel lastChannel = lastSong.ClicDecChannels.FirstOrDefault(ch => ch.Order == channel.Order);
                if (lastChannel != null)
                {
                    channel.ResetLast(lastChannel);
                }
            }
            // restore last state is ONLY done once. after that, there is default.
            lastSong = null;
        }

        /// <summary>
        /// knows if a last song object has been registered
        /// </summary>
        /// <returns></returns>
        private Boolean CanResetLast()
        {
            return lastSong != null;
        }

        /// <summary>
        /// Looping method
        /// </summary>
        private void DoSetLoop()
        {
            if (Song != null)
            {
                // Turning loop on seeks to the left marker and starts playback at once. Turning it
                // off only clears the flag, and playback continues.
                Song.Loop = !Song.Loop;

                if (Song.Loop)
                {
                    // loop method is : reset player to left marker position and relaunch
                    TimePlayedMs = Song.Beginning;
                    DoPlay();
                }
            }
        }

        /// <summary>
        /// Left marker methods
        /// </summary>
        private void setLeftMarker()
        {
            // The marker takes the cursor position; raising Song refreshes the bindings that
            // display the markers.
            Song.Beginning = TimePlayedMs;
            RaisePropertyChanged("Song");
        }

        /// <summary>
        /// Right marker methods
        /// </summary>
        private void setRightMarker()
        {
            // DoGoToRightMarker later seeks to 10 ms before this value.
            Song.Ending = TimePlayedMs;
            RaisePropertyChanged("Song");
        }

        /// <summary>
        /// add a playlist
        /// </summary>
        private void DoAddPlaylist()
        {
            // If a another playlist was opened, close it first
            if (PlayingPlaylistIsNotNull())
            {
                // ClosePlaylist may ask to save first. The new playlist has no FilePath, so
                // SavePlaylist will build one from its name.
                ClosePlaylist();
            }
            PlaylistViewModel playlist = new PlaylistViewModel();
            playlist.Name = "Nouvelle Playlist";
            PlayingPlaylist = playlist;
        }

        /// <summary>
        /// save or save as a playlist
        /// </summary>
        private void SavePlaylist()
        {
            LoadingSave loadingSave = new LoadingSave();
            loadingSave.Show();

            PlayingPlaylist.UpdateFileList();

            // if path is not set, use default path
            String path = PlayingPlaylist.FilePath;
            // Without a FilePath, the file goes to the stock folder under the playlist's name; for
            // example, Name "Live" gives the stock folder plus "Live.opl". FilePath is not updated
            // here, so the next save builds the path from the name again.
            if (String.IsNullOrEmpty(path))
            {
                path = App.PlayslitsStockFolder + PlayingPlaylist.Name + ".opl";
            }
            
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Playlist));
            var writer = new StreamWriter(path, false); // override current file
            serializer.Serialize(writer, PlayingPlaylist.Playlist);
            writer.Close();

            loadingSave.Close();
            MessageBox.Show("Playlist enregistrée sous " + path, "Enregistrement ok");
        }

        private void SavePlaylistAs()
        {
            PlayingPlaylist.UpdateFileList();
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.DefaultExt = ".opl";
            saveDlg.Filter = "Playlist (*.opl)|*.opl";
            if (saveDlg.ShowDialog() == true)
            {
                LoadingSave loadingSave = new LoadingSave();
                loadingSave.Show();

                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Playlist));
                var writer = new StreamWriter(saveDlg.FileName, false); // override current file
                serializer.Serialize(writer, PlayingPlaylist.Playlist);
                writer.Close();
                // later saves go to the chosen file
                PlayingPlaylist.FilePath = saveDlg.FileName;

                loadingSave.Close();
            }
        }

        /// <summary>
        /// close current playlist
        /// </summary>
        private void ClosePlaylist()
        {
            // Yes opens the Save As dialog. Cancelling that dialog still closes the playlist
            // without saving, and so does answering No.
            if (MessageBox.Show("Voulez vous enregistrer la playlist ?", "Fermer playlist", MessageBoxButton.YesNo, MessageBoxImage.Question).Equals(MessageBoxResult.Yes))
            {
                SavePlaylistAs();    
            }
            PlayingPlaylist = null;
        }

        /// <summary>
        /// open a playlist
        /// </summary>
        private void OpenPlaylist()
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.DefaultExt = ".opl";
            openDlg.Multiselect = false;
            openDlg.Filter = "Playlist (*.opl)|*.opl";
            if (openDlg.ShowDialog() == true)
            {
                DoOpenPlaylist(openDlg.FileName);
            }
            openDlg = null;
        }

        /// <summary>
        /// Reads a playlist file and makes it the open playlist. A playlist with no songs is not
        /// opened, and the current one stays. showLoadingDialog is false when the playlist is
        /// reopened after an export, since the export dialog is still on screen at that point.
        /// </summary>
        public void DoOpenPlaylist(String fileName, Boolean showLoadingDialog = true)
        {
            if (showLoadingDialog)
            {
                loadingDialog = new LoadingDialog();
                loadingDialog.Show();
            }

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Playlist));
            var reader = new StreamReader(fileName);
            Playlist playlist;
            try
            {
                playlist = (Playlist)serializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                // A malformed playlist file is reported and the current playlist is kept.
                if (showLoadingDialog)
                {
                    loadingDialog.Close();
                }
                MessageBox.Show(e.Message, "Impossible d'ouvrir la playlist", MessageBoxButton.OK);
                return;
            }
            finally
            {
                // Closing in finally releases the file on both the success path and the error
                // path.
                reader.Close();
            }

            // create a viewmodel for song list and metadata
            PlaylistViewModel playlistVM = new PlaylistViewModel(playlist);

            // store playlist file path
            playlistVM.FilePath = fileName;

            if (playlistVM.Songs.Count > 0)
            {
                PlayingPlaylist = playlistVM;
            }

            if (showLoadingDialog)
            {
                loadingDialog.Close();
            }
        }

        /// <summary>
        /// add and delete songs from the playlist
        /// </summary>
        #region add and delete songs methods
        Boolean SelectedSongIsNotNull()
        {
            return SelectedSong != null;
        }

        private void DoAddSongToPlaylist()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Fichiers Audio (*.mt16, *.mp3, *.flac, *.ogg, *.wav, *.wma)|*.mt16;*.mp3;*.flac;*.ogg;*.wav;*.wma";
            // enable multifile opening
            openDialog.Multiselect = true;
            if (openDialog.ShowDialog() == true)
            {
                foreach (var fileName in openDialog.FileNames)
                {
                    HandleAddSongToPlaylist(fileName);
                }
            }
        }

        /// <summary>
        /// Each added song gets the next ID and order from the playlist and is extracted into its
        /// own folder under the playlist folder, named after the ID. LoadSong(SongViewModel, ...)
        /// later reads the song's tracks from that same folder. Example: next ID 4 means the files
        /// go under the playlist folder in \4\.
        /// </summary>
        public void HandleAddSongToPlaylist(String fileName)
        {
            loadingDialog = new LoadingDialog();
            loadingDialog.Show();
            int nextID = PlayingPlaylist.GetNextSongID();
            int nextOrder = PlayingPlaylist.GetNextSongOrder();
            String songFolder = App.AppDataPlaylistFolder + "\\" + nextID + "\\";
            Directory.CreateDirectory(songFolder);

            Song song;
            try
            {
                song = XmlHelper.GetSongFromWMPFile(fileName, songFolder);
            }
            catch (Exception e)
            {
                // A corrupt package is reported and not added.
                loadingDialog.Close();
                MessageBox.Show(e.Message, "Impossible d'ouvrir le fichier", MessageBoxButton.OK);
                return;
            }
            SongViewModel songVM = new SongViewModel(song);
            songVM.PlaylistID = nextID;
            songVM.PlaylistOrder = nextOrder;
            // WmpPath keeps the source file path, which HandleExportingEndCallBack uses to find
            // this song again.
            songVM.WmpPath = fileName;

            PlayingPlaylist.Songs.Add(songVM);
            loadingDialog.Close();
        }

        private void DoDeleteSongFromPlaylist()
        {
            PlayingPlaylist.Songs.Remove(SelectedSong);
            SelectedSong = null;
            // The orders are renumbered to the collection indexes, which closes the gap. Example:
            // orders 0, 1, 2, remove 1: the rest become 0, 1.
            UpdateSongsOrders();
        }
        #endregion
        #endregion

        /// <summary>
        /// play song methods
        /// </summary>
        #region play next and previous song
        Boolean PlayingPlaylistIsNotNull()
        {
            return playingPlaylist != null;
        }

        Boolean CanPlayPreviousSong()
        {
            SongViewModel nextSong = null;
            if (Song != null && PlayingPlaylist != null)
            {
                int currentOrder = Song.PlaylistOrder;
                // SingleOrDefault throws if two songs share an order; UpdateSongsOrders gives each
                // song a distinct order after every move or delete.
                nextSong = PlayingPlaylist.Songs.SingleOrDefault(s => s.PlaylistOrder == currentOrder - 1);
            }
            return PlayingPlaylistIsNotNull() && nextSong != null;
        }

        Boolean CanPlayNextSong()
        {
            SongViewModel nextSong = null;
            if (Song != null && PlayingPlaylist != null)
            {
                int currentOrder = Song.PlaylistOrder;
                nextSong = PlayingPlaylist.Songs.SingleOrDefault(s => s.PlaylistOrder == currentOrder + 1);
            }
            return PlayingPlaylistIsNotNull() && nextSong != null;
        }

        private void PlayPreviousSong()
        {
            // The neighbour is looked up before the current song is cleaned and cleared, because
            // the lookup needs Song.PlaylistOrder. The command's CanExecute ensures the neighbour
            // exists.
            SongViewModel previousSong = PlayingPlaylist.Songs.SingleOrDefault(s => s.PlaylistOrder == Song.PlaylistOrder - 1);
            // clean current song
            if (Song != null)
            {
                Song.Cleanup();
                Song = null;
            }

            // set current song as playing
            SetPlayingSong(previousSong);

            // loadsong as previous
            LoadSong(previousSong, PlayingPlaylist, AutoPlay);
        }

        private void PlayNextSong()
        {
            // Same sequence as PlayPreviousSong, using order + 1. AutoPlay decides whether the
            // loaded song starts or stays paused.
            SongViewModel nextSong = PlayingPlaylist.Songs.SingleOrDefault(s => s.PlaylistOrder == Song.PlaylistOrder + 1);
            // clean current song
            if (Song != null)
            {
                Song.Cleanup();
                Song = null;
            }
            
            // set current song as playing
            SetPlayingSong(nextSong);
            
            // load
            LoadSong(nextSong, PlayingPlaylist, AutoPlay);
        }

        public void PlaySelectedSong()
        {
            // Unlike the next and previous commands, this starts playback whatever the AutoPlay
            // setting is.
            if (SelectedSongIsNotNull())
            {
                // clean current song
                if (Song != null)
                {
                    Song.Cleanup();
                    Song = null;
                }

                // set current song as playing
                SetPlayingSong(SelectedSong);

                LoadSong(SelectedSong, PlayingPlaylist, true);
            }
        }

        private void ToggleAutoPlayOn()
        {
            AutoPlay = true;
        }

        private void ToggleAutoPlayOff()
        {
            AutoPlay = false;
        }

        private void DoOpenWebLinkForums()
        {
            Process.Start("http://www.player-publisher.example/supports/forum");
        }

        private void DoOpenWebLinkAide()
        {
            Process.Start("http://www.player-help.example/telechargement/aide-en-ligne");
        }

        private void DoOpenWebLinkPlaybacks()
        {
            Process.Start("http://www.playbacks-store.example");
        }
        #endregion

        private void DoQuit()
        {
            Application.Current.Shutdown();
        }

        private void DoAPropos()
        {
            AProposWindow _AProposWindow = new AProposWindow();
            _AProposWindow.Show();
        }

        private void DoCancelWAVExport()
        {
            // Only acts during an export. It ends the render early through the same handling as
            // reaching the right marker, so the original song and the playlist are restored.
            if (exporting)
            {
                HandleExportingEndCallBack();
            }
        }

        private OptionsDialog optionsDialog;
        private void DoShowOptions()
        {
            // Kept in a field because the save and cancel driver commands close this dialog.
            // ShowDialog blocks until the dialog closes.
            optionsDialog = new OptionsDialog();
            optionsDialog.ShowDialog();
        }

        // driver selection methods
        private void DoSaveDriverSelection()
        {
            // The name is saved rather than the index, so the choice survives a change in driver
            // order. The running FMOD system is not switched here; the driver takes effect at the
            // next InitAutodetect, which runs at startup and after an export.
            Properties.Settings.Default.DriverName = availableDrivers[SelectedDriverIndex];
            Properties.Settings.Default.Save();
            optionsDialog.Close();
        }

        private void DoCancelDriverSelection()
        {
            optionsDialog.Close();
            string config = Properties.Settings.Default.DriverName;
            // Sets the combo back to the saved driver using the same rule as the constructor: a
            // name that is not in the list gives index 0.
            if (availableDrivers.IndexOf(config) > 0)
            {
                this.SelectedDriverIndex = availableDrivers.IndexOf(config);
            }
            else
            {
                this.SelectedDriverIndex = 0;
            }

        }
        #endregion

        #region private methods
        private void timer_Tick(object sender, EventArgs e)
        {
            // Nothing is polled without a song or without tracks; FMOD is still updated at the end
            // of the tick.
            if (Song != null && Song.Channels.Count > 0)
            {
                if (channelsCreated)
                {
                    // The first track channel is read as the position of the whole song, since
                    // every start and every seek moves all channels together.
                    ChannelViewModel firstSongChannel = Song.Channels[0];
                    // Set time playing if first song is playing
                    bool isPlay = false;
                    firstSongChannel.FMODChannel.isPlaying(ref isPlay);
                    IsPlaying = isPlay;

                    bool paused = false;
                    result = MasterChannel.FMODChannelGroup.getPaused(ref paused);
                    ERRCHECK(result);
                    IsPaused = paused;

                    uint position = 0;
                    firstSongChannel.FMODChannel.getPosition(ref position, TIMEUNIT.MS);
                    TimePlayed = TimeSpan.FromMilliseconds(position);
                    // synchro volatile
                    timePlayedMs = (uint)position;
                    // Writing the field and raising the change by hand keeps the setter's seek
                    // from running on every tick.
                    RaisePropertyChanged("TimePlayedMs");
                    // TimeLeft is measured to the full duration, not to the right marker.
                    TimeLeft = TimeSpan.FromMilliseconds(Song.DurationMs).Subtract(TimePlayed);

                    // During an export, reaching the right marker ends the render. Example: Ending
                    // 150000 and a tick that reads 150020: the export ends.
                    if (exporting && (timePlayedMs >= Song.Ending))
                    {
                        HandleExportingEndCallBack();
                    }
                    else if (Song.Ending == Song.DurationMs && Song.DurationMs - timePlayedMs < 200)
                    {
                        // ce bloc est une tite bidouille pour gérer les CUE à la fin d'un audio
                        if (exporting)
                        {
                            // When the right marker sits at the very end of the song, the last 200
                            // ms count as the end: an export pauses, normal playback stops, and
                            // the END handling runs directly. Example: DurationMs 240000 and
                            // position 239850 give 150, which is below 200.
                            DoPause();
                        }
                        else
                        {
                            DoStop();    
                        }
                        EndCallBackCustom(CHANNEL_CALLBACKTYPE.END);
                    }
                }

                // Song is checked again because the handlers above can replace it or leave it
                // null.
                if (Song != null)
                {
                    // update vumeters
                    foreach (ChannelViewModel channel in Song.Channels)
                    {
                        channel.UpdateVuMeterValues();
                    }
                    foreach (ChannelViewModel channel in Song.ClicDecChannels)
                    {
                        channel.UpdateVuMeterValues();
                    }
                    MasterChannel.UpdateVuMeters();
                }
            }
            
            // set update
            if (system != null)
            {
                // system.update runs on every tick, with or without a song. FMOD fires channel
                // callbacks such as END from inside this call, so EndCallback runs on the UI
                // thread.
                system.update();
            }
        }

        private void ERRCHECK(FMOD.RESULT result)
        {
            // Any result other than OK is fatal. The timer stops so no further tick calls FMOD,
            // the error name and text are shown, and the application shuts down with exit code -1.
            if (result != FMOD.RESULT.OK)
            {
                timer.Stop();

                MessageBox.Show("FMOD error: " + result + " - " + Error.String(result));
                System.Windows.Application.Current.Shutdown(-1);
            }
        }

        #region init and load methods

        /// <summary>
        /// Init export FMOD driver
        /// </summary>
        private unsafe void InitExportWAV()
        {
            // Clean system
            Cleanup();

            // configure driver
            result = FMOD.Factory.System_Create(ref system);
            ERRCHECK(result);

            // Output goes to a WAV file instead of a sound device; HandleExportingEndCallBack
            // reads that file back as fmodoutput.wav from the current directory. The 32 passed to
            // init is the maximum number of virtual channels.
            system.setOutput(OUTPUTTYPE.WAVWRITER);
            result = system.init(32 /* virtual maxaudible */, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
            ERRCHECK(result);
        }

        /// <summary>
        /// Init standard playing FMOD driver
        /// </summary>
        private unsafe void InitAutodetect()
        {

            // Clean system
            Cleanup();
            // configure driver
            result = FMOD.Factory.System_Create(ref system);
            ERRCHECK(result);

            system.setOutput(FMOD.OUTPUTTYPE.AUTODETECT);
            // The driver must be chosen before init, or FMOD ignores it.
            system.setDriver(SelectedDriverIndex);

            // Starting value before getDriverCaps fills in the driver's speaker mode and output
            // rate.
            SPEAKERMODE speakerMode = SPEAKERMODE._7POINT1;
            int controlPanelOutputRate = 0;
            CAPS caps = CAPS.NONE;
            system.getDriverCaps(SelectedDriverIndex, ref caps, ref controlPanelOutputRate, ref speakerMode);

            int controlPanelSpeakers = 0;
            // The driver's speaker mode is only used to decide a channel count. Example: 5.1 gives
            // 6 outputs, stereo gives 2, and any mode not listed gives 2.
            switch (speakerMode)
            {
                case SPEAKERMODE.MONO:
                    controlPanelSpeakers = 1;
                    break;

                case SPEAKERMODE.STEREO:
                    controlPanelSpeakers = 2;
                    break;

                case SPEAKERMODE.QUAD:
                    controlPanelSpeakers = 4;
                    break;

                case SPEAKERMODE.SURROUND:
                    controlPanelSpeakers = 5;
                    break;

                case SPEAKERMODE._5POINT1:
                    controlPanelSpeakers = 6;
                    break;

                case SPEAKERMODE._7POINT1:
                    controlPanelSpeakers = 8;
                    break;

                case SPEAKERMODE.SRS5_1_MATRIX:
                    controlPanelSpeakers = 6;
                    break;

                case SPEAKERMODE.MYEARS:
                    controlPanelSpeakers = 8;
                    break;

                default:
                    controlPanelSpeakers = 2;
                    break;
            }

            // RAW speaker mode with that many software outputs treats them as plain numbered
            // channels instead of a speaker layout, so tracks can be sent to outputs beyond 1 and
            // 2. The mixing rate is the one the driver reports.
            result = system.setSpeakerMode(SPEAKERMODE.RAW);
            ERRCHECK(result);
            result = system.setSoftwareFormat(controlPanelOutputRate, SOUND_FORMAT.PCM16, controlPanelSpeakers, 0, FMOD.DSP_RESAMPLER.LINEAR);
            ERRCHECK(result);
            result = system.init(32 /* virtual maxaudible */, INITFLAGS.NORMAL, IntPtr.Zero);
            ERRCHECK(result);
        }

        public Boolean InitSerialKey()
        {
            ActivationHelper shell = new ActivationHelper();
            // Without a valid saved key, the activation dialogs are shown and false is returned on
            // this path in every case, so the caller does nothing this time. BackgroundPath and
            // FreePro are raised so the window shows the new activation state.
            if (!shell.ValidateSavedSerialKey())
            {
                InitSerialKeyForm();
                RaisePropertyChanged("BackgroundPath");
                RaisePropertyChanged("FreePro");
                return false;
            }
            else
            {
                return true;
            }
        }

        private Boolean InitSerialKeyForm()
        {
            ActivationHelper shell = new ActivationHelper();
            SerialInfoDialog infoDialog = new SerialInfoDialog();
            // An information dialog comes first, and only its OK opens the key form.
            // EnteredSerialKey is read after the form closes. An invalid key shows a message and
            // opens the dialogs again as a nested call; this call returns false whatever the retry
            // returns.
            if (infoDialog.ShowDialog() == true)
            {
                SerialFormDialog dialog = new SerialFormDialog();
                if (dialog.ShowDialog() == true)
                {
                    if (shell.ValidateSerialKey(EnteredSerialKey))
                    {
                        MessageBox.Show("Numéro de série valide. \nVous utilisez maintenant la version pro du MT16 Player.");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("Numéro de série invalide");
                        InitSerialKeyForm();
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // to keep it clean, Open is basically a load event with events handling
        public void OpenWmp(String fileName)
        {
            try
            {
                // The current song's FMOD resources are released and the standalone folder is
                // emptied before the new file is extracted into it, so tracks of the old song
                // cannot mix with the new one. LoadSong reports its own errors, and the catch here
                // ends anything else silently.
                if (Song != null)
                {
                    Song.Cleanup();
                    Song = null;
                }
                // clean app standalone dir
                CleanAppStandaloneDir();
                LoadSong(fileName);
            }
            catch (Exception)
            {
                
            }
        }

        // Handle zipfile best load perf
        void zipFile_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Only the event fired before an extract-all opens the loading dialog; every other
            // progress event is ignored.
            if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractAll)
            {
                loadingDialog = new LoadingDialog();
                loadingDialog.Show();
            }
        }

        /// <summary>
        /// Extracts a package or audio file into the standalone folder, builds the song view model,
        /// and creates one FMOD sound per track from the extracted files on the current system,
        /// which is the device system or, during an export, the WAV writer.
        /// </summary>
        private void LoadSong(String fileName, Boolean showLoadingDialog = true)
        {
            try
            {
                IsPlaying = false;
                IsPaused = false;

                if (showLoadingDialog)
                {
                    loadingDialog = new LoadingDialog();
                    loadingDialog.Show();
                }

                // Get song from file
                Song song = XmlHelper.GetSongFromWMPFile(fileName, App.AppDataStandaloneFolder);

                // convert song to viewmodel
                Song = new SongViewModel(song);
                Song.WmpPath = fileName;

                // Load tracks
                foreach (ChannelViewModel channel in Song.Channels)
                {
                    FMOD.Sound tempSound = channel.FMODSound;
                    // LOOP_NORMAL lets the loop points set from Beginning and Ending take effect.
                    // CREATECOMPRESSEDSAMPLE keeps each track compressed in memory and decodes it
                    // while playing.
                    result = system.createSound(App.AppDataStandaloneFolder + channel.FilePath, FMOD.MODE.LOOP_NORMAL | FMOD.MODE._2D | FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE, ref tempSound);
                    ERRCHECK(result);
                }

                foreach (ChannelViewModel channel in Song.ClicDecChannels)
                {
                    FMOD.Sound tempSound = channel.FMODSound;
                    result = system.createSound(App.AppDataStandaloneFolder + channel.FilePath, FMOD.MODE.LOOP_NORMAL | FMOD.MODE._2D | FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE, ref tempSound);
                    ERRCHECK(result);
                }

                // Init master
                ChannelGroup tempMaster = new ChannelGroup();
                system.getMasterChannelGroup(ref tempMaster);
                // The view model wraps the system's master group, which DoPlay and DoPause use to
                // unpause and pause every channel at once.
                MasterChannel = new MasterChannelViewModel(tempMaster);

                // Init player
                channelsCreated = false;

                Song.RaiseDurationsChanged();
                Song.RaiseInfosChanged();

                // init player time
                timePlayedMs = Song.Cut;
                RaisePropertyChanged("TimePlayedMs");
                TimePlayed = TimeSpan.FromMilliseconds(Song.Cut);

                // Play followed by pause creates the FMOD channels, positions them at Cut through
                // DoPlay, leaves them paused, and sets channelsCreated, so timer_Tick starts
                // reporting their state.
                DoPlay();
                DoPause();

                if (showLoadingDialog)
                {
                    loadingDialog.Close();
                }
            }
            catch (Exception e)
            {
                // A file that can't be read leaves no half-loaded song and no open loading dialog.
                if (Song != null)
                {
                    Song.Cleanup();
                    Song = null;
                }
                if (showLoadingDialog)
                {
                    loadingDialog.Close();
                }
                MessageBox.Show(e.Message, "Impossible d'ouvrir le fichier", MessageBoxButton.OK);
            }
        }

        private void LoadSong(SongViewModel songToLoad, PlaylistViewModel currentPlaylist, Boolean doPlay)
        {
            IsPlaying = false;
            IsPaused = false;

            // Playlist songs were extracted when they were added, so no file is unpacked here. The
            // sounds are created from the song's folder under the playlist folder, named after its
            // PlaylistID. A failing createSound goes through ERRCHECK and ends the application.
            Song = songToLoad;
            // Load tracks
            foreach (ChannelViewModel channel in Song.Channels)
            {
                FMOD.Sound tempSound = channel.FMODSound;
                result = system.createSound(App.AppDataPlaylistFolder + "\\" + songToLoad.PlaylistID.ToString() + "\\" + channel.FilePath, FMOD.MODE.LOOP_NORMAL | FMOD.MODE._2D | FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE, ref tempSound);
                ERRCHECK(result);
            }

            foreach (ChannelViewModel channel in Song.ClicDecChannels)
            {
                FMOD.Sound tempSound = channel.FMODSound;
                result = system.createSound(App.AppDataPlaylistFolder + "\\" + songToLoad.PlaylistID.ToString() + "\\" + channel.FilePath, FMOD.MODE.LOOP_NORMAL | FMOD.MODE._2D | FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE, ref tempSound);
                ERRCHECK(result);
            }

            
            // Init master
            ChannelGroup tempMaster = new ChannelGroup();
            system.getMasterChannelGroup(ref tempMaster);
            MasterChannel = new MasterChannelViewModel(tempMaster);

            // Init player
            channelsCreated = false;

            Song.RaiseDurationsChanged();
            Song.RaiseInfosChanged();

            // init player time
            timePlayedMs = Song.Cut;
            RaisePropertyChanged("TimePlayedMs");
            TimePlayed = TimeSpan.FromMilliseconds(Song.Cut);
            
            DoPlay();

            // With doPlay false, the song stays paused at its cut point, the same state
            // LoadSong(String) leaves behind.
            if (!doPlay)
            {
                DoPause();
            }
        }
        #endregion

        #region next song, export and deselect callbacks
        /* Callback called when the first channel ends. */
        private FMOD.RESULT EndCallback(IntPtr ptr1, CHANNEL_CALLBACKTYPE type, IntPtr ptr2, IntPtr ptr3)
        {
            // FMOD calls this with a native signature. The pointers are not used; only the
            // callback type is passed on. Returning OK reports success to FMOD.
            EndCallBackCustom(type);
            return FMOD.RESULT.OK;
        }

        /// <summary>
        /// gère les callbacks de fin de piste.
        /// le type de callback gère si c'est une fin naturelle ou un stop manuel
        /// </summary>
        /// <param name="type"></param>
        private void EndCallBackCustom(CHANNEL_CALLBACKTYPE type)
        {
            // During an export, any callback that reaches here finishes the export. Otherwise only
            // an END not caused by DoStop can advance the playlist; an END that follows DoStop
            // just clears preventAutoPlayFromStop. Example: orders 0, 1, 2 and song 1 ends
            // naturally: song 2 is loaded; after song 2, nothing follows.
            if (exporting)
            {
                HandleExportingEndCallBack();
            }
            else
            {
                if (type.Equals(CHANNEL_CALLBACKTYPE.END) && !preventAutoPlayFromStop)
                {
                    // End for natural, not manual : auto play next song

                    // check if playlist is open
                    if (PlayingPlaylist != null)
                    {
                        // actual song order
                        int nextOrder = Song.PlaylistOrder + 1;
                        // find next order
                        SongViewModel nextSong = PlayingPlaylist.Songs.FirstOrDefault(s => s.PlaylistOrder == nextOrder);

                        if (nextSong != null)
                        {
                            // The next song is loaded on the UI thread once the FMOD callback has
                            // returned, because loading releases and recreates the sounds of the
                            // channel whose callback is running, and the UI timer uses the same
                            // song and system.
                            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(() => HandleEndCallBack(nextSong)));
                        }
                    }
                }
                else if(preventAutoPlayFromStop)
                {
                    // restore to false to prevent stop method if autoplay fails
                    preventAutoPlayFromStop = false;
                }
            }
        }

        private void HandleEndCallBack(SongViewModel nextSong)
        {
            // clean current song
            if (Song != null)
            {
                // Song is not set to null here; LoadSong replaces it right after SetPlayingSong
                // has marked the new one.
                Song.Cleanup();
            }

            // set current song as playing
            SetPlayingSong(nextSong);

            // load
            LoadSong(nextSong, PlayingPlaylist, AutoPlay);
        }

        private void HandleExportingEndCallBack()
        {
            // Cleared first, so the timer and callback paths that lead here do not run it again
            // while it works.
            exporting = false;
            // The WAV writer's file is looked for in the current directory captured here.
            String appPath = Environment.CurrentDirectory;
            
            // save the PATH of the original file
            String originalSongPath = exportOriginalFilePath;

            // reinit FMOD
            DoStop();
            // DoStop ends the render, and InitAutodetect releases the WAV-writer system before its
            // file is read, then brings the device output back. Through Cleanup this also sets
            // Song to null and empties the extracted folders.
            InitAutodetect();

            // Treat wave file
            WaveEditHelper renderHelper = new WaveEditHelper(appPath + "\\fmodoutput.wav");
            // WaveEditHelper reads the rendered file and writes the result to the path chosen in
            // the export dialog.
            renderHelper.ProcessWaveFile(exportFileName);

            // Suppression fichier temporaire
            CleanExportTempFile();
            

            // If a playlist was open at export time, it is reopened without a loading dialog, and
            // the song found by its original package path is loaded through HandleEndCallBack,
            // which starts it only when AutoPlay is on. Otherwise the original file is loaded
            // again as a paused standalone song.
            if (exportPlaylistPath != null)
            {
                DoOpenPlaylist(exportPlaylistPath, false);
                SongViewModel currentSong = PlayingPlaylist.Songs.FirstOrDefault(s => s.WmpPath == originalSongPath);
                if (currentSong != null)
                {
                    HandleEndCallBack(currentSong);
                }
                // Cleared so that a later export with no playlist open takes the other branch.
                exportPlaylistPath = null;
            }
            else
            {
                LoadSong(originalSongPath, false);
            }
            // reinit the song settings
            Song.ResetLast(exportLastSong);

            // garbages
            exportLastSong = null;
            originalSongPath = null;

            // restore main windows enable
            IsMainWindowEnabled = true;
            exportDialog.Close();
        }

        Boolean CanSetOrderUp()
        {
            if (PlayingPlaylist != null)
            {
                if (PlayingPlaylist.Songs.Count < 2 || SelectedSong == null)
                {
                    return false;
                }
                // "Up" means a higher PlaylistOrder here, so the song with the largest order
                // cannot move up. At least two songs and a selection are needed.
                return SelectedSong.PlaylistOrder < PlayingPlaylist.Songs.Max(song => song.PlaylistOrder);    
            }
            else
                return false;
        }

        Boolean CanSetOrderDown()
        {
            if (PlayingPlaylist != null)
            {
                if (PlayingPlaylist.Songs.Count < 2 || SelectedSong == null)
                {
                    return false;
                }
                // Mirror of CanSetOrderUp: the song with the smallest order cannot move down.
                return SelectedSong.PlaylistOrder > PlayingPlaylist.Songs.Min(song => song.PlaylistOrder);
            }
            else
                return false;
        }

        void SetOrderUp()
        {
            int current = SelectedSong.PlaylistOrder;
            int next = current + 1;
            // PlaylistOrder is used as the index in Songs, which holds while the orders equal the
            // indexes that UpdateSongsOrders assigns. Example: a selected song with order 2 moves
            // to index 3, and then every order is renumbered from its new position.
            PlayingPlaylist.Songs.Move(current, next);
            UpdateSongsOrders();
        }

        void SetOrderDown()
        {
            int current = SelectedSong.PlaylistOrder;
            int previous = current - 1;
            PlayingPlaylist.Songs.Move(current, previous);
            UpdateSongsOrders();
        }

        void UpdateSongsOrders()
        {
            foreach (SongViewModel song in PlayingPlaylist.Songs)
            {
                // Orders start at 0 and follow the order of the collection.
                song.PlaylistOrder = PlayingPlaylist.Songs.IndexOf(song);
            }
        }
        #endregion

        #region clean files and dirs methods
        private void CleanAppDir()
        {
            // Runs on every Cleanup, which InitAutodetect and InitExportWAV also call, so the
            // extracted files of playlists and standalone songs are removed at startup and at each
            // export.
            CleanAppPlaylistsDir();
            CleanAppStandaloneDir();
        }

        private void CleanAppStandaloneDir()
        {
            if (Directory.Exists(App.AppDataStandaloneFolder))
            {
                string[] files = Directory.GetFiles(App.AppDataStandaloneFolder);
                foreach (string file in files)
                {
                    try
                    {
                        // Files are deleted one at a time. A file that cannot be deleted, for
                        // example one that is still open, is logged to the console, and the
                        // remaining files are still tried. Subfolders are not touched.
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        private void CleanAppPlaylistsDir()
        {
            if (Directory.Exists(App.AppDataPlaylistFolder))
            {
                string[] dirs = Directory.GetDirectories(App.AppDataPlaylistFolder);
                foreach (String dir in dirs)
                {
                    // Each song folder is removed with all its contents; unlike the standalone
                    // cleanup, a failure here is passed up to the caller.
                    Directory.Delete(dir, true);
                }
            }
        }

        private void CleanExportTempFile()
        {
            // Removes the raw WAV-writer output once WaveEditHelper has produced the export; a
            // failed delete is only logged.
            if (File.Exists(Environment.CurrentDirectory + "\\fmodoutput.wav"))
            {
                try
                {
                    File.Delete(Environment.CurrentDirectory + "\\fmodoutput.wav");
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Recomputes the automatic mutes after one channel's solo has changed. While any track
        /// channel is soloed, every other channel that is not soloed is automuted. When no solo
        /// remains, each channel without a saved mute is unmuted. The changed channel itself is
        /// automuted when its solo was turned off while others are still soloed. Example: tracks A,
        /// B, C: soloing B mutes A and C; unsoloing B unmutes both unless their mute was saved.
        /// </summary>
        public void SetSoloMessageHandler(SetSoloMessage message)
        {
            foreach (ChannelViewModel channel in Song.Channels)
            {
                if (!channel.Equals(message.Channel))
                {
                    if (IsSoloEnabled && !channel.Solo)
                    {
                        // si le solo a été activé et que la piste en cours ne possède pas de solo
                        // on auto mute les pistes n'ayant pas de solo
                        channel.AutoMute();
                    }
                    if(!IsSoloEnabled && !channel.SaveMute)
                    {
                        channel.Mute = false;
                    }
                }
                if (channel.Equals(message.Channel) && !message.Solo && IsSoloEnabled)
                {
                    channel.AutoMute();
                }
            }

            // Click/cue channels follow the same rules, with IsSoloEnabled still based on the
            // track channels.
            foreach (ChannelViewModel channel in Song.ClicDecChannels)
            {
                if (!channel.Equals(message.Channel))
                {
                    if (IsSoloEnabled && !channel.Solo)
                    {
                        // si le solo a été activé et que la piste en cours ne possède pas de solo
                        // on auto mute les pistes n'ayant pas de solo
                        channel.AutoMute();
                    }
                    if (!IsSoloEnabled && !channel.SaveMute)
                    {
                        channel.Mute = false;
                    }
                }
                if (channel.Equals(message.Channel) && !message.Solo && IsSoloEnabled)
                {
                    channel.AutoMute();
                }
            }
        }

        /// <summary>
        /// vide les vu metres quand mode pause
        /// </summary>
        private void EmptyVuMeters()
        {
            // Only hides the meter values; FMOD is not touched, and UpdateVuMeterValues keeps
            // running on every tick.
            MasterChannel.DisplayVuMeterValue = false;
            foreach (ChannelViewModel channelTemp in Song.Channels)
            {
                channelTemp.DisplayVuMeterValue = false;
            }
            foreach (ChannelViewModel channelTemp in Song.ClicDecChannels)
            {
                channelTemp.DisplayVuMeterValue = false;
            }   
        }

        /// <summary>
        /// affiche les valeurs du vu metres
        /// </summary>
        private void FillVuMeters()
        {
            MasterChannel.DisplayVuMeterValue = true;
            foreach (ChannelViewModel channelTemp in Song.Channels)
            {
                channelTemp.DisplayVuMeterValue = true;
            }
            foreach (ChannelViewModel channelTemp in Song.ClicDecChannels)
            {
                channelTemp.DisplayVuMeterValue = true;
            }
        }

        private void SetPlayingSong(SongViewModel playingSong)
        {
            // set all 
            foreach (SongViewModel s in PlayingPlaylist.Songs)
            {
                // Only the song equal to the given one is flagged as playing in the open playlist,
                // and all others are cleared. PlayingPlaylist must be set.
                if (s.Equals(playingSong))
                {
                    s.IsPlaying = true;
                }
                else
                {
                    s.IsPlaying = false;
                }
            }
        }

        #region cleanup methods
        public override void Cleanup()
        {
            // Runs at shutdown and as the first step of every FMOD reinitialisation. The song and
            // master channel resources go before the system is closed and released. system keeps
            // the released reference until the next System_Create replaces it. Last, every
            // extracted file in the app data folders is deleted.
            base.Cleanup();

            if (Song != null)
            {
                Song.Cleanup();
                Song = null;
            }
            if (MasterChannel != null)
            {
                MasterChannel.Cleanup();
            }

            /* Release FMOD */
            if (system != null)
            {
                result = system.close();
                ERRCHECK(result);
                result = system.release();
                ERRCHECK(result);
            }

            CleanAppDir();
        }
        #endregion
        #endregion
    }
}
