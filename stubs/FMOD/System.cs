// Stand-in for the FMOD sound engine, whose native library can't be had here. It stands in for
// the sound device: nothing reaches a speaker, but sound files are read, channels move on with the
// wall clock, loops and ends are applied, and the WAVWRITER output writes the real mix.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using NAudio.Wave;

namespace FMOD
{
    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        /// <summary>
        /// Guards the state of every system, sound, channel and group: calls come from the UI
        /// timer and from worker tasks.
        /// </summary>
        internal static readonly object Sync = new object();

        private OUTPUTTYPE output = OUTPUTTYPE.AUTODETECT;
        private int driver;
        private SPEAKERMODE speakerMode = SPEAKERMODE.STEREO;
        private int outputChannels = 2;
        private readonly ChannelGroup master;
        private readonly List<Channel> playing = new List<Channel>();
        private readonly List<CHANNEL_CALLBACK> endedCallbacks = new List<CHANNEL_CALLBACK>();
        private readonly Stopwatch clock = new Stopwatch();
        private double pendingFrames;
        private WaveFileWriter writer;

        public System()
        {
            master = new ChannelGroup(this);
            Rate = 48000;
        }

        internal int Rate { get; private set; }

        internal ChannelGroup Master
        {
            get { return master; }
        }

        internal List<Channel> Playing
        {
            get { return playing; }
        }

        public RESULT getNumDrivers(ref int numdrivers)
        {
            numdrivers = 1;
            return RESULT.OK;
        }

        public RESULT getDriverInfo(int id, StringBuilder name, int namelen, ref GUID guid)
        {
            name.Clear();
            string driverName = "No sound device (FMOD stand-in)";
            name.Append(driverName.Length < namelen ? driverName : driverName.Substring(0, namelen - 1));
            return RESULT.OK;
        }

        public RESULT getDriverCaps(int id, ref CAPS caps, ref int controlpaneloutputrate, ref SPEAKERMODE controlpanelspeakermode)
        {
            caps = CAPS.NONE;
            controlpaneloutputrate = 48000;
            controlpanelspeakermode = SPEAKERMODE.STEREO;
            return RESULT.OK;
        }

        public RESULT setOutput(OUTPUTTYPE output)
        {
            this.output = output;
            return RESULT.OK;
        }

        public RESULT setDriver(int driver)
        {
            this.driver = driver;
            return RESULT.OK;
        }

        public RESULT setSpeakerMode(SPEAKERMODE speakermode)
        {
            this.speakerMode = speakermode;
            return RESULT.OK;
        }

        public RESULT setSoftwareFormat(int samplerate, SOUND_FORMAT format, int numoutputchannels, int maxinputchannels, DSP_RESAMPLER resamplemethod)
        {
            if (samplerate > 0)
            {
                Rate = samplerate;
            }
            outputChannels = numoutputchannels;
            return RESULT.OK;
        }

        /// <summary>
        /// With the WAVWRITER output, fmodoutput.wav in the current directory receives the mix
        /// from here on.
        /// </summary>
        public RESULT init(int maxchannels, INITFLAGS flags, global::System.IntPtr extradriverdata)
        {
            lock (Sync)
            {
                if (output == OUTPUTTYPE.WAVWRITER)
                {
                    writer = new WaveFileWriter(Path.Combine(Directory.GetCurrentDirectory(), "fmodoutput.wav"), new WaveFormat(Rate, 16, 2));
                }
                clock.Restart();
                pendingFrames = 0;
                return RESULT.OK;
            }
        }

        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            if (sound == null)
            {
                sound = new Sound();
            }
            lock (Sync)
            {
                return sound.Load(name, mode);
            }
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (channel == null)
            {
                channel = new Channel();
            }
            lock (Sync)
            {
                channel.Start(this, sound, paused);
                if (!playing.Contains(channel))
                {
                    playing.Add(channel);
                }
                return RESULT.OK;
            }
        }

        public RESULT getMasterChannelGroup(ref ChannelGroup channelgroup)
        {
            channelgroup = master;
            return RESULT.OK;
        }

        /// <summary>
        /// Moves the unpaused channels on by the time since the last update, appends that time's
        /// mix to the WAV writer, then calls the END callback of each channel that ended or was
        /// stopped since the last update.
        /// </summary>
        public RESULT update()
        {
            CHANNEL_CALLBACK[] callbacks;
            lock (Sync)
            {
                if (!clock.IsRunning)
                {
                    clock.Start();
                }
                double elapsed = clock.Elapsed.TotalSeconds;
                clock.Restart();
                pendingFrames += elapsed * Rate;
                int frames = (int)pendingFrames;
                pendingFrames -= frames;

                float[] mix = writer != null ? new float[frames * 2] : null;
                if (!master.Paused)
                {
                    foreach (Channel channel in playing.ToArray())
                    {
                        channel.Run(frames, mix);
                    }
                }
                if (writer != null)
                {
                    float gain = master.Mute ? 0 : master.Volume;
                    foreach (float sample in mix)
                    {
                        writer.WriteSample(global::System.Math.Max(-1f, global::System.Math.Min(1f, sample * gain)));
                    }
                }

                callbacks = endedCallbacks.ToArray();
                endedCallbacks.Clear();
            }

            // Called outside the lock and after the update's own work: a callback may close this
            // system or load another song.
            foreach (CHANNEL_CALLBACK callback in callbacks)
            {
                callback(global::System.IntPtr.Zero, CHANNEL_CALLBACKTYPE.END, global::System.IntPtr.Zero, global::System.IntPtr.Zero);
            }
            return RESULT.OK;
        }

        /// <summary>
        /// A channel that ended or was stopped leaves the playing list; its callback is called at
        /// the next update.
        /// </summary>
        internal void Ended(Channel channel, CHANNEL_CALLBACK callback)
        {
            playing.Remove(channel);
            if (callback != null)
            {
                endedCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Stops every channel and finishes the WAV writer's file.
        /// </summary>
        public RESULT close()
        {
            lock (Sync)
            {
                foreach (Channel channel in playing.ToArray())
                {
                    channel.stop();
                }
                endedCallbacks.Clear();
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                clock.Reset();
                return RESULT.OK;
            }
        }

        public RESULT release()
        {
            return close();
        }
    }
}
