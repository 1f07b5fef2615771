/*
 * A settings record keyed by a Guid Id, holding a HasRights flag and a description object with its
 * details.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Karnott
{
    public class KarnottSettings
    {
        public Guid Id { get; set; }

        public bool HasRights { get; set; }

        public KarnottSettingsDescription Description { get; set; }
    }
}
