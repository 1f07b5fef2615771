/*
 * Backs the aspect configuration form. It holds the edited aspect, decides which point, surface
 * and line sections are shown, and reacts when the manager's save runs. Each constructor stores an
 * aspect data provider, either the one passed in or one obtained through InstanceFor, and
 * subscribes to Manager.SaveExecuted. After a save, the aspect is written through IAspectService
 * when NeedSaveData is set, and the provider's OnAspectsModified is then raised so listeners see
 * the change. The visibility and right properties are read-only and are computed on each get from
 * CurrentItem and AspectTypesToDisplay.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Map;
using System.Windows;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Module of ConfigAspectForm
    /// </summary>
    public class ConfigAspectModule : UIItemModule<Aspect, AspectView>
    {
        #region Properties

        /// <summary>
        /// Indique si les données de l'aspect doivent être sauvegardées en base
        /// </summary>
        public bool NeedSaveData { get; set; }

        /// <summary>
        /// Flag set of the sections to show; a section is visible only when its flag is set here
        /// and the current item also has that sub-aspect.
        /// </summary>
        public AspectType AspectTypesToDisplay { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Provider notified after each save; it is set by both constructors and used in every
        /// branch of Manager_SaveExecuted.
        /// </summary>
        private AspectDataProvider _aspectProvider = null;

        public ConfigAspectModule(AspectDataProvider aspectDataProvider)
        {
            _aspectProvider = aspectDataProvider;
            // Subscribing here ties the save handler to this module for its whole life, so every
            // manager save triggers it.
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        public ConfigAspectModule()
        {
            _aspectProvider = InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription);
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // When false, nothing is written by this handler, but the provider is still notified.
            if (NeedSaveData)
            {
                #region Sauvegarde dans la base

                IAspectService service = ServiceProviderHelper<IAspectService>.Instance;
                // The service takes a collection, so the single edited aspect is wrapped in a
                // one-item collection.
                AspectCollection aspectCollection = new AspectCollection() { CurrentEntity };
                BusinessResult result;

                service.UpdateAspects(aspectCollection, out result);

                // Listeners are notified only after a successful update; on failure no
                // modification event is raised.
                if (result.IsSuccess == true)
                {
                    _aspectProvider.OnAspectsModified(this, new AspectDataProvider.AspectsModifiedEventArgs(CurrentEntity));
                }
                #endregion
            }
            else
            {
                _aspectProvider.OnAspectsModified(this, new AspectDataProvider.AspectsModifiedEventArgs(CurrentEntity));
            }
        }

        public Visibility AspectPointVisibility
        {
            get
            {
                if (CurrentItem.AspectPoint == null)
                    return Visibility.Collapsed;

                // Example: with AspectTypesToDisplay = Point | Line and a non-null AspectPoint,
                // the masked value equals Point, so the section is Visible.
                if ((AspectTypesToDisplay & AspectType.Point) != AspectType.Point)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility AspectSurfaceVisibility
        {
            get
            {
                if (CurrentItem.AspectSurface == null)
                    return Visibility.Collapsed;

                if ((AspectTypesToDisplay & AspectType.Surface) != AspectType.Surface)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility AspectLineVisibility
        {
            get
            {
                if (CurrentItem.AspectLine == null)
                    return Visibility.Collapsed;

                if ((AspectTypesToDisplay & AspectType.Line) != AspectType.Line)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Color editing is enabled (Control) only when the point's image is a rich image;
        /// otherwise it is masked.
        /// </summary>
        [DependOn("CurrentItem.AspectPoint.ImageId")]
        public RightType PointColorRightType
        {
            get
            {
                if (CurrentItem != null && CurrentItem.AspectPoint != null && CurrentItem.AspectPoint.Image.IsRichImage)
                {
                    return RightType.Control;
                }

                return RightType.Mask;
            }
        }

        [DependOn("CurrentItem.AspectPoint.Is3DReady")]
        public RightType Aspect2D3DRightType
        {
            get
            {
                // Reversed logic: a 3D-ready point masks the 2D/3D setting, and anything else,
                // including a missing item or point, makes it read-only.
                if (CurrentItem != null && CurrentItem.AspectPoint != null && CurrentItem.AspectPoint.Is3DReady)
                {
                    return RightType.Mask;
                }

                return RightType.ReadOnly;
            }
        }

        #endregion
    }
}
