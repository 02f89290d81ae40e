/*
 * Holds the whole message strings that TCPDepacketizer's string path cuts from text, plus the
 * unfinished tail, which starts empty.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	internal class DepacketizerResult
	{
		public List<string> Messages { get; set; }
		public string Remaining { get; set; }

		public DepacketizerResult()
		{
			Messages = new List<string>();
			Remaining = "";
		}
	}
}
