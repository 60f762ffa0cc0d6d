using System;

namespace FMOD
{
    /// <summary>
    /// The field order and sizes must match the native async read struct.
    /// </summary>
    public struct ASYNCREADINFO
    {
        public System.IntPtr handle;
        public System.UInt32 offset;
        public System.UInt32 sizebytes;
        public System.Int32 priority;
        public System.IntPtr buffer;
        public uint bytesread;
        public FMOD.RESULT result;
        public System.IntPtr userdata;
    }
    /// <summary>
    /// Delegates passed to native code must be kept referenced while in use, or the garbage
    /// collector can reclaim them.
    /// </summary>
    public delegate float CB_3D_ROLLOFFCALLBACK(System.IntPtr channelraw, float distance);
    public delegate FMOD.RESULT CHANNEL_CALLBACK(System.IntPtr channelraw, CHANNEL_CALLBACKTYPE type, System.IntPtr commanddata1, System.IntPtr commanddata2);

}
