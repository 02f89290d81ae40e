/*
 * Chooses whether H.264 key frames are placed automatically or at intervals.
 */
namespace Ozeki.Common;

public enum H264_Key_Frame_Control_Method
{
	H264_KFCM_AUTO,
	H264_KFCM_INTERVAL
}
