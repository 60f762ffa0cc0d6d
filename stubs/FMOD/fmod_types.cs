// Stand-in for the FMOD sound engine, whose native library can't be had here: the types and
// values that the program uses. No sound reaches a device; see System.cs.
using System;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT,
        ERR_TAGNOTFOUND,
    }

    [Flags]
    public enum MODE : uint
    {
        LOOP_NORMAL = 0x1,
        _2D = 0x2,
        SOFTWARE = 0x4,
        CREATECOMPRESSEDSAMPLE = 0x8,
    }

    public enum TIMEUNIT
    {
        MS,
    }

    public enum SOUND_TYPE
    {
        UNKNOWN,
    }

    public enum SOUND_FORMAT
    {
        NONE,
        PCM16,
    }

    public enum DSP_FFT_WINDOW
    {
        TRIANGLE,
    }

    public enum SPEAKER
    {
        FRONT_LEFT,
        FRONT_RIGHT,
        FRONT_CENTER,
        LOW_FREQUENCY,
        BACK_LEFT,
        BACK_RIGHT,
        SIDE_LEFT,
        SIDE_RIGHT,
    }

    public enum SPEAKERMODE
    {
        RAW,
        MONO,
        STEREO,
        QUAD,
        SURROUND,
        _5POINT1,
        _7POINT1,
        SRS5_1_MATRIX,
        MYEARS,
    }

    public enum OUTPUTTYPE
    {
        AUTODETECT,
        WAVWRITER,
    }

    public enum INITFLAGS
    {
        NORMAL,
    }

    public enum DSP_RESAMPLER
    {
        LINEAR,
    }

    /// <summary>
    /// data points to the tag's text, an ANSI string owned by the sound until it is released.
    /// </summary>
    public struct TAG
    {
        public IntPtr data;
    }

    public struct GUID
    {
    }

    public class Error
    {
        public static string String(RESULT errcode)
        {
            switch (errcode)
            {
                case RESULT.OK:
                    return "No errors.";
                case RESULT.ERR_FILE_NOTFOUND:
                    return "File not found.";
                case RESULT.ERR_FORMAT:
                    return "Unsupported file or audio format.";
                case RESULT.ERR_TAGNOTFOUND:
                    return "The specified tag could not be found.";
                default:
                    return "Unknown error.";
            }
        }
    }
}
