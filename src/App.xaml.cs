using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using System.IO;
using System.Reflection;

namespace MultitrackPlayer
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs once, before App is first used. DispatcherHelper must be initialized here, on the
        /// UI thread. Everything under AppDataFolder is deleted recursively on every start. If
        /// deleting or creating a folder fails, the exception surfaces as a
        /// TypeInitializationException.
        /// </summary>
        static App()
        {
            // Initialize the class from UI thread
            DispatcherHelper.Initialize();

            // verify that the app data folder exists and exists with every app start, otherwise create -- streaming / disk mode is storing mp3 data in temporary files there
            AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WMPPlayer\\"; // on 32 bit windows this is \Users\<user>\AppData\Roaming, on 64 Bit again Appdata, but note that this is a different folder than the 32 / 64 "normal" program folders!
            if (Directory.Exists(AppDataFolder) == true)
            {
                Directory.Delete(AppDataFolder, true);
            }

            // Always true after the delete above, so the folder is recreated empty on every start.
            if (Directory.Exists(AppDataFolder) == false)
            {
                Directory.CreateDirectory(AppDataFolder);
            }

            // Standalone Data folder
            AppDataStandaloneFolder = AppDataFolder + "\\Standalone\\";
            if (Directory.Exists(AppDataStandaloneFolder) == false)
            {
                Directory.CreateDirectory(AppDataStandaloneFolder);
            }

            // Stock Playlist folder
            PlayslitsStockFolder = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory
                .FullName + "\\Playlists\\";
            if (Directory.Exists(PlayslitsStockFolder) == false)
            {
                Directory.CreateDirectory(PlayslitsStockFolder);
            }

            // Playlist data folder            
            AppDataPlaylistFolder = AppDataFolder + "Playlist"; // trailing backslash will come from the songs own folder        
            if (Directory.Exists(AppDataPlaylistFolder) == false)
            {
                Directory.CreateDirectory(AppDataPlaylistFolder);
            }

            // Export temp folder
            AppDataTempExportFolder = AppDataFolder + "\\TempExport\\";
            if (Directory.Exists(AppDataTempExportFolder) == false)
            {
                Directory.CreateDirectory(AppDataTempExportFolder);
            }
        }

        public static string AppDataFolder { get; private set; }
        public static string AppDataPlaylistFolder { get; private set; }
        public static string AppDataStandaloneFolder { get; private set; }
        public static string PlayslitsStockFolder { get; private set; } // next to exe, will be included in installation        
        public static string AppDataTempExportFolder { get; private set; }
    }
}
