/*
 * Reads and writes sync payloads as JSON through JSONHelper, and drops null-valued members when
 * writing.
 */
using System.IO;

using Newtonsoft.Json;

using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.Sync.Smartphone
{
	public sealed class SyncSerializer : ISyncSerializer
	{
		public T Deserialize<T>(Stream stream) where T : new()
		{
			return JSONHelper.Deserialize<T>(stream);
		}

		public void Serialize(object data, Stream stream)
		{
			// Null handling applies only to writing; reading uses no settings here.
			JsonSerializerSettings settings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			};

			JSONHelper.Serialize(data, stream, false, settings);
		}
	}
}
