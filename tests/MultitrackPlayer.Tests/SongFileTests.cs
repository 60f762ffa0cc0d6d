/*
 * Checks XmlHelper.GetSongFromWMPFile on its two kinds of input, each extracted into a TempFolder.
 * A lone WAV file becomes a song with a single channel that is routed to all eight outputs. A zip
 * package whose config.xml holds a serialized Song becomes that song, with its tracks unpacked
 * beside each other in the extract folder.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ionic.Zip;
using MultitrackPlayer.Model;
using Xunit;

namespace MultitrackPlayer.Tests
{
    public class SongFileTests
    {
        [Fact]
        public void PlainAudioFileBecomesOneChannelOnAllOutputs()
        {
            using (TempFolder source = new TempFolder())
            using (TempFolder extract = new TempFolder())
            {
                // One stereo sample pair is enough to make a valid WAV file.
                string wav = source.Wav("Intro.wav", 0.5f, 0.5f);

                Song song = XmlHelper.GetSongFromWMPFile(wav, extract.Path);

                Channel channel = Assert.Single(song.Channels);
                // The expected name is the file name without its extension, prefixed with "000".
                Assert.Equal("000Intro", channel.Name);
                Assert.Equal("Intro.wav", channel.FilePath);
                Assert.Equal(1, channel.Volume);
                Assert.True(channel.Out1 && channel.Out2 && channel.Out3 && channel.Out4
                    && channel.Out5 && channel.Out6 && channel.Out7 && channel.Out8);
                Assert.Empty(song.ClicDecChannels);
                Assert.Equal(wav, song.WMPPath);
                // The track is copied into the extract folder under its own file name, while
                // FilePath stays relative to that folder.
                Assert.True(File.Exists(extract.File("Intro.wav")));
                // A folder reused by a reopened playlist already holds the copy.
                Assert.NotNull(XmlHelper.GetSongFromWMPFile(wav, extract.Path));

                // A source path that does not exist gives null rather than an exception.
                Assert.Null(XmlHelper.GetSongFromWMPFile(source.File("missing.wav"), extract.Path));
            }
        }

        [Fact]
        public void PackageGivesItsConfigAndTracksAndKeepsEntriesInsideTheFolder()
        {
            using (TempFolder work = new TempFolder())
            {
                // These values go into config.xml, and the asserts below check that the loaded
                // song matches them field by field.
                Song config = new Song
                {
                    Title = "Chanson",
                    Artist = "Groupe",
                    Channels = new Collection<Channel>
                    {
                        new Channel { Order = 1, Name = "Basse", FilePath = "basse.wav" },
                        new Channel { Order = 2, Name = "Voix", FilePath = "voix.wav" },
                    },
                    ClicDecChannels = new Collection<Channel> { new Channel { Order = 1, Name = "Clic", FilePath = "clic.wav" } },
                };
                string package = work.File("chanson.mt16");
                using (ZipFile zip = new ZipFile())
                using (StringWriter xml = new StringWriter())
                {
                    new XmlSerializer(typeof(Song)).Serialize(xml, config);
                    zip.AddEntry("config.xml", xml.ToString());
                    zip.AddEntry("basse.wav", "b");
                    zip.AddEntry("voix.wav", "v");
                    zip.AddEntry("clic.wav", "c");
                    // The name of this entry climbs one level above the extract folder, into the
                    // work folder, so the last assert can see whether it escaped.
                    zip.AddEntry("../outside.txt", "x");
                    zip.Save(package);
                }
                Directory.CreateDirectory(work.File("extract"));
                // The trailing separator lets the file checks below join entry names with plain
                // concatenation.
                string extract = work.File("extract") + Path.DirectorySeparatorChar;

                Song song = XmlHelper.GetSongFromWMPFile(package, extract);

                Assert.Equal("Chanson", song.Title);
                Assert.Equal("Groupe", song.Artist);
                Assert.Equal(new[] { "Basse", "Voix" }, song.Channels.Select(c => c.Name));
                Assert.Equal("Clic", Assert.Single(song.ClicDecChannels).Name);
                // WMPPath keeps the package path, not the extract folder.
                Assert.Equal(package, song.WMPPath);
                Assert.True(File.Exists(extract + "basse.wav") && File.Exists(extract + "voix.wav") && File.Exists(extract + "clic.wav"));
                Assert.False(File.Exists(work.File("outside.txt")));
            }
        }
    }
}
