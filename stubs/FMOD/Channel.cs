// Stand-in for the FMOD sound engine, whose native library can't be had here: a voice that plays
// one sound. Its position moves on at each System.update; no sound reaches a device.
using System;

namespace FMOD
{
    public class Channel
    {
        private System system;
        private Sound sound;
        private bool playing;
        private bool paused;
        private double position;
        private uint loopStart;
        private uint loopEnd;
        private int loopCount;
        private float volume = 1;
        private float pan;
        private bool mute;
        private float[] frontLeftLevels = { 1, 0 };
        private float[] frontRightLevels = { 0, 1 };
        private CHANNEL_CALLBACK callback;

        /// <summary>
        /// Binds this channel to a sound from its start, as a new voice; volume, pan, mute and
        /// levels are kept.
        /// </summary>
        internal void Start(System system, Sound sound, bool paused)
        {
            this.system = system;
            this.sound = sound;
            this.paused = paused;
            playing = true;
            position = 0;
            loopStart = 0;
            loopEnd = sound.LengthMs;
            loopCount = (sound.Mode & MODE.LOOP_NORMAL) != 0 ? -1 : 0;
            callback = null;
            if (!sound.Channels.Contains(this))
            {
                sound.Channels.Add(this);
            }
        }

        /// <summary>
        /// A channel whose sound is released stops with no END callback.
        /// </summary>
        internal void Free(Sound released)
        {
            if (sound == released)
            {
                callback = null;
                stop();
            }
        }

        public RESULT setVolume(float volume)
        {
            lock (System.Sync)
            {
                this.volume = volume;
                return RESULT.OK;
            }
        }

        public RESULT setPan(float pan)
        {
            lock (System.Sync)
            {
                this.pan = Math.Max(-1, Math.Min(1, pan));
                return RESULT.OK;
            }
        }

        public RESULT setMute(bool mute)
        {
            lock (System.Sync)
            {
                this.mute = mute;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// levels holds the share of the left and right input sent to that speaker. Only the front
        /// left and front right speakers reach the two channels of the mix.
        /// </summary>
        public RESULT setSpeakerLevels(SPEAKER speaker, float[] levels, int numlevels)
        {
            lock (System.Sync)
            {
                float[] copy = { levels[0], numlevels > 1 ? levels[1] : 0 };
                if (speaker == SPEAKER.FRONT_LEFT)
                {
                    frontLeftLevels = copy;
                }
                else if (speaker == SPEAKER.FRONT_RIGHT)
                {
                    frontRightLevels = copy;
                }
                return RESULT.OK;
            }
        }

        public RESULT setLoopPoints(uint loopstart, TIMEUNIT loopstarttype, uint loopend, TIMEUNIT loopendtype)
        {
            lock (System.Sync)
            {
                loopStart = loopstart;
                loopEnd = loopend;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// -1 loops for ever, 0 plays on to the end of the sound, n loops n more times.
        /// </summary>
        public RESULT setLoopCount(int loopcount)
        {
            lock (System.Sync)
            {
                loopCount = loopcount;
                return RESULT.OK;
            }
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            lock (System.Sync)
            {
                this.position = position;
                return RESULT.OK;
            }
        }

        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            lock (System.Sync)
            {
                position = (uint)this.position;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// True from playSound until the channel is stopped or its sound ends, paused or not.
        /// </summary>
        public RESULT isPlaying(ref bool isplaying)
        {
            lock (System.Sync)
            {
                isplaying = playing;
                return RESULT.OK;
            }
        }

        public RESULT stop()
        {
            lock (System.Sync)
            {
                if (playing)
                {
                    playing = false;
                    system.Ended(this, callback);
                }
                return RESULT.OK;
            }
        }

        public RESULT setCallback(CHANNEL_CALLBACK callback)
        {
            lock (System.Sync)
            {
                this.callback = callback;
                return RESULT.OK;
            }
        }

        /// <summary>
        /// numvalues magnitudes of the sound at the channel's position, from the input channel
        /// channeloffset, times the volume; zeros while it is silent.
        /// </summary>
        public RESULT getSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            lock (System.Sync)
            {
                Array.Clear(spectrumarray, 0, numvalues);
                AddSpectrum(spectrumarray, numvalues, channeloffset, windowtype, 1);
                return RESULT.OK;
            }
        }

        private bool Audible
        {
            get { return playing && !paused && !mute && !system.Master.Paused; }
        }

        internal void AddSpectrum(float[] spectrumarray, int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype, float gain)
        {
            if (Audible)
            {
                sound.AddSpectrum(sound.FrameAt(position), channeloffset, spectrumarray, numvalues, windowtype, volume * gain);
            }
        }

        /// <summary>
        /// Adds the next frames of this channel to the stereo mix (when there is one) and moves
        /// it on by their time, through its loop points, to the end of its sound.
        /// </summary>
        internal void Run(int frames, float[] mix)
        {
            if (paused)
            {
                return;
            }
            double frameMs = 1000.0 / system.Rate;
            if (mix == null)
            {
                Move(frames * frameMs);
                return;
            }
            float leftGain = volume * Math.Min(1, 1 - pan);
            float rightGain = volume * Math.Min(1, 1 + pan);
            for (int i = 0; i < frames && playing; i++)
            {
                if (!mute)
                {
                    long frame = sound.FrameAt(position);
                    float left = sound.Sample(frame, 0) * leftGain;
                    float right = sound.Sample(frame, 1) * rightGain;
                    mix[2 * i] += frontLeftLevels[0] * left + frontLeftLevels[1] * right;
                    mix[2 * i + 1] += frontRightLevels[0] * left + frontRightLevels[1] * right;
                }
                Move(frameMs);
            }
        }

        private void Move(double ms)
        {
            double next = position + ms;
            if (loopCount != 0 && loopEnd > loopStart && position < loopEnd && next >= loopEnd)
            {
                next = loopStart + (next - loopEnd);
                if (loopCount > 0)
                {
                    loopCount--;
                }
            }
            position = next;
            if (position >= sound.LengthMs)
            {
                position = sound.LengthMs;
                stop();
            }
        }
    }
}
