/*
 * Holds build settings read through TPSerializeName, which maps each field to a snake_case key
 * such as "build_name" or "dummy_iap"; the flags are plain bools.
 */
namespace FendaDex
{
	public class BuildInfoData
	{
		[TPSerializeName("build_name")] public string buildName;
		[TPSerializeName("store")] public string store;
		[TPSerializeName("server_environment")] public string serverEnvironment;
		[TPSerializeName("debug")] public bool debug;
		[TPSerializeName("debug_tools")] public bool debugTools;
		[TPSerializeName("assertions")] public bool assertions;
		[TPSerializeName("dummy_iap")] public bool dummyIAP;
		[TPSerializeName("dummy_ads")] public bool dummyAds;
	}
}
