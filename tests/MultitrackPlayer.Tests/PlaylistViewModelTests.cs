/*
 * Tests that PlaylistViewModel numbers new songs one past the highest ID and order, and that its
 * file list follows the songs' current order.
 */
using System.Collections.ObjectModel;
using MultitrackPlayer.Model;
using MultitrackPlayer.ViewModel;
using Xunit;

namespace MultitrackPlayer.Tests
{
    public class PlaylistViewModelTests
    {
        private static SongViewModel NewSong(string path, int id, int order)
        {
            Song song = new Song { WMPPath = path, Channels = new Collection<Channel>(), ClicDecChannels = new Collection<Channel>() };
            return new SongViewModel(song) { PlaylistID = id, PlaylistOrder = order };
        }

        [Fact]
        public void NextIdAndOrderFollowTheHighestAcrossGaps()
        {
            PlaylistViewModel playlist = new PlaylistViewModel();
            Assert.Equal(0, playlist.GetNextSongID());
            Assert.Equal(0, playlist.GetNextSongOrder());

            playlist.Songs.Add(NewSong("a.mt16", 3, 0));
            playlist.Songs.Add(NewSong("b.mt16", 0, 5));

            // IDs 3 and 0 give 3 + 1 = 4, and orders 0 and 5 give 6, so gaps below the highest are
            // not reused.
            Assert.Equal(4, playlist.GetNextSongID());
            Assert.Equal(6, playlist.GetNextSongOrder());
        }

        [Fact]
        public void FileListFollowsTheCurrentOrder()
        {
            PlaylistViewModel playlist = new PlaylistViewModel();
            playlist.Songs.Add(NewSong("a.mt16", 0, 0));
            playlist.Songs.Add(NewSong("b.wav", 1, 1));
            playlist.UpdateFileList();

            // Moving the first song to index 1 puts b.wav first, and the list is rebuilt by
            // calling UpdateFileList again before the check.
            playlist.Songs.Move(0, 1);
            playlist.UpdateFileList();

            Assert.Equal(new[] { "b.wav", "a.mt16" }, playlist.Playlist.WMPFiles);
        }
    }
}
