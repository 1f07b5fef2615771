/*
 * Defines the lookup stack for islet PAC motivations. LookupIsletPACMotivationView exposes five
 * entity values through property descriptors. The data provider loads the full list once from the
 * parcels service and caches it at client scope. The lookup module reads its entities and key
 * lookups from that provider. It shows each entry by its Name, and it turns on error messages in
 * filtering only once the typed criteria are long enough.
 */
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public class LookupEntityView<T> : EntityViewBase<T> where T : LookupEntity
    {
        #region Instances

        /// <summary>
        /// A static field in a generic class exists once per closed type, so each T gets its own
        /// instance descriptor.
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityInstanceProperty<T, LookupEntityView<T>> LookupEntityViewInstance
            = new Windows.Data.PropertyDescription.EntityInstanceProperty<T, LookupEntityView<T>>();

        #endregion Instances
    }

    public class LookupIsletPACMotivationView : LookupEntityView<LookupIsletPACMotivation>
    {
        #region Instances

        /// <summary>
        /// A separate instance descriptor keyed on the concrete view type. It sits alongside the
        /// one inherited from LookupEntityView.
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityInstanceProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView> LookupIsletPACMotivationViewInstance
            = new Windows.Data.PropertyDescription.EntityInstanceProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView>();

        #endregion Instances

        #region Properties

        /// <summary>
        /// The string passed to each descriptor is the key of the entity value. The wrapper
        /// properties below read and write through GetValue and SetValue with these descriptors,
        /// using the nullable types given here.
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, int?> IdProperty
            = new Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, int?>("Id");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string> NameProperty
            = new Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string>("Name");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, bool?> NeedJusticationProperty
            = new Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, bool?>("NeedJustication");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string> TelePACCodeProperty
            = new Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string>("TelePACCode");

        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string> MotivationTypeProperty
            = new Windows.Data.PropertyDescription.EntityValueProperty<LookupIsletPACMotivation, LookupIsletPACMotivationView, string>("MotivationType");

        /// <summary>
        /// Gets or sets the motivation of change islet PAC.
        /// </summary>
        /// <value>
        /// The motivation.
        /// </value>
        public int? Id
        {
            get { return GetValue<int?>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the motivation of change islet PAC.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the motivation precision needed.
        /// </summary>
        /// <value>
        /// <c>true</c> if [need justication]; otherwise, <c>false</c>.
        /// </value>
        public bool? NeedJustication
        {
            get { return GetValue<bool?>(NeedJusticationProperty); }
            set { SetValue(NeedJusticationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PAC code.
        /// </summary>
        /// <value>
        /// The telepac code.
        /// </value>
        public string TelePACCode
        {
            get { return GetValue<string>(TelePACCodeProperty); }
            set { SetValue(TelePACCodeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the type of the motivation.
        /// </summary>
        /// <value>
        /// The type of the motivation.
        /// </value>
        public string MotivationType
        {
            get { return GetValue<string>(MotivationTypeProperty); }
            set { SetValue(MotivationTypeProperty, value); }
        }

        #endregion Properties
    }

    public class LookupIsletPACMotivationDataProvider : FullCachedBusinessDataProviderBase<LookupIsletPACMotivationDataProvider, int, LookupIsletPACMotivation>
    {
        /// <summary>
        /// A single static description shared by every provider instance, with client object scope.
        /// GetCacheDescription returns it unchanged.
        /// </summary>
        private static CacheDescription<int, LookupIsletPACMotivation> _cacheDescription = new CacheDescription<int, LookupIsletPACMotivation>(
                ComponentModel.ObjectScope.Client);

        #region Instances

        protected override CacheDescription<int, LookupIsletPACMotivation> GetCacheDescription()
        {
            return _cacheDescription;
        }
        #endregion Instances

        #region Methods

        protected override BusinessResult<IEnumerable<LookupIsletPACMotivation>> LoadEntities()
        {
           // Loads every motivation with a freshly built filter whose properties are not set. The
           // full-cache base class then holds the result.
           return ServiceProviderHelper<Parcels.ILoadParcelsService>.Instance.LoadIsletPACMotivations(new LookupIsletPACMotivationFilter());
        }

        #endregion Methods
    }

    public class LookupIsletPACMotivationModule : UICustomLookupModule<LookupIsletPACMotivationModule, LookupIsletPACMotivation, int, LookupIsletPACMotivationFilter>
    {
        #region Override

        protected override IEnumerable<LookupIsletPACMotivation> LoadEntities()
        {
            // Reads through the cached provider rather than the service. CheckBusinessResult runs
            // before Value is used.
            BusinessResult<IEnumerable<LookupIsletPACMotivation>> result = InstanceFor(LookupIsletPACMotivationDataProvider.Description).GetEntities();
            CheckBusinessResult(result);
            return result.Value;
        }

        protected override string ViewToText(EntityViewBase<LookupIsletPACMotivation> view)
        {
            // The displayed text is the entity's Name only, and the view's other values play no
            // part.
            return view.Entity.Name;
        }

        protected override LookupIsletPACMotivation KeyToEntity(int key)
        {
            // Returns the Value of the provider's key lookup directly.
            return InstanceFor(LookupIsletPACMotivationDataProvider.Description).KeyToEntity(key).Value;
        }

        protected override IEnumerable<EntityViewBase<LookupIsletPACMotivation>>
            Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {

            // Error messages are on only when the criteria text reaches the minimum length. If
            // FilterValueMinLength were 3, "ab" (2) gives false and "abc" gives true. The base
            // filter then runs with these options.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
        #endregion Override
    }
}
