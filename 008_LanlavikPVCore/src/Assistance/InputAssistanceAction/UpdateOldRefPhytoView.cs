/*
 * Replaces the referential supply id on existing phyto products. ResetData opens an edit and
 * empties the list of rows. Execute loads every listed product through IInputPhytoService into a
 * new InputPhytoModule. For each checked row it then locates the product, assigns the row's NewId,
 * saves and refreshes, advancing a wait dialog as it goes, and at the end it shows a success
 * message.
 */
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    public class UpdateOldRefPhytoView : EntityViewBase<UpdateOldRefPhyto>
    {
        public void ResetData()
        {
            BeginEdit();

            if( LanlavikPhytoToUpdate != null )
            {
                LanlavikPhytoToUpdate.Clear();
            }
        }

        public bool Execute()
        {
            // When there is no rows list, there is nothing to update, and the call reports
            // success.
            if( Entity.LanlavikPhytoToUpdate == null )
                return true;

            var inputPhyto = new InputPhytoModule();

            // The ids are taken from all rows, checked or not, and every row needs a DomainPhytoId
            // because .Value is read. The threshold is ignored, and all data with descriptions is
            // loaded.
            var phytoFilter = new PhytoFilter()
            {
                Ids = Entity.LanlavikPhytoToUpdate.Select( x => x.DomainPhytoId.Value ).ToHashSet(),
                RespectThreshold = false,             
                LoadingLevel =  LoadingLevel.AllData,
                PhytoInfoLevels = PhytoInfoLevels.Description,

            };

            var res = ServiceProviderHelper<IInputPhytoService>.Instance.LoadData( phytoFilter );
            ( (IViewBase)Module ).CheckBusinessResult( res );

            inputPhyto.CurrentItems.LoadEntities( res.Value );

            var wait = new Wait();
            try
            {
                // The wait dialog's total is the number of checked rows, so it ends full only when
                // none of those rows is skipped.
                wait.Start( default( WaitDialogMode ), default( WaitOptions ), UpdatingEntity.LanlavikPhytoToUpdate.Where( x => x.IsChecked == true ).Count(), string.Empty, "Chargement..." );

                foreach( var domainPhytoToUpdate in UpdatingEntity.LanlavikPhytoToUpdate.Where( x => x.IsChecked == true ) )
                {
                    // FindIndex gives -1 when the product did not come back from the load, and such
                    // a row is skipped.
                    var phytoSearchedIndex = inputPhyto.CurrentItems.FindIndex( phytoView =>
                                                                       GuidHelper.IsEqual( phytoView.Id, domainPhytoToUpdate.DomainPhytoId ) );
                    if( phytoSearchedIndex < 0 )
                        continue;

                    inputPhyto.CurrentItems.MoveCurrentToPosition( phytoSearchedIndex );
                    // Edits are opened on both the product and its supply description before the
                    // new referential id is written, and the change is then saved with Save(true).
                    inputPhyto.CurrentItems.CurrentItem.BeginEdit();
                    inputPhyto.CurrentItems.CurrentItem.SupplyDescription.BeginEdit();
                    inputPhyto.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId = domainPhytoToUpdate.NewId;

                    inputPhyto.Save( true );

                    inputPhyto.Refresh();

                    wait.ProgressOne();
                }
            }
            finally
            {
                // Stopping the wait in finally closes the dialog even when a save or refresh
                // throws. The exception then skips the success message.
                wait.Stop();
            }

            // The success message only appears after every checked row that was found has been
            // saved without an exception.
            DialogBox.ShowInformation( ApplicationResources.Instance.GetString( "Core.Assistance.Message.SuccessMessage" ) );
            return true;
        }

        public ListView<LanlavikPhytoToUpdateView> LanlavikPhytoToUpdate
        {
            get { return GetValue<ListView<LanlavikPhytoToUpdateView>>( LanlavikPhytoToUpdateProperty ); }
        }

        /// <summary>
        /// Registers the entity and view pair. The next field binds the LanlavikPhytoToUpdate list
        /// property, which the getter above reads, to its row views.
        /// </summary>
        public static readonly EntityInstanceProperty<UpdateOldRefPhyto, UpdateOldRefPhytoView> UpdateOldRefPhytoViewInstance = new EntityInstanceProperty<UpdateOldRefPhyto, UpdateOldRefPhytoView>();

        public static readonly EntityListProperty<UpdateOldRefPhyto, UpdateOldRefPhytoView, LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView> LanlavikPhytoToUpdateProperty = new EntityListProperty<UpdateOldRefPhyto, UpdateOldRefPhytoView, LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView>( "LanlavikPhytoToUpdate" );
    }
}
