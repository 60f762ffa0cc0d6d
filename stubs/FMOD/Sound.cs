// Stand-in for the FMOD sound engine, whose native library can't be had here: a sound file, with
// its length, format and ARTIST and TITLE tags read by TagLibSharp and its samples decoded by
// NAudio (WAV everywhere; MP3, WMA and FLAC where Windows' codecs decode them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Dsp;
using NAudio.Wave;

namespace FMOD
{
    public class Sound
    {
        private readonly Dictionary<string, IntPtr> tags = new Dictionary<string, IntPtr>();
        private string path;
        private int channels;
        private int bits;
        private int sampleRate;
        private bool decodable;
        private AudioFileReader reader;
        private float[] block;
        private long blockStart;
        private int blockFrames;

        internal MODE Mode { get; private set; }

        internal uint LengthMs { get; private set; }

        /// <summary>
        /// The channels started on this sound; release frees them.
        /// </summary>
        internal List<Channel> Channels { get; } = new List<Channel>();

        /// <summary>
        /// Of the mode flags only LOOP_NORMAL has an effect here, as a channel's starting loop
        /// count, while FMOD also acts on the others, such as CREATECOMPRESSEDSAMPLE.
        /// </summary>
        internal RESULT Load(string name, MODE mode)
        {
            release();
            if (!File.Exists(name))
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }
            try
            {
                using (TagLib.File file = TagLib.File.Create(name))
                {
                    LengthMs = (uint)file.Properties.Duration.TotalMilliseconds;
                    channels = file.Properties.AudioChannels;
                    bits = file.Properties.BitsPerSample;
                    sampleRate = file.Properties.AudioSampleRate;
                    AddTag("ARTIST", file.Tag.JoinedPerformers);
                    AddTag("TITLE", file.Tag.Title);
                }
            }
            catch (Exception)
            {
                return RESULT.ERR_FORMAT;
            }
            path = name;
            Mode = mode;
            decodable = true;
            return RESULT.OK;
        }

        private void AddTag(string name, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                tags[name] = Marshal.StringToHGlobalAnsi(text);
            }
        }

        /// <summary>
        /// Here type is always UNKNOWN and format is only PCM16 or NONE, whereas FMOD reports the
        /// file's real sound type and sample format.
        /// </summary>
        public RESULT getFormat(ref SOUND_TYPE type, ref SOUND_FORMAT format, ref int channels, ref int bits)
        {
            lock (System.Sync)
            {
                type = SOUND_TYPE.UNKNOWN;
                format = this.bits == 16 ? SOUND_FORMAT.PCM16 : SOUND_FORMAT.NONE;
                channels = this.channels;
                bits = this.bits;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// Here lengthtype is ignored and the length is always in milliseconds, unlike FMOD, which
        /// gives it in the unit asked for, such as PCM samples or bytes.
        /// </summary>
        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            lock (System.Sync)
            {
                length = LengthMs;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// Here only index 0 of the ARTIST and TITLE tags can be found, whereas FMOD returns every
        /// tag the file holds by name and index.
        /// </summary>
        public RESULT getTag(string name, int index, ref TAG tag)
        {
            lock (System.Sync)
            {
                IntPtr data;
                if (index == 0 && tags.TryGetValue(name, out data))
                {
                    tag.data = data;
                    return RESULT.OK;
                }
                tag.data = IntPtr.Zero;
                return RESULT.ERR_TAGNOTFOUND;
            }
        }

        public RESULT release()
        {
            lock (System.Sync)
            {
                foreach (IntPtr data in tags.Values)
                {
                    Marshal.FreeHGlobal(data);
                }
                tags.Clear();
                foreach (Channel channel in Channels)
                {
                    channel.Free(this);
                }
                Channels.Clear();
                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }
                decodable = false;
                return RESULT.OK;
            }
        }

        internal long FrameAt(double ms)
        {
            return (long)(ms * sampleRate / 1000);
        }

        /// <summary>
        /// The sample of one input channel (the only one of a mono sound) at a frame; 0 past the
        /// end or when the file can't be decoded.
        /// </summary>
        internal float Sample(long frame, int channel)
        {
            if (reader == null && decodable)
            {
                try
                {
                    reader = new AudioFileReader(path);
                    block = new float[4096 * reader.WaveFormat.Channels];
                    blockStart = 0;
                    blockFrames = 0;
                }
                catch (Exception)
                {
                    decodable = false;
                }
            }
            if (reader == null)
            {
                return 0;
            }
            int readerChannels = reader.WaveFormat.Channels;
            if (frame < blockStart || frame >= blockStart + blockFrames)
            {
                if (frame != blockStart + blockFrames)
                {
                    reader.Position = frame * reader.WaveFormat.BlockAlign;
                }
                blockStart = frame;
                blockFrames = reader.Read(block, 0, block.Length) / readerChannels;
                if (blockFrames == 0)
                {
                    return 0;
                }
            }
            return block[(frame - blockStart) * readerChannels + Math.Min(channel, readerChannels - 1)];
        }

        /// <summary>
        /// Adds numvalues magnitudes of an FFT of 2 x numvalues samples from a frame on, times
        /// gain, to values.
        /// </summary>
        internal void AddSpectrum(long frame, int channel, float[] values, int numvalues, DSP_FFT_WINDOW window, float gain)
        {
            int size = numvalues * 2;
            Complex[] data = new Complex[size];
            for (int k = 0; k < size; k++)
            {
                float weight = window == DSP_FFT_WINDOW.TRIANGLE ? 1 - Math.Abs(2f * k / (size - 1) - 1) : 1;
                data[k].X = Sample(frame + k, channel) * weight;
            }
            FastFourierTransform.FFT(true, (int)Math.Round(Math.Log(size, 2)), data);
            for (int i = 0; i < numvalues; i++)
            {
                values[i] += gain * (float)Math.Sqrt(data[i].X * data[i].X + data[i].Y * data[i].Y);
            }
        }
    }
}
