/*
 * Plain holder for a list of parallel event strings, with no loading method of its own.
 */
using System.Collections.Generic;

namespace Valroren.RemoteConfig
{
	public class DLCRemoteConfig
	{
		public List<string> parallelEvents;
	}
}
