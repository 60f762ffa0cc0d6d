/*
 * Builds a Song from a file path. A file with one of the plain audio extensions is copied into
 * extractPath and wrapped in a one-channel song with neutral settings. Any other existing file is
 * opened as a zip archive: only entries that resolve inside extractPath are extracted, and
 * config.xml is then deserialized from there. A missing file gives null, and every loaded song has
 * WMPPath set to the source path.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace MultitrackPlayer.Model
{
    public class XmlHelper
    {
        public static Song GetSongFromWMPFile(string wmpFile, string extractPath)
        {
            string ext = Path.GetExtension(wmpFile);
            bool supportedByMultitrackPlayer = false;
            // The extension test is case-sensitive, so "song.MP3" is not treated as audio and is
            // opened as a zip archive instead.
            if (ext == ".mp3" || ext == ".flac" || ext == ".ogg" || ext == ".wav" || ext == ".wma")
            {
                supportedByMultitrackPlayer = true; 
            }


                // Check if file exists
                if (File.Exists(wmpFile)) {
                    Song song = null;
                    if (supportedByMultitrackPlayer)
                    {
                        // Copy the audio file in the extract path
                        string wavpath = extractPath + "\\" + Path.GetFileName(wmpFile);
                        // A copy left in extractPath by an earlier load is overwritten, as the
                        // package entries are.
                        File.Copy(wmpFile, wavpath, true);

                        // Create and return song model object
                        song = new Song();
                        song.Title = Path.GetFileNameWithoutExtension(wavpath);
                        song.WMPPath = wmpFile;

                        Channel channel = new Channel();
                        // The "000" prefix matches the name SongViewModel gives the first channel
                        // when it reads ID tags.
                        channel.Name = "000" + Path.GetFileNameWithoutExtension(wavpath);
                        // Only the file name is kept, not the full copied path.
                        channel.FilePath = Path.GetFileName(wavpath);
                        channel.DefaultMute=false;
                        channel.DefaultPan=0;
                        channel.DefaultSolo=false;
                        channel.DefaultVolume=1;
                        channel.Mute=false;
                        channel.Order=1;
                        channel.Out1=true;
                        channel.Out2=true;
                        channel.Out3=true;
                        channel.Out4=true;
                        channel.Out5=true;
                        channel.Out6=true;
                        channel.Out7=true;
                        channel.Out8=true;
                        channel.Pan=0;
                        channel.SaveMute=false;
                        channel.Solo=false;
                        channel.Volume=1;


                        // ClicDecChannels is set to an empty collection so that SongViewModel and
                        // Song.CloneItself can iterate it without a null check.
                        song.Channels = new System.Collections.ObjectModel.Collection<MultitrackPlayer.Model.Channel>();
                        song.Channels.Add(channel);
                        song.ClicDecChannels = new System.Collections.ObjectModel.Collection<MultitrackPlayer.Model.Channel>();
                    }
                    else
                    {
                        // It's not an audio file, so it's a wmp/wmpod file => Unzip the archive in the extract path
                        using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(wmpFile))
                        {
                            foreach (Ionic.Zip.ZipEntry entry in zipFile)
                            {
                                // Only extract entries that stay inside the extract path
                                if (IsInsideFolder(extractPath, entry.FileName))
                                {
                                    entry.Extract(extractPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                }
                            }
                        }

                        // Deserialize xml config file
                        XmlSerializer xmlserializer = new XmlSerializer(typeof(Song));
                        // The file name is appended directly, so extractPath must end with a
                        // directory separator for config.xml to be found.
                        StreamReader xmlstreamreader = new StreamReader(extractPath + "config.xml");
                        XmlReaderSettings xmlsettings = new XmlReaderSettings();
                        // With DTDs ignored and no resolver, the config cannot pull in external
                        // entities or documents.
                        xmlsettings.DtdProcessing = DtdProcessing.Ignore;
                        xmlsettings.XmlResolver = null;
                        // The reader closes the file when it is disposed, even if the config is
                        // malformed and deserialization throws.
                        xmlsettings.CloseInput = true;
                        using (XmlReader xmlreader = XmlReader.Create(xmlstreamreader, xmlsettings))
                        {
                            song = (Song)xmlserializer.Deserialize(xmlreader);
                        }
                        song.WMPPath = wmpFile;
                        xmlstreamreader.Close();

               
                    }

                   
                    
                    return song;
                }
                else
                {
                    // File doesn't exist
                    return null;
                }
            

        }

        /// <summary>
        /// Resolves the entry against the folder and accepts it only if the result stays under that
        /// folder. For example, with base "C:\ex\" the entry "../x.wav" resolves to "C:\x.wav" and
        /// is rejected.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            // An empty or null folder falls back to the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder);
            // The trailing separator stops a sibling such as "C:\exfoo\a" from matching the base
            // "C:\ex".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            try
            {
                string target = Path.GetFullPath(Path.Combine(basePath, entryName));
                return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                // Entry names that GetFullPath rejects with an ArgumentException are treated as
                // outside the folder.
                return false;
            }
        }
    }
}
