/*
 * Wraps one model Channel as a bindable mixer strip and keeps three things in step: the model, the
 * FMOD playback channel and change notifications for the UI. Most setters first apply the value to
 * FMOD, then store it on the model, then raise PropertyChanged. Solo changes are also reported to
 * the main view model as a SetSoloMessage. Meter readings are only taken when a binding reads
 * VuMeterValueLeft or VuMeterValueRight, which UpdateVuMeterValues triggers. The FMOD channel and
 * sound are created as empty objects in the constructor and are exposed through FMODChannel and
 * FMODSound.
 */
using FMOD;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MultitrackPlayer.Model;
using System.Linq;
using MultitrackPlayer.Messages;
using MultitrackPlayer.Helpers;
using System;
using Channel = MultitrackPlayer.Model.Channel;
namespace MultitrackPlayer.ViewModel
{
    public class ChannelViewModel : ViewModelBase
    {
        protected Channel channel;
		private FMOD.Channel fmodChannel;
		private Sound fmodSound;
        private RelayCommand muteButtonCommand;
        private RelayCommand soloButtonCommand;
        private RelayCommand resetPanToCenterButtonCommand;
        private float vuMeterValueLeft;
        private float vuMeterValueRight;
        private bool saveMute;
        private bool displayVuMeterValue;

        public ChannelViewModel(Channel channel)
        {
			this.channel = channel;
			this.fmodChannel = new FMOD.Channel();
			this.fmodSound = new Sound();
        }

        public Channel Channel
        {
			get
			{
				return this.channel;
			}
        }

        #region General

        public int Order
        {
			get
			{
				return channel.Order;
			}
        }

        /// <summary>
        /// Pads single-digit orders to two characters, so 7 becomes "07" while 12 stays "12".
        /// </summary>
        public string OrderDisplay
        {
			get
			{
				int order = channel.Order;
				string display = order.ToString();
				if (order < 10)
				{
					display = "0" + display;
				}
				return display;
			}
        }

        public string Name
        {
			get
			{
				// The getter returns the name in upper case but the setter stores the value as
				// given, so reading back a name written as "Bass" gives "BASS".
				return channel.Name.ToUpper();
			}
			set
			{
				channel.Name = value;
				RaisePropertyChanged("Name");
			}
        }

        public string FilePath
        {
			get
			{
				return channel.FilePath;
			}
			set
			{
				channel.FilePath = value;
				RaisePropertyChanged("FilePath");
			}
        }

		
		
        #region Audio

        public float Volume
        {
			get
			{
				return channel.Volume;
			}
			set
			{
				// FMOD is updated before the model, so the audible volume and the stored value
				// change together before bindings are notified.
				FMODChannel.setVolume(value);
				channel.Volume = value;
				RaisePropertyChanged("Volume");
			}
        }

        public float Pan
        {
			get
			{
				return channel.Pan;
			}
			set
			{
				FMODChannel.setPan(value);
				channel.Pan = value;
				RaisePropertyChanged("Pan");
			}
        }

        public bool Solo
        {
			get
			{
				return channel.Solo;
			}
			set
			{
				// Turning solo on goes through the Mute setter, which also unmutes FMOD and clears
				// SaveMute. The message to the main handler is sent both when solo turns on and
				// when it turns off.
				if (value && this.Mute)
				{
					this.Mute = false;
				}
				channel.Solo = value;
				RaisePropertyChanged("Solo");

				SetSoloMessage m = new SetSoloMessage(this, value);
				ViewModelLocator.Main.SetSoloMessageHandler(m);
			}
        }
        public bool Mute
        {
			get
			{
				return channel.Mute;
			}
			set
			{
				this.FMODChannel.setMute(value);
				channel.Mute = value;
				// SaveMute always ends up equal to the new Mute value here, whereas AutoMute mutes
				// without touching SaveMute.
				if (value)
				{
					SaveMute = true;
				}
				else
				{
					SaveMute = false;
				}
				RaisePropertyChanged("Mute");
			}
        }

        public bool SaveMute
        {
			get
			{
				return this.Channel.SaveMute;
			}
			set
			{
				this.Channel.SaveMute = value;
				RaisePropertyChanged("SaveMute");
			}
        }

        public bool IsStereo
        {
			get
			{
				int numchannels = 0;
				SOUND_TYPE stype = SOUND_TYPE.UNKNOWN;
				SOUND_FORMAT format = SOUND_FORMAT.NONE;
				int bits = 0;
				// The format is queried from FMOD on every read, and only exactly two channels
				// counts as stereo, so mono or multichannel sounds give false.
				this.FMODSound.getFormat(ref stype, ref format, ref numchannels, ref bits);

				if (numchannels == 2) return true;
				else return false;
			}
        }
        #endregion

        #region Components
        public float VuMeterValueLeft
        {
			get
			{
				// Each read changes state. While display is off, the stored level drops by
				// SmoothRange per read and is clamped at 0, so how often the getter is read sets
				// how fast the meter falls.
				if (!this.DisplayVuMeterValue)
				{
					vuMeterValueLeft = vuMeterValueLeft - VuMeterHelper.SmoothRange;
					if (vuMeterValueLeft < 0)
					{
						vuMeterValueLeft = 0;
					}
				}
				else
				{
					float[] levels = new float[64];
					// Takes a 64-bin spectrum of input channel 0 and averages it, then lets
					// VuMeterHelper combine that average with the previous level.
					this.FMODChannel.getSpectrum(levels, 64, 0, DSP_FFT_WINDOW.TRIANGLE);

					float channelVolume = levels.Average();
					vuMeterValueLeft = VuMeterHelper.GetGraphicVolume(vuMeterValueLeft, channelVolume);
				}
				// The stored level is inverted against 150 for display, so a stored 40 is returned
				// as 110 and silence is returned as 150.
				return 150 - vuMeterValueLeft;
			}
        }

        public float VuMeterValueRight
        {
			get
			{
				if (!this.DisplayVuMeterValue)
				{
					vuMeterValueRight = vuMeterValueRight - VuMeterHelper.SmoothRange;
					if (vuMeterValueRight < 0)
					{
						vuMeterValueRight = 0;
					}
				}
				else
				{
					float[] levels = new float[64];
					// Same as the left meter, but reads the spectrum of input channel 1.
					this.FMODChannel.getSpectrum(levels, 64, 1, DSP_FFT_WINDOW.TRIANGLE);

					float channelVolume = levels.Average();
					vuMeterValueRight = VuMeterHelper.GetGraphicVolume(vuMeterValueRight, channelVolume);
				}
				return 150 - vuMeterValueRight;
			}
        }

        public bool DisplayVuMeterValue
        {
			get
			{
				return displayVuMeterValue;
			}
			set
			{
				displayVuMeterValue = value;
				// Both meters are notified so that bound views re-read them at once and switch
				// between the live level and the decay.
				RaisePropertyChanged("VuMeterValueRight");
				RaisePropertyChanged("VuMeterValueLeft");
			}
        }

		public FMOD.Channel FMODChannel
        {
			get
			{
				return fmodChannel;
			}
        }

        public Sound FMODSound
        {
			get
			{
				return fmodSound;
			}
		}
        #endregion

        #region Outputs

        public bool Out1
        {
			get
			{
				return channel.Out1;
			}
			set
			{
				channel.Out1 = value;
				// Passing inputCanal 1 gives levels {1, 0}, so only the first input channel
				// reaches the front-left speaker. CanPan is notified because it depends on Out1.
				this.FMODChannel.setSpeakerLevels(SPEAKER.FRONT_LEFT, this.ConvertBoolToSpeakerLevels(value, 1), 2);
				RaisePropertyChanged("Out1");
				RaisePropertyChanged("CanPan");
			}
        }
        public bool Out2
        {
			get
			{
				return channel.Out2;
			}
			set
			{
				channel.Out2 = value;
				// Passing inputCanal 2 gives {0, 1}, so only the second input channel reaches
				// front-right.
				this.FMODChannel.setSpeakerLevels(SPEAKER.FRONT_RIGHT, this.ConvertBoolToSpeakerLevels(value, 2), 2);
				RaisePropertyChanged("Out2");
				RaisePropertyChanged("CanPan");
			}
        }

        public bool Out3
        {
			get
			{
				return channel.Out3;
			}
			set
			{
				channel.Out3 = value;
				// Outputs 3 to 8 use the default inputCanal 3, which gives {1, 1} and sends both
				// input channels to the speaker.
				this.FMODChannel.setSpeakerLevels(SPEAKER.FRONT_CENTER, this.ConvertBoolToSpeakerLevels(value), 2);
				RaisePropertyChanged("Out3");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool Out4
        {
			get
			{
				return channel.Out4;
			}
			set
			{
				channel.Out4 = value;
				this.FMODChannel.setSpeakerLevels(SPEAKER.LOW_FREQUENCY, this.ConvertBoolToSpeakerLevels(value), 2); // LFE
				RaisePropertyChanged("Out4");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool Out5
        {
			get
			{
				return channel.Out5;
			}
			set
			{
				channel.Out5 = value;
				this.FMODChannel.setSpeakerLevels(SPEAKER.BACK_LEFT, this.ConvertBoolToSpeakerLevels(value), 2);
				RaisePropertyChanged("Out5");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool Out6
        {
			get
			{
				return channel.Out6;
			}
			set
			{
				channel.Out6 = value;
				this.FMODChannel.setSpeakerLevels(SPEAKER.BACK_RIGHT, this.ConvertBoolToSpeakerLevels(value), 2);
				RaisePropertyChanged("Out6");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool Out7
        {
			get
			{
				return channel.Out7;
			}
			set
			{
				channel.Out7 = value;
				this.FMODChannel.setSpeakerLevels(SPEAKER.SIDE_LEFT, this.ConvertBoolToSpeakerLevels(value), 2);
				RaisePropertyChanged("Out7");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool Out8
        {
			get
			{
				return channel.Out8;
			}
			set
			{
				channel.Out8 = value;
				this.FMODChannel.setSpeakerLevels(SPEAKER.SIDE_RIGHT, this.ConvertBoolToSpeakerLevels(value), 2);
				RaisePropertyChanged("Out8");
				RaisePropertyChanged("HasMoreOutputsThan1And2");
			}
        }

        public bool CanPan
        {
			get
			{
				// Panning is offered only when the channel is routed to both front outputs.
				return this.Out1 && this.Out2;
			}
        }

        public bool HasMoreOutputsThan1And2
        {
			get
			{
				return (Out3 || Out4 || Out5 || Out6 || Out7 || Out8);
			}
        }

        #endregion

        #endregion

        #region Methods

        public void UpdateVuMeterValues()
        {
			// Raising these notifications makes bindings call the meter getters, which is where
			// the spectrum is sampled or the decay is applied.
			RaisePropertyChanged("VuMeterValueLeft");
			RaisePropertyChanged("VuMeterValueRight");
        }

        #endregion

        #region Commands

        public RelayCommand MuteButtonCommand
        {
            get
            {
                // Each command is created on first access and then cached, so bindings always
                // receive the same instance.
                if (muteButtonCommand == null)
                {
                    muteButtonCommand = new RelayCommand(DoMute);
                }
                return muteButtonCommand;
            }
        }

        public RelayCommand SoloButtonCommand
        {
            get
            {
                if (soloButtonCommand == null)
                {
                    soloButtonCommand = new RelayCommand(DoSolo);
                }
                return soloButtonCommand;
            }
        }

        public RelayCommand ResetPanToCenterButtonCommand
        {
            get
            {
                if (resetPanToCenterButtonCommand == null)
                {
                    resetPanToCenterButtonCommand = new RelayCommand(DoResetPanToCenter);
                }
                return resetPanToCenterButtonCommand;
            }
        }

		

		/// <summary>
		/// Mutes the channel like the Mute setter does, but leaves SaveMute as it was.
		/// </summary>
		public void AutoMute()
		{
			FMODChannel.setMute(true);
        	channel.Mute = true;
        	RaisePropertyChanged("Mute");
		}

        public void ResetDefaults()
        {
			Volume = Channel.DefaultVolume;
			Solo = Channel.DefaultSolo;
			// Mute is assigned after Solo, so the default mute state holds even if setting solo
			// cleared it.
			Mute = Channel.DefaultMute;
        }

        public void ResetLast(Channel lastChannel)
        {
			Volume = lastChannel.Volume;
			Solo = lastChannel.Solo;
			Mute = lastChannel.Mute;
			// SaveMute is restored last, because the Mute setter just above overwrote it to match
			// Mute.
			SaveMute = lastChannel.SaveMute;
        }

        /// <summary>
        /// The parameter is another view model, not the model field. Each assignment goes through
        /// an Out setter, so the FMOD speaker routing is reapplied as well as copied.
        /// </summary>
        public void InitOutputs(ChannelViewModel channel)
        {
			Out1 = channel.Out1;
			Out2 = channel.Out2;
			Out3 = channel.Out3;
			Out4 = channel.Out4;
			Out5 = channel.Out5;
			Out6 = channel.Out6;
			Out7 = channel.Out7;
			Out8 = channel.Out8;
        }

        #endregion

        #region Private Methods

        private void DoMute()
        {
			Mute = !Mute;
        }

        private void DoSolo()
        {
			Solo = !Solo;
        }

        private void DoResetPanToCenter()
        {
			Pan = 0;
        }

        private float ConvertBoolToSpeakerMix(bool value)
        {
			return value ? 1 : 0;
        }

        /// <summary>
        /// Builds one level per input channel, first and second, for the speaker given to
        /// setSpeakerLevels. False always yields {0, 0}, which is silence. True yields {1, 0} for
        /// 1, {0, 1} for 2 and {1, 1} for 3. Any other inputCanal also leaves {0, 0}.
        /// </summary>
        private float[] ConvertBoolToSpeakerLevels(bool value, int inputCanal = 3)
        {
			float[] levels = new float[2];
			if (value)
			{
				switch (inputCanal)
				{
				    case (1): 
						levels[0] = 1;
						levels[1] = 0; 
						break;
				    case (2): 
						levels[0] = 0; 
						levels[1] = 1; 
						break;
					case (3): 
						levels[0] = 1; 
						levels[1] = 1;
						break;
				}
			}
			return levels;
        }

        #endregion
    }
}
