/*
 * A log that can be switched on or off; GetHeads returns its recorded messages as a list.
 */
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Camera;

public interface IRtspLog
{
	bool Enabled { get; set; }
	List<OzLogMessage> GetHeads();
}
