namespace Lanlavik.PV.Core.Wanaka.InputWanakaOffer
{
  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using Lanlavik.Data;
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using Bellatro = Lanlavik.PV.Common.Wanaka;

  public partial class WanakaOfferView : EntityViewBase<Bellatro.WanakaOffer>
  {
    #region DescriptorsAndInstances
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0"  )]
    public static readonly EntityInstanceProperty<Bellatro.WanakaOffer, WanakaOfferView> WanakaOfferViewInstance = new EntityInstanceProperty<Bellatro.WanakaOffer, WanakaOfferView>();
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Guid> IdProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Guid>("Id");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<System.Guid>> NationalOfferIdProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<System.Guid>>("NationalOfferId");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, string> NameProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, string>("Name");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, string> CodeProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, string>("Code");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityListPrimitiveProperty<Bellatro.WanakaOffer, WanakaOfferView, int> BotanicalSpeciesIdsProperty = new EntityListPrimitiveProperty<Bellatro.WanakaOffer, WanakaOfferView, int>("BotanicalSpeciesIds");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>> IsVisibleProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>>("IsVisible");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>> NeedStageGrowthInfoProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>>("NeedStageGrowthInfo");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>> NeedRiskOfLodgingInfoProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>>("NeedRiskOfLodgingInfo");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<int>> NumberOfDeliveriesProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<int>>("NumberOfDeliveries");
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public static readonly EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>> NeedOrganicIntakeFertilizingInfoProperty = new EntityValueProperty<Bellatro.WanakaOffer, WanakaOfferView, System.Nullable<bool>>("NeedOrganicIntakeFertilizingInfo");
    #endregion Descriptors
    #region Instance Properties
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Guid Id { get { return GetValue(IdProperty); } set { SetValue(IdProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<System.Guid> NationalOfferId { get { return GetValue(NationalOfferIdProperty); } set { SetValue(NationalOfferIdProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public string Name { get { return GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public string Code { get { return GetValue(CodeProperty); } set { SetValue(CodeProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Collections.Generic.IList<int> BotanicalSpeciesIds { get { return GetValue(BotanicalSpeciesIdsProperty); } set { SetValue(BotanicalSpeciesIdsProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<bool> IsVisible { get { return GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<bool> NeedStageGrowthInfo { get { return GetValue(NeedStageGrowthInfoProperty); } set { SetValue(NeedStageGrowthInfoProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<bool> NeedRiskOfLodgingInfo { get { return GetValue(NeedRiskOfLodgingInfoProperty); } set { SetValue(NeedRiskOfLodgingInfoProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<int> NumberOfDeliveries { get { return GetValue(NumberOfDeliveriesProperty); } set { SetValue(NumberOfDeliveriesProperty, value); } }
    [GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
    public System.Nullable<bool> NeedOrganicIntakeFertilizingInfo { get { return GetValue(NeedOrganicIntakeFertilizingInfoProperty); } set { SetValue(NeedOrganicIntakeFertilizingInfoProperty, value); } }
    #endregion Instance Properties
  }
}
