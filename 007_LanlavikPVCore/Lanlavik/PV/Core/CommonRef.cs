using ErrorKinds = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef;

namespace Lanlavik.PV.Core
{
    /// <summary>The error kinds of the synchronisation conflicts common to every entity, under the short name the 007
    /// services give them (CommonRef.DeletedModified...): the same numbers as BusinessErrorKindsPV.Sync.CommonRef.</summary>
    /// <remarks>In Lanlavik.PV.Core, which encloses every namespace of the services; Lanlavik.PV.Core.Sync.CommonRef is
    /// the same for the services that name it from there (Sync.CommonRef).</remarks>
    public class CommonRef
    {
        protected CommonRef()
        {
        }

        public const int DeletedModified = ErrorKinds.DeletedModified;

        public const int DescriptionDataDeleted = ErrorKinds.DescriptionDataDeleted;

        public const int RenamedExisting = ErrorKinds.RenamedExisting;

        public const int FarmDeleted = ErrorKinds.FarmDeleted;

        public const int FarmGroupDeleted = ErrorKinds.FarmGroupDeleted;
    }
}
