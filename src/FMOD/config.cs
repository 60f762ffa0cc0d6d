/*
 * Declares FMOD interop shapes: a struct describing one asynchronous read request and its outcome,
 * and delegate signatures for 3D rolloff and channel event callbacks.
 */
using System;

namespace FMOD
{
    public struct ASYNCREADINFO
    {
        public IntPtr handle;
        public UInt32 offset;
        public UInt32 sizebytes;
        public Int32 priority;
        public IntPtr buffer;
        public uint bytesread;
        public FMOD.RESULT result;
        public IntPtr userdata;
    }
    public delegate float CB_3D_ROLLOFFCALLBACK(IntPtr channelraw, float distance);
    public delegate FMOD.RESULT CHANNEL_CALLBACK(IntPtr channelraw, CHANNEL_CALLBACKTYPE type, IntPtr commanddata1, IntPtr commanddata2);

}
