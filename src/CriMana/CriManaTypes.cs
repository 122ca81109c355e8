/*
 * Plain data types for movie playback: alpha and codec kinds, audio stream facts, and cue event
 * points whose strings stay as native pointers with sizes.
 */
using System;

namespace CriMana
{
    public enum AlphaType
    {
        CompoOpaq = 0,
        CompoAlphaFull = 1,
        CompoAlpha3Step = 2,
        CompoAlpha32Bit = 3,
    }

    public struct AudioInfo
    {
        public uint samplingRate;
        public uint numChannels;
        public uint totalSamples;
    }

    /// <summary>
    /// Values are not contiguous, and casting any other number to CodecType succeeds without error.
    /// </summary>
    public enum CodecType
    {
        Unknown = 0,
        SofdecPrime = 1,
        H264 = 5,
        VP9 = 9,
    }

    public struct EventPoint
    {
        /// <summary>
        /// Read cueName and paramString as native memory, each with the length in the size field
        /// after it.
        /// </summary>
        public IntPtr cueName;
        public uint cueNameSize;
        public ulong time;
        public ulong tunit;
        public int type;
        public IntPtr paramString;
        public uint paramStringSize;
        public uint cntCallback;
    }
}
