/*
 * Tests for the WAV export's trimming, the VU meter's height steps and the serial key checks.
 * Files are written in a TempFolder and read back with NAudio, and the saved serial key is cleared
 * first because Settings.Default is shared.
 */
using MultitrackPlayer.Helpers;
using MultitrackPlayer.Properties;
using NAudio.Wave;
using Xunit;

namespace MultitrackPlayer.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ExportDropsLeadingSilenceOnly()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The expected frames below show that the two leading silent frames are dropped,
                // while the silent frame between the two sounds is kept.
                string render = folder.Wav("fmodoutput.wav", 0, 0, 0, 0, 0.5f, 0.5f, 0, 0, 0.25f, -0.25f);

                new WaveEditHelper(render).ProcessWaveFile(folder.File("export.wav"));

                using (WaveFileReader reader = new WaveFileReader(folder.File("export.wav")))
                {
                    foreach (float[] expected in new[] { new[] { 0.5f, 0.5f }, new[] { 0f, 0f }, new[] { 0.25f, -0.25f } })
                    {
                        float[] frame = reader.ReadNextSampleFrame();
                        Assert.Equal(expected[0], frame[0], 3);
                        Assert.Equal(expected[1], frame[1], 3);
                    }
                    Assert.Null(reader.ReadNextSampleFrame());
                }

                // A render at 44.1 kHz keeps its rate, so the export plays at its own speed.
                string render44 = folder.File("fmodoutput44.wav");
                using (WaveFileWriter writer = new WaveFileWriter(render44, new WaveFormat(44100, 16, 2)))
                {
                    writer.WriteSamples(new[] { 0.5f, 0.5f }, 0, 2);
                }
                new WaveEditHelper(render44).ProcessWaveFile(folder.File("export44.wav"));
                using (WaveFileReader reader = new WaveFileReader(folder.File("export44.wav")))
                {
                    Assert.Equal(44100, reader.WaveFormat.SampleRate);
                }
            }
        }

        [Fact]
        public void VuMeterMapsDecibelsOntoItsHeightAndMovesOneStepAtATime()
        {
            // From height 0, very quiet levels leave the meter at 0, and at 150 a full level holds
            // it at 150.
            Assert.Equal(0, VuMeterHelper.GetGraphicVolume(0, 1e-5f));
            Assert.Equal(0, VuMeterHelper.GetGraphicVolume(0, 1e-7f));
            Assert.Equal(150, VuMeterHelper.GetGraphicVolume(150, 1));

            // From 10 the height moves by exactly SmoothRange toward the level, up for 1 and down
            // for 0, instead of jumping straight to its target.
            Assert.Equal(10 + VuMeterHelper.SmoothRange, VuMeterHelper.GetGraphicVolume(10, 1));
            Assert.Equal(10 - VuMeterHelper.SmoothRange, VuMeterHelper.GetGraphicVolume(10, 0));
        }

        [Fact]
        public void MalformedSerialKeysAreRefusedAndNotSaved()
        {
            ActivationHelper activation = new ActivationHelper();
            Settings.Default.SerialKey = "";

            // An empty key, a well-shaped all-A key and a short key are each refused.
            Assert.False(activation.ValidateSerialKey(""));
            Assert.False(activation.ValidateSerialKey("AAAAA-AAAAA-AAAAA-AAAAA-AAAAA"));
            Assert.False(activation.ValidateSerialKey("AB123"));

            // Refused keys are not written to the setting, and while it is empty the saved-key
            // check fails.
            Assert.Equal("", Settings.Default.SerialKey);
            Assert.False(activation.ValidateSavedSerialKey());
        }
    }
}
