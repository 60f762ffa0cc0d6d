// Stand-in for the FMOD sound engine, whose native library can't be had here: the master group
// of a system, over all its channels. No sound reaches a device.
using System;

namespace FMOD
{
    public class ChannelGroup
    {
        private readonly System system;

        public ChannelGroup()
        {
        }

        internal ChannelGroup(System system)
        {
            this.system = system;
        }

        internal float Volume { get; private set; } = 1;

        internal bool Mute { get; private set; }

        internal bool Paused { get; private set; }

        public RESULT setVolume(float volume)
        {
            lock (System.Sync)
            {
                Volume = volume;
                return RESULT.OK;
            }
        }

        public RESULT getVolume(ref float volume)
        {
            lock (System.Sync)
            {
                volume = Volume;
                return RESULT.OK;
            }
        }

        public RESULT setMute(bool mute)
        {
            lock (System.Sync)
            {
                Mute = mute;
                return RESULT.OK;
            }
        }

        public RESULT setPaused(bool paused)
        {
            lock (System.Sync)
            {
                Paused = paused;
                return RESULT.OK;
            }
        }

        public RESULT getPaused(ref bool paused)
        {
            lock (System.Sync)
            {
                paused = Paused;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// The sum of its channels' spectra times its volume; zeros while muted or paused.
        /// </summary>
        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            lock (System.Sync)
            {
                Array.Clear(spectrumarray, 0, numvalues);
                if (!Mute && !Paused)
                {
                    foreach (Channel channel in system.Playing)
                    {
                        channel.AddSpectrum(spectrumarray, numvalues, channeloffset, windowtype, Volume);
                    }
                }
                return RESULT.OK;
            }
        }

        public RESULT release()
        {
            return RESULT.OK;
        }
    }
}
