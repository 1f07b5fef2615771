using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView : EntityViewBase<Common.Fertilizing.OADValidating>
    {
        /// <summary>
        /// Nom de l'exploitation
        /// </summary>
        public string FarmName
        {
            get
            {
                if (!FarmId.IsNullOrEmpty())
                {
                    var farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(FarmId);
                    if (farm != null && !string.IsNullOrEmpty(farm.Name))
                    {
                        return farm.Name;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Année de la campagne fertilisation
        /// </summary>
        public int HarvestYear
        {
            get
            {
                if (!HarvestYearId.IsNullOrEmpty())
                {
                    var harvestYear = Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId);
                    if (harvestYear != null)
                    {
                        return harvestYear.YearId;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Date de validation de l'ordonnance de validation de fertilisation
        /// </summary>
        public string ValidatingDate { get { return CommonRule.GetLocalizedStringDate(ValidatingDateFull); } }

        public string ConfirmMessage { get { return ApplicationResources.Instance.GetString("Core.Fertilizing.OADValidating.InputOADValidatingForm.ConfirmLabel", EnumHelper.GetResourceString(OADValidateFertilizingKind)); } }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Fertilizing.OADValidating, OADValidatingView> OADValidatingViewInstance = new();

    }
}
