// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.CheckVolumes.CheckUsedVolumesBase: what an application
// counts of the volumes its licence limits. The application registers its class once; the framework's licence check creates it
// to collect the volumes used.
using System;
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence.CheckVolumes
{
    public abstract class CheckUsedVolumesBase
    {
        /// <summary>The class registered by the application.</summary>
        public static Type CheckUsedVolumeClass { get; private set; }

        /// <summary>Registers the application's class; it must derive from CheckUsedVolumesBase and be creatable.</summary>
        public static void SetCheckUsedVolumeClass(Type checkUsedVolumeClass)
        {
            ArgumentNullException.ThrowIfNull(checkUsedVolumeClass);
            if (!typeof(CheckUsedVolumesBase).IsAssignableFrom(checkUsedVolumeClass) || checkUsedVolumeClass.IsAbstract)
                throw new ArgumentException("The class must be a concrete CheckUsedVolumesBase.", nameof(checkUsedVolumeClass));
            CheckUsedVolumeClass = checkUsedVolumeClass;
        }

        /// <summary>Fills the value of each volume asked for (by its code).</summary>
        public abstract BusinessResult CollectUsedVolumes(UsedVolumeCollection usedVolumes);

        /// <summary>Fills the value of each volume asked for, for the given month.</summary>
        public abstract BusinessResult CollectMonthlyUsedVolumes(DateTime month, UsedVolumeCollection usedVolumes);
    }
}
