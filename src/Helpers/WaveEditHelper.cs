/*
 * Copies a WAV file without its leading silence. The constructor opens the source; ProcessWaveFile
 * skips frames until one has a nonzero first or second sample, then writes that frame and every
 * later one as 16-bit stereo at the source's sample rate. Both files are closed at the end, so
 * each instance serves a single call.
 */
using NAudio.Wave;

namespace MultitrackPlayer.Helpers
{
    public class WaveEditHelper
    {
        public WaveEditHelper(string waveSourceFileName)
        {
            this.waveReader = new WaveFileReader(waveSourceFileName);
        }

        public void ProcessWaveFile(string waveDestFileName)
        {
            // Create wave file destination, at the source's sample rate
            this.waveWriter = new WaveFileWriter(waveDestFileName, new WaveFormat(this.waveReader.WaveFormat.SampleRate, 2));
            

            // Remove sample frames at the beginning
            bool notFirstSampleStart = false;
            while (this.waveReader.Position < this.waveReader.Length)
            {
                float[] data = this.waveReader.ReadNextSampleFrame();

                if (!notFirstSampleStart)
                {
                    if (data[0] != 0 || data[1] != 0)
                    {
                        notFirstSampleStart = true;
                    }
                }

                // Once the flag is set it stays true, so silence later in the file is kept.
                if (notFirstSampleStart)
                {
                    this.waveWriter.WriteSamples(data, 0, data.Length);
                }
            }
            this.waveWriter.Dispose();
            this.waveReader.Close();
            this.waveReader.Dispose();
        }

        private WaveFileReader waveReader;
        private WaveFileWriter waveWriter;
        
    }
}
