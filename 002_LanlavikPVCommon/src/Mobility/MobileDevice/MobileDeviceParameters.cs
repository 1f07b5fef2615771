using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.MobileDevice
{
    /// <summary>
    /// What the mobile device wizard works with: the drive chosen (its id and letter), whether the device is to be
    /// initialised (DriveHasSoftwarePrepared values) and the logs of the tasks the wizard ran.
    /// </summary>
    public class MobileDeviceParameters
    {
        public LookupDriveInfo Drive { get; set; }

        public int? DriveId { get; set; }

        public string Letter { get; set; }

        public short? InitNewDevice { get; set; }

        public short? MandatoryInitDevice { get; set; }

        public List<Guid> TaskPVLogIds { get; set; }
    }
}
