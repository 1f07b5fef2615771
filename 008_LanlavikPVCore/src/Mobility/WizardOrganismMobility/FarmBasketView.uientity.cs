namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.Windows.Data;

    public partial class FarmBasketView : EntityViewBase<FarmBasket>
    {
    }
}
