/*
 * H.264 rate control modes: quantizer, constant or variable bitrate, debug, and slice variants.
 */
namespace Ozeki.Common;

public enum H264_Rate_Control_Method
{
	H264_RCM_QUANT,
	H264_RCM_CBR,
	H264_RCM_VBR,
	H264_RCM_DEBUG,
	H264_RCM_CBR_SLICE,
	H264_RCM_VBR_SLICE
}
