/*
 * WelmeTo settings made of a rights flag, a description object and a Guid id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToSettings
    {
        public bool HasRights { get; set; }

        public WelmeToSettingsDescription Description { get; set; }

        public Guid Id { get; set; }
    }
}
