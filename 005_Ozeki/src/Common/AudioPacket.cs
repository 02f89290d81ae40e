/*
 * Audio chunk in sequential layout: a native data pointer, its size and a timestamp.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Common;

[StructLayout(LayoutKind.Sequential)]
public struct AudioPacket
{
	public IntPtr DataPtr;
	public int DataSize;
	public double TimeStamp;
}
