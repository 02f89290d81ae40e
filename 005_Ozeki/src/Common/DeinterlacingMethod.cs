/*
 * Selects a deinterlacing method; zero means none, and the other values name specific techniques.
 */
namespace Ozeki.Common;

public enum DeinterlacingMethod
{
	NO_DEINTERLACING = 0,
	DEINTERLACING_DUPLICATE = 1,
	DEINTERLACING_BLEND = 2,
	DEINTERLACING_MEDIAN = 3,
	DEINTERLACING_EDGE_DETECT = 4,
	DEINTERLACING_MEDIAN_THRESHOLD = 5,
	DEINTERLACING_CAVT = 6
}
