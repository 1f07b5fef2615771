using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Motivation.InputMotivation
{
    /// <summary>
    /// Vue du motif
    /// </summary>
    public class MotivationView : EntityViewBase<Common.List.Motivation.Motivation>
    {
        #region Properties

        /// <summary>
        /// Instance de la vue du motif
        /// </summary>
        public static readonly EntityInstanceProperty<Common.List.Motivation.Motivation, MotivationView> MotivationViewInstance = new EntityInstanceProperty<Common.List.Motivation.Motivation, MotivationView>();

        /// <summary>
        /// Propriété ID du motif
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, Guid> IdProperty = new EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, Guid>("Id");

        /// <summary>
        /// Propriété Nom du motif
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, string> NameProperty = new EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, string>("Name");

        /// <summary>
        /// Propriété Visibilité du motif
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, short> IsVisibleProperty = new EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, short>("IsVisible");

        /// <summary>
        /// Propriété Référentiel du motif
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, Guid> ReferentialIdProperty = new EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, Guid>("ReferentialId");

        /// <summary>
        /// Propriété Code du motif
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, string> CodeProperty = new EntityValueProperty<Common.List.Motivation.Motivation, MotivationView, string>("Code");
        /// <summary>
        /// Gets or sets the Identifier.
        /// </summary>
        /// <value>The Identifier.</value>
        public Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets is visible.
        /// </summary>
        /// <value>The is visible.</value>
        public short IsVisible
        {
            get
            {
                return GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Referential Identifier.
        /// </summary>
        /// <value>The Identifier.</value>
        public Guid ReferentialId
        {
            get
            {
                return GetValue(ReferentialIdProperty);
            }
            set
            {
                SetValue(ReferentialIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public string Code
        {
            get
            {
                return GetValue(CodeProperty);
            }
            set
            {
                SetValue(CodeProperty, value);
            }
        }
        #endregion
        /// <summary>
        /// Constructeur
        /// </summary>
        public MotivationView()
        {
        }

        /// <summary>
        /// The static constructor subscribes the handler once for the type. The handler is static
        /// and validates every MotivationView instance.
        /// </summary>
        static MotivationView()
        {
            MotivationViewInstance.Validating += MotivationViewInstance_Validating;
        }

        private static void MotivationViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.List.Motivation.Motivation, MotivationView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            MotivationRule rule = new MotivationRule();

            // Validation reads UpdatingEntity, meaning the pending edited values, not the last
            // committed entity.
            rule.CheckRequiredMotivationFields(e.EntityView.UpdatingEntity, businessResult);

            // The result is merged only when it has violations, so a clean check adds nothing to
            // the event's result.
            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        /// <summary>
        /// Retourne la couleur du mnémonique en fonction du statut de visibilité du référentiel référencé
        /// </summary>
        [DependOn("ReferentialId")]
        public string ReferentialForeground
        {
            get
            {
                // The value is recomputed on each read. DependOn makes a ReferentialId change
                // notify this property too. When no provider entry matches ReferentialId, for
                // example an empty or unknown id, the color falls back to Black.
                var referential = Module.InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntity(ReferentialId);
                if (referential is object)
                {
                    return PVLookupHelper.GetForeground(referential.IsReferential, referential.IsVisible);
                }
                return "Black";
            }
        }
    }
}
