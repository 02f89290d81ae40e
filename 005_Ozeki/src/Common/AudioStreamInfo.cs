/*
 * Audio format in sequential layout: channel count, sample rate and bits per sample.
 */
using System.Runtime.InteropServices;

namespace Ozeki.Common;

[StructLayout(LayoutKind.Sequential)]
public struct AudioStreamInfo
{
    public int Channels;
    public int SampleRate;
    public int BitsPerSample;
}
