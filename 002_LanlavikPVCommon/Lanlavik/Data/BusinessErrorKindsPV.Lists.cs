namespace Lanlavik.Data
{
    /// <summary>Error kinds of the jobs on the lists, thirds and their synchronisation.</summary>
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>No error kind given.</summary>
        public const int Undefined = 0;

        public static partial class FieldRef
        {
            /// <summary>A period whose ending date is before its starting date.</summary>
            public const int DateToDate = 2005;
        }

        public static partial class SQL
        {
            /// <summary>The request sent to the database is not valid.</summary>
            public const int BadRequest = 3004;

            /// <summary>An update changed no row (the entity was not found).</summary>
            public const int NobodyUpdated = 3005;
        }

        public static partial class Sync
        {
            /// <summary>Conflicts met by the synchronisation on any entity of the lists.</summary>
            public static class CommonRef
            {
                /// <summary>An entity deleted on one side was modified on the other.</summary>
                public const int DeletedModified = 6101;

                /// <summary>The description data of an entity were deleted.</summary>
                public const int DescriptionDataDeleted = 6102;

                /// <summary>An entity was renamed with the name of an existing one.</summary>
                public const int RenamedExisting = 6103;

                /// <summary>The farm an entity refers to was deleted.</summary>
                public const int FarmDeleted = 6104;

                /// <summary>The farm group an entity refers to was deleted.</summary>
                public const int FarmGroupDeleted = 6105;
            }

            /// <summary>Conflicts of the synchronisation of cities.</summary>
            public static class CityRef
            {
                /// <summary>A deleted city had the code of an existing one.</summary>
                public const int DeletedExistingCityCode = 6201;
            }

            /// <summary>Conflicts of the synchronisation of farm labors.</summary>
            public static class FarmLaborRef
            {
                /// <summary>A deleted farm labor had the INSEE code of an existing one.</summary>
                public const int DeletedExistingInseeCode = 6301;

                /// <summary>The farm labor is still used.</summary>
                public const int UsedFarmLabor = 6302;

                /// <summary>The farm labor is used on another farm group.</summary>
                public const int UsedOnOhterFarmGroupFarmLabor = 6303;
            }

            /// <summary>Fertilisation calculations the synchronisation makes necessary.</summary>
            public class FertiRef
            {
                /// <summary>A burying delay changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForBurryingDelay = 6401;

                /// <summary>A burying mode changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForBurryingMode = 6402;

                /// <summary>A variety changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForVariety = 6403;

                /// <summary>A plot changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForPlot = 6404;

                /// <summary>A growth stage changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForGrowthStage = 6405;

                /// <summary>A fertilizer changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForFertilizer = 6406;

                /// <summary>A fertilizing plot changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForFertiPlot = 6407;

                /// <summary>A crop changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForCrop = 6408;

                /// <summary>An action changed: the fertilisation is to be calculated again.</summary>
                public const int FertiCalcForAction = 6409;
            }

            /// <summary>Conflicts of the synchronisation of supplies.</summary>
            public static class SupplyRef
            {
                /// <summary>The supply is used by actions.</summary>
                public const int ActionUsedSupply = 6501;

                /// <summary>The synchronised supply was associated with a supply of the referential.</summary>
                public const int AssociatedReferentialSupply = 6502;

                /// <summary>The synchronised supply could not be associated with a supply of the referential.</summary>
                public const int NotAssociatedReferentialSupply = 6503;
            }

            /// <summary>Errors of the synchronisation of the thirds.</summary>
            public static class ThirdRef
            {
                /// <summary>A third kind the device changed is used by data of the server (work, service, maintenance).</summary>
                public const int UsedThirdKind = 6801;
            }

            /// <summary>Errors of the synchronisation of the farms.</summary>
            public static class FarmRef
            {
                /// <summary>A deleted farm's code is that of an existing farm.</summary>
                public const int DeletedExistingFarmCode = 6901;

                /// <summary>A deleted farm's PACAGE number is that of an existing farm.</summary>
                public const int DeletedExistingPacage = 6902;

                /// <summary>A deleted farm's SIRET number is that of an existing farm.</summary>
                public const int DeletedExistingSiret = 6903;
            }

            /// <summary>Errors of the synchronisation of the equipments.</summary>
            public static class EquipmentRef
            {
                /// <summary>An equipment of the farm group is used.</summary>
                public const int UsedFarmGroupEquipment = 7001;

                /// <summary>An equipment of the company is used.</summary>
                public const int UsedCompanyEquipment = 7002;
            }

            /// <summary>Conflicts of the synchronisation of varieties.</summary>
            public static class VarietyRef
            {
                /// <summary>A deleted variety had the code of an existing one.</summary>
                public const int DeletedExistingVarietyCode = 6601;
            }
        }
    }
}
