/*
 * Tests the view-model layer above the Song model. Marker limits come from a track loaded through
 * FMOD, mute state is split into a user mute that is saved and an automatic mute that is not, and
 * panning and the export warning follow the output flags. The snapshot that CloneItself returns
 * must not share state with the live song.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using FMOD;
using MultitrackPlayer.Model;
using MultitrackPlayer.ViewModel;
using Xunit;
using Channel = MultitrackPlayer.Model.Channel;

namespace MultitrackPlayer.Tests
{
    public class SongViewModelTests
    {
        /// <summary>
        /// Both collections are filled so that view models and CloneItself have no null lists to
        /// walk.
        /// </summary>
        private static Song NewSong(params Channel[] channels)
        {
            return new Song { Channels = new Collection<Channel>(channels.ToList()), ClicDecChannels = new Collection<Channel>() };
        }

        [Fact]
        public void MarkersKeepBeginningBelowEndingAndResetToDefaults()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Two seconds of sound, loaded through the engine as the player loads a song.
                string extract = Directory.CreateDirectory(folder.File("extract")).FullName;
                // 2 × 96000 floats make 96000 stereo frames, which at 48000 Hz is two seconds of
                // sound.
                Song model = XmlHelper.GetSongFromWMPFile(folder.Wav("track.wav", new float[2 * 96000]), extract);
                model.DefaultBeginning = 100;
                model.DefaultEnding = 1500;
                model.DefaultLoop = true;
                SongViewModel song = new SongViewModel(model);
                FMOD.System system = null;
                // A 32-channel FMOD system is built here only to decode the track; it is released
                // at the end of the test.
                Factory.System_Create(ref system);
                system.init(32, INITFLAGS.NORMAL, IntPtr.Zero);
                Sound sound = song.Channels[0].FMODSound;
                Assert.Equal(RESULT.OK, system.createSound(Path.Combine(extract, song.Channels[0].FilePath), MODE.LOOP_NORMAL | MODE._2D | MODE.SOFTWARE | MODE.CREATECOMPRESSEDSAMPLE, ref sound));

                // Ending is expected to be 2000, the two seconds of the track, rather than the
                // model's DefaultEnding of 1500.
                Assert.Equal(2000u, song.Ending);

                song.Beginning = 2000;
                // A beginning that is not below the ending falls back to 0.
                Assert.Equal(0u, song.Beginning);
                song.Beginning = 500;
                // An ending that would equal the beginning is refused, so Ending stays at 2000.
                song.Ending = 500;
                Assert.Equal(500u, song.Beginning);
                Assert.Equal(2000u, song.Ending);

                // ResetDefaults brings back DefaultBeginning, DefaultEnding and DefaultLoop from
                // the model.
                song.ResetDefaults();
                Assert.Equal(100u, song.Beginning);
                Assert.Equal(1500u, song.Ending);
                Assert.True(song.Loop);
                system.release();
            }
        }

        [Fact]
        public void MuteIsSavedButAutoMuteIsNot()
        {
            ChannelViewModel user = new ChannelViewModel(new Channel { Name = "a" });
            ChannelViewModel auto = new ChannelViewModel(new Channel { Name = "b" });

            user.Mute = true;
            // AutoMute mutes the channel but leaves SaveMute false, so only the mute set through
            // Mute is kept.
            auto.AutoMute();

            Assert.True(user.Mute && user.SaveMute);
            Assert.True(auto.Mute);
            Assert.False(auto.SaveMute);
        }

        [Fact]
        public void PanNeedsBothFirstOutputs()
        {
            ChannelViewModel channel = new ChannelViewModel(new Channel { Name = "a" });
            int raised = 0;
            // Counts only CanPan notifications.
            channel.PropertyChanged += (sender, e) => raised += e.PropertyName == "CanPan" ? 1 : 0;

            channel.Out1 = true;
            Assert.False(channel.CanPan);
            channel.Out2 = true;
            Assert.True(channel.CanPan);
            // Two notifications, one for each setter, even though CanPan stayed false after Out1
            // alone.
            Assert.Equal(2, raised);
        }

        [Fact]
        public void AnyOutputBeyondTwoWarnsBeforeExport()
        {
            // Each pass builds a new song, so an output set in one pass cannot carry the warning
            // into the next.
            for (int output = 3; output <= 8; output++)
            {
                SongViewModel song = new SongViewModel(NewSong(new Channel { Name = "a", Out1 = true, Out2 = true }));
                ChannelViewModel channel = song.Channels[0];
                Assert.False(song.DisplayExportWarningMessage);

                // Reflection sets Out3 through Out8 by name with the same code.
                typeof(ChannelViewModel).GetProperty("Out" + output).SetValue(channel, true);

                Assert.True(channel.HasMoreOutputsThan1And2);
                Assert.True(song.DisplayExportWarningMessage);
            }
        }

        [Fact]
        public void BypassCloneKeepsTheMixAsItWas()
        {
            Song song = NewSong(new Channel { Order = 1, Volume = 0.5f, Mute = true });
            song.ClicDecChannels.Add(new Channel { Order = 1, Volume = 0.8f });

            // The clone must be deep: edits to volumes, to mute and to the channel list afterwards
            // must not reach it.
            Song clone = song.CloneItself();
            song.Channels[0].Volume = 1;
            song.Channels[0].Mute = false;
            song.ClicDecChannels[0].Volume = 0;
            song.Channels.Add(new Channel { Order = 2 });

            Channel saved = Assert.Single(clone.Channels);
            Assert.Equal(0.5f, saved.Volume);
            Assert.True(saved.Mute);
            Assert.Equal(0.8f, Assert.Single(clone.ClicDecChannels).Volume);
        }
    }
}
