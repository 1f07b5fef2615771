/*
 * Holds the data behind the meadow-presence dialog: one average livestock entity with its
 * fortnight meadow-presence rows, plus the right that governs whether presence on farm can be
 * edited. LoadData fetches the entity by id through the service or starts a new one. It then fills
 * in missing rows, seeds defaults when none is in use, reorders the rows and makes the result the
 * current entity. A command lets the view overwrite every row at once with a full-day or zero-day
 * duration.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    public class InputDailyDurationMeadowPresenceModule : UIItemModule<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock, InputAverageLivestock.AverageLivestockView>
    {
        /// <summary>
        /// The module is built with the ReadOnly base option.
        /// </summary>
        public InputDailyDurationMeadowPresenceModule()
            : base(new Lanlavik.Windows.Data.UIModuleOption[]
            {
                UIModuleBaseOptions.ReadOnly
            })
        {
        }

        #region IsPresentOnFarmRightType
        /// <summary>
        /// Set by the form before loading: Edit or ReadOnly depending on the caller's flag.
        /// </summary>
        public static readonly ViewValueProperty<InputDailyDurationMeadowPresenceModule, RightType> IsPresentOnFarmRightTypeProperty = new ViewValueProperty<InputDailyDurationMeadowPresenceModule, RightType>("IsPresentOnFarmRightType");

        public RightType IsPresentOnFarmRightType
        {
            get
            {
                return base.GetValue<RightType>(IsPresentOnFarmRightTypeProperty);
            }
            set
            {
                base.SetValue<RightType>(IsPresentOnFarmRightTypeProperty, value);
            }
        }
        #endregion IsPresentOnFarmRightType


        #region UpdateAllYearMeadowPresenceCommand
        public static readonly ViewCommandProperty<InputDailyDurationMeadowPresenceModule> UpdateAllYearMeadowPresenceCommandProperty = new ViewCommandProperty<InputDailyDurationMeadowPresenceModule>("UpdateAllYearMeadowPresenceCommand", UpdateAllYearMeadowPresenceCommandProperty_Execute);

        public Lanlavik.Windows.Input.ViewCommand UpdateAllYearMeadowPresenceCommand
        {
            get
            {
                return base.GetValue<Lanlavik.Windows.Input.ViewCommand>(UpdateAllYearMeadowPresenceCommandProperty);
            }
        }

        /// <summary>
        /// A null parameter does nothing. The text "AllYearInMeadow" picks the full-day duration
        /// and any other value picks the zero-day duration. Every row then gets IsPresentOnFarm set
        /// to true, that duration and a CourseTime of 0.1.
        /// </summary>
        private static void UpdateAllYearMeadowPresenceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputDailyDurationMeadowPresenceModule> e)
        {
            if (e.Parameter == null)
            {
                return;
            }
            var presenceDuration = e.Parameter.ToString() == "AllYearInMeadow" ? AverageLivestockRule.FullDayDuration : AverageLivestockRule.ZeroDayDuration;
            foreach (Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock.FortnightMeadowPresenceView item in e.EntityView.CurrentItem.FortnightMeadowPresences)
            {
                item.BeginEdit();
                item.IsPresentOnFarm = true;
                item.DailyDurationMeadowPresence = presenceDuration;
                item.CourseTime = 0.1M;
            }
        }

        #endregion UpdateAllYearMeadowPresenceCommand

        /// <summary>
        /// An id loads the entity; no id, or a load returning nothing, falls back to a new empty
        /// entity, so this method never leaves CurrentEntity null.
        /// </summary>
        internal void LoadData(Guid? averageLivestockId, decimal meadowPresence)
        {
            Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock result = null;
            if (averageLivestockId.HasValue)
            {
                AverageLivestockFilter filter = new AverageLivestockFilter()
                {
                    DefaultFilterSettings = new DefaultFilterSettings(),
                    AverageLivestockInfoLevel = AverageLivestockInfoLevel.Details,
                    LoadingLevel = LoadingLevel.Complete,
                    Ids = new HashSet<Guid>() { averageLivestockId.Value }
                };

                BusinessResult<LoadAverageLivestockResult> averageLivestockResult = ServiceProviderHelper<IInputAverageLivestockService>.Instance.LoadAverageLivestocks(filter);
                // The business result is checked before its value is read.
                this.CheckBusinessResult(averageLivestockResult);

                if (averageLivestockResult.Value != null && averageLivestockResult.Value.AverageLivestocks.IsNotNullOrEmpty())
                {
                    // The filter names a single id, so only the first returned entity is used.
                    result = averageLivestockResult.Value.AverageLivestocks[0];
                }
            }
            if (result == null)
            {
                result = new Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock();
            }
            // Complete les MultiPresence manquantes
            AverageLivestockRule.CompleteFortnightMeadowPresence(result);

            // meadowPresence is used only when no row is in use yet; otherwise the stored rows are
            // kept.
            if (!AverageLivestockRule.HaveUsedFortnightMeadowPresence(result))
            {
                AverageLivestockRule.InitializeAllFortnightMeadowPresenceDefaultValue(result, meadowPresence);
            }

            // Rows are sorted by FortnightOrder shifted by 17 and wrapped by 24, so order 17 comes
            // first: 17 becomes 0, 23 becomes 6, 0 becomes 7 and 16 becomes 23.
            result.FortnightMeadowPresences.Sort((FortnightMeadowPresence x, FortnightMeadowPresence y) =>
            {
                // Les id sont identiques
                if (x.FortnightOrder == y.FortnightOrder) return 0;

                // On applique un décalage pour calculer la difference a cause de la plage horaire non classique (17h > 1h mais aussi 17h > 15h)
                short XDecal = x.FortnightOrder;
                if (XDecal - 17 >= 0)
                {
                    XDecal = (byte)(XDecal - 17);
                }
                else
                {
                    XDecal = (byte)(XDecal - 17 + 24);
                }

                short YDecal = y.FortnightOrder;
                if (YDecal - 17 >= 0)
                {
                    YDecal = (byte)(YDecal - 17);
                }
                else
                {
                    YDecal = (byte)(YDecal - 17 + 24);
                }

                // The smaller shifted value sorts first; orders that differ but shift to the same
                // value also give -1.
                if (XDecal <= YDecal) return -1;
                else return 1;
            });

            this.CurrentEntity = result;
        }
    }
}
