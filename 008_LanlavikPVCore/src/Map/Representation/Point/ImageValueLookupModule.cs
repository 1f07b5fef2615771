/*
 * Lookup module that lists default aspect image ids from IImageLibraryService. It caches their
 * Image objects from ImageDataProvider in DicImages for display and reserves the last list slot
 * for a custom image. ImageIds is loaded lazily and InitDicImages fills the cache once, from
 * LoadValues or the CustomImage setter. Service and provider violations are raised through
 * ThrowBusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map.Representation.Point
{
    public class ImageValueLookupModule : UIValueLookupModule<ImageValueLookupModule, Guid, LookupParamsEmpty>
    {
        //Cache propriété affichage
        private Dictionary<Guid, Image> _dicImages;

        //Propriété personnalisée
        private Guid _customImage;
        /// <summary>
        /// A non-empty id that is not already listed replaces the last id, is added to the cache
        /// and is written into the last lookup item. Empty or already-listed ids are ignored.
        /// Example: [A,B,C] set to D gives [A,B,D].
        /// </summary>
        public Guid CustomImage
        {
            get { return _customImage; }
            set
            {
                if (value != Guid.Empty && !ImageIds.Contains(value))
                {
                    //Stockage et remplacement de la dernière image par l'image personnalisée
                    _customImage = value;
                    // This runs before the list changes, so a first call loads images for the
                    // current ids. Once the cache exists it returns at once, so the custom image
                    // is added to the dictionary explicitly below.
                    InitDicImages();
                    ImageIds.RemoveAt(ImageIds.Count - 1);
                    // Inserting at Count right after RemoveAt appends, so the custom id takes the
                    // last slot.
                    ImageIds.Insert(ImageIds.Count, _customImage);
                    //Ajout dans le dictionnaire et la liste du lookup de value pour modifier le rendu
                    _dicImages[_customImage] = InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(_customImage);
                    ListViewBase<EntityViewBase<ValueEntity<Guid>>> listToModedl = Items;
                    // The last lookup item is given the custom value to match the last slot of
                    // ImageIds.
                    int indexCustomImage = listToModedl.Count - 1;
                    listToModedl[indexCustomImage].Entity.Value = _customImage;
                }
            }
        }

        public Guid SelectedImage
        {
            // Exposes only the first selected key, or Guid.Empty when nothing is selected.
            get { return SelectedKeys.FirstOrDefault(); }
            set
            {
                SetIsSelectedKey(value, true);
            }
        }

        internal new EntityViewBase<ValueEntity<Guid>> KeyToView(Guid key)
        {
            return base.KeyToItem(key);
        }

        /// <summary>
        /// Marks the first item whose value equals key, then commits through the current manager so
        /// the display follows. With no match, only the commit runs.
        /// </summary>
        public void SetIsSelectedKey(Guid key, bool value)
        {
            //Set contenu
            var manager = ((ILookupModule)this).CurrentManager;
            var itemSelected = Items.FirstOrDefault(item => item.Entity.Value == key);
            if (itemSelected != null) itemSelected.IsSelected = value;
            //Set visu
            Lanlavik.Windows.Controls.Lookup.CommitSelectionCommand.Execute(manager);
        }        

        public Dictionary<Guid, Image> DicImages { get { return _dicImages; } }

        protected override IEnumerable<Guid> LoadValues()
        {
            // The cache is filled before the ids are returned, so DicImages is ready when the
            // items render.
            if (_dicImages == null) InitDicImages();

            return ImageIds;
        }

        private void InitDicImages()
        {
            // Runs only once; later changes to ImageIds do not reload the cache.
            if (_dicImages != null) return;
            _dicImages = new Dictionary<Guid, Image>();
            // A selected id that is not a default overwrites the last slot, the same slot
            // CustomImage uses, so it still appears in the list.
            if (SelectedKeys.Any() && !ImageIds.Contains(SelectedKeys.First()))
                ImageIds[ImageIds.Count - 1] = SelectedKeys.FirstOrDefault();

            BusinessResult result;
            foreach (var image in InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).LoadImages(ImageIds, out result))
            {
                _dicImages[image.Id] = image;
            }

            // The dictionary is already assigned, so images loaded before a violation stay cached
            // and later calls do not retry.
            if (result.HasViolations()) ThrowBusinessResult(result);
        }

        protected override string ValueToText(Guid value)
        {
            // Text comes from the provider's Image for the value, not from the cache.
            return InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(value).IdResource;
        }

        private List<Guid> _imageIds;
        public List<Guid> ImageIds
        {
            get
            {
                // Loaded on first access and then reused. CustomImage and InitDicImages change
                // this same list in place.
                if (_imageIds == null)
                {
                    BusinessResult result;
                    _imageIds = ServiceProviderHelper<IImageLibraryService>.Instance.LoadDefaultAspectImageIds(out result);

                    // _imageIds is set before this check, so after a throw the next access returns
                    // the list without checking again.
                    if (result.HasViolations()) ThrowBusinessResult(result);
                }

                return _imageIds;
            }
        }
    }
}
