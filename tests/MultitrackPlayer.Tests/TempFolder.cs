using System;
using System.IO;
using NAudio.Wave;

namespace MultitrackPlayer.Tests
{
    /// <summary>
    /// A fresh folder under the system's temporary folder, deleted on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mtp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>
        /// Writes a 16-bit stereo WAV at 48000 Hz holding the given left/right sample pairs.
        /// </summary>
        public string Wav(string name, params float[] samples)
        {
            string path = File(name);
            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(48000, 16, 2)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
