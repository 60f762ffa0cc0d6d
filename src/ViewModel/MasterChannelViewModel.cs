/*
 * Exposes the FMOD master channel group to data binding. Volume is read from and written to the
 * group on every access. Mute is kept in a field and pushed to the group. Each meter getter
 * recomputes a level whenever a binding reads it, so the meters move only when UpdateVuMeters or
 * DisplayVuMeterValue raises change notifications. Cleanup releases the group, after which none of
 * these members may be used.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using FMOD;
using MultitrackPlayer.Helpers;

namespace MultitrackPlayer.ViewModel
{
    public class MasterChannelViewModel : ViewModelBase
    {
        #region Attributes

        private FMOD.ChannelGroup masterGroup;
        private float volume;
        private float vuMeterValueRight;
        private float vuMeterValueLeft;
        private bool displayVuMeterValue; // VuMeters are not displayed by default
        private bool mute;

        private RelayCommand muteButtonCommand;

        #endregion

        #region Constructors         

        public MasterChannelViewModel(FMOD.ChannelGroup channelGroup)
        {
            this.FMODChannelGroup = channelGroup;
        }

        #endregion
        #region Masterchannel Properties

        public FMOD.ChannelGroup FMODChannelGroup
        {
            get
            {
                return masterGroup;
            }
            set
            {
                masterGroup = value;
                RaisePropertyChanged("FMODChannelGroup");
            }
        }

        public float Volume
        {
            get
            {
                // The field is only a buffer for the FMOD call; the value always comes from the
                // group.
                masterGroup.getVolume(ref volume);
                return volume;
            }
            set
            {
                // Nothing is stored locally; the next read queries the group again.
                masterGroup.setVolume(value);
                RaisePropertyChanged("Volume");
            }
        }

        public bool Mute
        {
            get
            {
                // Returns the value last set through this property; the group's mute state is not
                // queried.
                return mute;
            }
            set
            {
                this.FMODChannelGroup.setMute(value);
                mute = value;
                RaisePropertyChanged("Mute");
            }
        }

        public RelayCommand MuteButtonCommand
        {
            get
            {
                if (this.muteButtonCommand == null)
                    this.muteButtonCommand = new RelayCommand(DoMute);

                return this.muteButtonCommand;
            }
        }

        public float VuMeterValueLeft
        {
            get
            {
                // While hidden, each read lowers the stored level by SmoothRange and stops at 0,
                // so the meter falls away gradually instead of vanishing.
                if (!DisplayVuMeterValue)
                {
                    vuMeterValueLeft -= VuMeterHelper.SmoothRange;
                    if (vuMeterValueLeft < 0)
                        vuMeterValueLeft = 0;
                }
                else
                {
                    // 64 = fftsize in FMOD EX examples
                    float[] spectrumData = new float[64];
                    // The channel offset picks the left output here, 0, and the right output in
                    // VuMeterValueRight, 1. The 64 bins are averaged, and GetGraphicVolume maps
                    // that average to 0–150: an average of 0.01 gives 10·log10(0.01)·2/100 = -0.4,
                    // then (1 - 0.4)·150 = 90, moved at most SmoothRange away from the previous
                    // value.
                    this.FMODChannelGroup.getSpectrum(spectrumData, 64, 0, DSP_FFT_WINDOW.TRIANGLE);
                    float newValue = spectrumData.Average();
                    vuMeterValueLeft = VuMeterHelper.GetGraphicVolume(vuMeterValueLeft, newValue);
                }

                // The result is inverted, so a stored level of 90 returns 60 and a silent meter
                // returns 150.
                return 150 - vuMeterValueLeft;
            }
        }

        public float VuMeterValueRight
        {
            get
            {
                if (!DisplayVuMeterValue)
                {
                    vuMeterValueRight -= VuMeterHelper.SmoothRange;
                    if (vuMeterValueRight < 0)
                        vuMeterValueRight = 0;
                }
                else
                {
                    // 64 = fftsize in FMOD EX examples
                    float[] spectrumData = new float[64];
                    this.FMODChannelGroup.getSpectrum(spectrumData, 64, 1, DSP_FFT_WINDOW.TRIANGLE);
                    float newValue = spectrumData.Average();
                    vuMeterValueRight = VuMeterHelper.GetGraphicVolume(vuMeterValueRight, newValue);
                }

                return 150 - vuMeterValueRight;
            }
        }

        #endregion
        #region Masterchannel RelayCommands

        private void DoMute()
        {
            // Toggle mute
            Mute = !Mute;
        }

        #endregion

        public bool DisplayVuMeterValue
        {
            get
            {
                return displayVuMeterValue;
            }
            set
            {
                this.displayVuMeterValue = value;

                // Update vumeter values immediately after changing this value
                RaisePropertyChanged("VuMeterValueRight");
                RaisePropertyChanged("VuMeterValueLeft");
            }
        }

        /// <summary>
        /// Each call moves each meter by at most SmoothRange, so how fast the meters respond
        /// depends on how often this is called.
        /// </summary>
        public void UpdateVuMeters()
        {
            RaisePropertyChanged("VuMeterValueLeft");
            RaisePropertyChanged("VuMeterValueRight");
        }

        public override void Cleanup()
        {
            // Release fmod group object
            masterGroup.release();
        }

    }
}
