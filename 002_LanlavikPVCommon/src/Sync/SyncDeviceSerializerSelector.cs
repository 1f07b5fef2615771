/*
 * Gives a new SyncSerializer only for the Smartphone device kind; any other kind throws
 * NotSupportedException.
 */
using System;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync.Smartphone;

namespace Lanlavik.PV.Common.Sync
{
	public class SyncDeviceSerializerSelector
	{
		public DeviceSyncKind DeviceSyncKind { get; set; }

		public ISyncSerializer Select()
		{
			if (DeviceSyncKind == DeviceSyncKind.Smartphone)
				return new SyncSerializer();

			throw new NotSupportedException();
		}
	}
}
