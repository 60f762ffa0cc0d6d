/*
 * Names a playlist and lists its song files by path; the constructor starts that list empty, so
 * callers can add to it at once.
 */
using System.Collections.ObjectModel;

namespace MultitrackPlayer.Model
{
    public class Playlist
    {
        public string Name
        {
            get;
            set;
        }

        public Collection<string> WMPFiles
        {
            get;
            set;
        }

        public Playlist()
        {
            this.WMPFiles = new Collection<string>();
        }
    }
}
