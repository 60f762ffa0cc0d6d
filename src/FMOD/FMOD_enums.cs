using System.Runtime.InteropServices;

namespace FMOD
{
	/*	
        FMOD Global system constants. 
	*/

    public enum CHANNEL_CALLBACKTYPE : int
    {
        /// <summary>
        /// The values count up from 0 and must stay in the order the native library uses.
        /// </summary>
        END = 0,                    
        VIRTUALVOICE,               
        SYNCPOINT,                  
        OCCLUSION,                  
        MAX,                        
    };

    public enum CHANNELINDEX
    {
        /// <summary>
        /// Negative values are sentinels, not real channel indices.
        /// </summary>
        FREE                      = -1,   /* For a channel index, FMOD chooses a free voice using the priority system. */
        REUSE                     = -2,   /* For a channel index, FMOD reuses the voice that was previously returned when playing the sound. */
    };

    /// <summary>
    /// These are bit flags, combined with bitwise OR.
    /// </summary>
    public enum CAPS : int
    {
        NONE                       = 0x00000000,   /* Device has no special capabilities. */
        HARDWARE                   = 0x00000001,   /* Device supports hardware mixing. */
        HARDWARE_EMULATED          = 0x00000002,   /* Device uses software emulation.  This can be as a result of sound card not actually having a capability, or a sound card's driver not reporting the cap correctly.  Using FMOD_INIT_DISABLE_DOLBY_DIGITAL,  FMOD_INIT_HRTF_LOWPASS or FMOD_DSP_RESAMPLER_LINEAR will avoid this emulation and use FMOD's software versions. */
        OUTPUT_MULTICHANNEL        = 0x00000004,   /* Device supports multichannel output, ie greater than 2 channels.  */
        OUTPUT_FORMAT_PCM8         = 0x00000008,   /* Device supports 8 bit integer PCM output. */
        OUTPUT_FORMAT_PCM16        = 0x00000010,   /* Device supports 16 bit integer PCM output. */
        OUTPUT_FORMAT_PCM24        = 0x00000020,   /* Device supports 24 bit integer PCM output. */
        OUTPUT_FORMAT_PCM32        = 0x00000040,   /* Device supports 32 bit integer PCM output. */
        OUTPUT_FORMAT_PCMFLOAT     = 0x00000080,   /* Device supports floating point PCM output. */
        REVERB_LIMITED             = 0x00002000    /* Device supports limited reverb in hardware.  e.g. EAX2/I3DL2 reverb, but not EAX3/I3DL2 REVERB_CHANNELPROPERTIES. */
    };

    /// <summary>
    /// The layout must match the native struct. SizeConst fixes each array at 100 entries for
    /// marshaling, whatever numtracks says.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct CDTOC
    {
        public int numtracks;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=100)] public int[] min;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=100)] public int[] sec;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=100)] public int[] frame;
    };
}
