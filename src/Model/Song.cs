/*
 * Holds one song's descriptive text fields, its loop, cut, beginning and ending settings with
 * their default counterparts, its two channel collections, its playlist id and its source file
 * path. CloneItself deep-copies both channel collections, so edits to the clone's channels leave
 * the original unchanged.
 */
using System.Collections.ObjectModel;

namespace MultitrackPlayer.Model
{
    public class Song
    {
        public string Artist
        {
            get;
            set;
        }

        public string OriginalArtist
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Tempo
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }

        public string Arrangements
        {
            get;
            set;
        }

        public string Production
        {
            get;
            set;
        }

        public string Participants
        {
            get;
            set;
        }

        public string Assignees
        {
            get;
            set;
        }

        public string Compression
        {
            get;
            set;
        }

        public string ExtraInfos
        {
            get;
            set;
        }

        public string ISRC
        {
            get;
            set;
        }

        public bool Loop
        {
            get;
            set;
        }

        public bool DefaultLoop
        {
            get;
            set;
        }

        public uint Cut
        {
            get;
            set;
        }

        public uint DefaultCut
        {
            get;
            set;
        }

        /// <summary>
        /// Treated as milliseconds by SongViewModel, which passes it to FMOD with TIMEUNIT.MS as
        /// the loop start.
        /// </summary>
        public uint Beginning
        {
            get;
            set;
        }

        public uint DefaultBeginning
        {
            get;
            set;
        }

        /// <summary>
        /// SongViewModel reads an Ending of 0 as the sound's full length.
        /// </summary>
        public uint Ending
        {
            get;
            set;
        }

        public uint DefaultEnding
        {
            get;
            set;
        }

        public Collection<Channel> Channels
        {
            get;
            set;
        }

        public Collection<Channel> ClicDecChannels
        {
            get;
            set;
        }
        

        /// <summary>
        /// PlaylistViewModel assigns this from the song's slot number when it loads the playlist.
        /// </summary>
        public int PlaylistID
        {
            get;
            set;
        }

        /// <summary>
        /// XmlHelper overwrites this with the source path after loading, so a value stored in a
        /// package config does not survive loading.
        /// </summary>
        public string WMPPath
        {
            get;
            set;
        }

        public Song CloneItself()
        {
            // Clone this song
            Song clone = (Song)this.MemberwiseClone();
            
            // Be careful ! do not omit the following lines, because Song.MemberwiseClone doesn't perform a deep copy
            // => we clone the song channels to perform a real clone of the Song
            clone.Channels = new Collection<Channel>();
            // Both channel collections must be non-null here, because foreach over a null
            // collection throws.
            foreach(Channel chan in this.Channels)
            {
                Channel chanclone = chan.CloneItself();
                clone.Channels.Add(chanclone);
            }

            // Same with clicdec channels
            clone.ClicDecChannels = new Collection<Channel>();
            foreach(Channel chan in this.ClicDecChannels)
            {
                Channel chanclone = chan.CloneItself();
                clone.ClicDecChannels.Add(chanclone);
            }

            return clone;
        }
    }
}
