namespace Lanlavik.PV.Core.Supply
{
   using SupplyCommonEntity = Lanlavik.PV.Common.Supply.Supply;

   public partial class SupplyHelperService
   {
      /// <summary>
      /// Renvoie le moteur de règles des fournitures standard
      /// </summary>
      /// <returns>Un moteur de règles</returns>
      protected override SupplyRuleService<SupplyCommonEntity> MakeRuleService()
      {
         return new SupplyRuleService();
      }
   }
}
