namespace Lanlavik.PV.Core.Wanaka.InputWanakaOffer
{
  using System;
  using System.Collections.Generic;
  using Lanlavik.Data;
  using Lanlavik.PV.Common.Wanaka;
  using Lanlavik.PV.Core.Wanaka.Lookups;
  using Lanlavik.ServiceModel;
  using Lanlavik.Windows.Data.PropertyDescription;

  /// <summary>
  /// Added patch to Lanlavik.PV.Core.Wanaka.InputWanakaOffer.WanakaOfferView_Generated.cs
  /// </summary>
  public partial class WanakaOfferView
  {
    // The handlers sit on shared static descriptors and read the edited view from their
    // arguments, so they are attached only once.
    static WanakaOfferView()
    {
      // EntityInstance 'WanakaOfferView'
      WanakaOfferView.WanakaOfferViewInstance.Validating += WanakaOfferViewInstance_Validating;

      // Custom code to handle NationalOfferId change.
      NationalOfferIdProperty.Changed += NationalOfferIdProperty_Changed;
      // Both handlers hang off the shared descriptor, so the Changing check runs before any value
      // is accepted and Changed only runs once it is.
      NationalOfferIdProperty.Changing += NationalOfferIdProperty_Changing;
    }

    #region NationalOfferIdProperty_Changing
    private static void NationalOfferIdProperty_Changing( object sender, UpdatablePropertyChangingEventArgs<WanakaOffer, WanakaOfferView, Nullable<Guid>> e )
    {
      // The lock applies only while editing an entity that already has a national offer; a new
      // offer may pick or swap one freely.
      if( e.EntityView.IsEditing == true )
      {
        // We can change 'NationalOfferId' only if it is null.
        if( e.CurrentValue != null )
        {
          // We are in editing and there is already a 'NationalOfferId', so 'NationalOfferId' cannot be removed.
          if( e.ProposedValue == null )
          {
            // Clearing the offer is refused at once, without asking the order service.
            e.BusinessResult.AddError( () => e.EntityView.NationalOfferId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOfferForm.NationalOfferIdRequired" );
            return;
          }

          // Orders are looked up by this offer's own Id; a single existing order is enough to
          // block the change.
          BusinessResult<List<WanakaOrder>> loadResult = ServiceProviderHelper<IInputWanakaOrderService>.Instance.LoadOrders( new WanakaOrderFilter()
          {
            OfferIds = new List<Guid>()
            {
              e.EntityView.Id
            }
          } );

          e.EntityView.CheckBusinessResult( loadResult );

          // A null order list counts as no orders, so the change is allowed.
          if( ( loadResult.Value != null ) && ( loadResult.Value.Count > 0 ) )
          {
            // Cannot change offerId if there are orders.
            e.BusinessResult.AddError( () => e.EntityView.NationalOfferId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOfferForm.CantChangeOfferId" );
          }
        }
      }
    }
    #endregion NationalOfferIdProperty_Changing

    #region NationalOfferIdProperty_Changed
    private static void NationalOfferIdProperty_Changed( Object sender, UpdatablePropertyChangedEventArgs<WanakaOffer, WanakaOfferView, Nullable<Guid>> e )
    {
      // Clearing the national offer leaves the copied values in place.
      if( e.CurrentValue != null )
      {
        // Every field below is overwritten from the national offer, including any Name or Code
        // already typed in.
        WanakaOffer nationalOffer = e.EntityView.Module.InstanceFor<LookupOfferDataProvider>( LookupOfferDataProvider.Description ).KeyToEntity( e.CurrentValue.Value );

        e.EntityView.BotanicalSpeciesIds = nationalOffer.BotanicalSpeciesIds;
        e.EntityView.Code = nationalOffer.Code;
        e.EntityView.Name = nationalOffer.Name;
        e.EntityView.NeedOrganicIntakeFertilizingInfo = nationalOffer.NeedOrganicIntakeFertilizingInfo;
        e.EntityView.NeedRiskOfLodgingInfo = nationalOffer.NeedRiskOfLodgingInfo;
        e.EntityView.NeedStageGrowthInfo = nationalOffer.NeedStageGrowthInfo;
        e.EntityView.NumberOfDeliveries = nationalOffer.NumberOfDeliveries;
      }
    }
    #endregion NationalOfferIdProperty_Changed

    /// <summary>
    /// Validates the instance form 'WanakaOfferView'
    /// </summary>
    private static void WanakaOfferViewInstance_Validating( Object sender, EntityInstancePropertyValidatingEventArgs<WanakaOffer, WanakaOfferView> e )
    {
      // NationalOfferId must not be null.
      if( e.EntityView.NationalOfferId == null )
      {
        // Errors add up, so a missing offer and a missing name are reported together.
        e.BusinessResult.AddError( () => e.EntityView.NationalOfferId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOfferForm.NationalOfferIdRequired" );
      }

      // Name must not be empty.
      if( String.IsNullOrEmpty( e.EntityView.Name ) == true )
      {
        e.BusinessResult.AddError( () => e.EntityView.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOfferForm.WanakaOfferNameRequired" );
      }
    }
  } //End Class
} //End Namespace
