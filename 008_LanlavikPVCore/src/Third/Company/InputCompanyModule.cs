/*
 * Drives the company entry screen: it loads companies from a streaming service, saves the edited
 * company back through it, checks required fields, and lets the user attach or remove two bitmap
 * logos. LoadData picks the company kind from function rights and deserializes the response
 * stream. SaveExecutedInternal wraps the one edited company in a collection, turns it into stream
 * parameters, and calls add or update depending on the item's state. The logo commands read a
 * chosen file, check its size and BMP signature, then store the bytes in the current item's
 * description inside an edit. Every handler works on CurrentItems.CurrentItem, so the current
 * position decides which company is affected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Company.InputCompany;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Classe de logique de présentation InputCompany
    /// </summary>
    public class InputCompanyModule : InputThirdModule<PV.Common.Third.Company.Company, CompanyView, CompanyDeleteManager, Guid>
    {
        #region Attributs Privés

        /// <summary>
        /// Limit for the title logo: 2097152 bytes is 2 × 1048576, so the size error message shows
        /// 2 through integer division. The check compares it against the file size reduced by the
        /// 2.7% encoding allowance.
        /// </summary>
        readonly int _sizeMaxTitleLogo = 2097152; // en octets (valeur limite : 2 Mo)
        /// <summary>
        /// Limit for the header logo, compared directly with the file length and no allowance. The
        /// error message divides it by 1024 and shows 250.
        /// </summary>
        readonly int _sizeMaxHeaderLogo = 256000; // en octets
        /// <summary>
        /// Created on the first read of BrowseTitlePageLogoCommand and reused afterwards. The
        /// header field below works the same way.
        /// </summary>
        private DelegateCommand _browseTitlePageLogoCommand;
        private DelegateCommand _browseHeaderPageLogoCommand;

        #endregion

        #region Constructeur
        /// <summary>
        /// Attaches to the Validating event of the shared CompanyView.CompanyViewInstance, so
        /// required-field checks feed each validation. It also hooks the manager's command preview
        /// so the generic delete command stays disabled for this module.
        /// </summary>
        public InputCompanyModule()
        {
            CompanyView.CompanyViewInstance.Validating += CompanyViewInstance_Validating;
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
        }

        #endregion

        #region Propriétés Publiques

        /// <summary>
        /// Type de droit lié à la gestion du code d'origine FARMSTAR d'une entreprise.
        /// </summary>
        public static RightType CompanyFarmstarCodeOverrideRightType
        {
            // ReadWrite only when function "212" exists, that function is ReadWrite, and the
            // exchange export settings have IsFarmstar equal to 1. Any other case, including a
            // missing function, gives Hidden. The null test guards the second GetFunction call.
            get
            {
                if (FunctionManager.Instance.GetFunction("212") != null && FunctionManager.Instance.GetFunction("212").RightType == RightType.ReadWrite && SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == 1)
                {
                    return RightType.ReadWrite;
                }
                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Type de droit lié à la gestion du type d'entreprise : réceptrice d'effluent.
        /// </summary>
        public static RightType IsEffluentProducerReceiverRightType
        {
            // Fixed value that does not depend on any function right or setting.
            get
            {
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Obtient ou définit l'affichage de l'onglet des types des tiers et des entreprises
        /// </summary>
        public static System.Windows.Visibility ThirdAndCompanyThirdKindsVisibility => System.Windows.Visibility.Visible;


        /// <summary>
        /// Obtient ou définit l'affichage de l'onglet des types des exploitations
        /// </summary>
        public static System.Windows.Visibility FarmThirdKindsVisibility => System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Declared dependent on CurrentPosition, so it is re-read when the selection moves. With
        /// no current item, or when the current item is an organization, the kind tab right is
        /// Hidden; for any other company it is ReadWrite.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType ThirdKindRight =>
            CurrentItems?.CurrentItem != null ?
                CurrentItems.CurrentItem.IsOrganization ? RightType.Hidden : RightType.ReadWrite :
                RightType.Hidden;
        #endregion

        #region Méthodes Privées
        /// <summary>
        /// Sets CanExecute to false whenever the previewed command is
        /// UIModuleManager.DeleteCommand, so the generic delete cannot start from this module.
        /// Other commands pass through untouched.
        /// </summary>
        void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Runs the base validation first and stops with false if it fails. It then sends at most
        /// one company to the service. When deletions are pending, or a delete is in progress,
        /// nothing is sent and the method returns true.
        /// </summary>
        protected override bool SaveExecutedInternal()
        {
            // Appel de la méthode de validation des données
            if (!base.SaveExecutedInternal())
                return false;

            // Holds the entity rebuilt by GetUpdatedThird. The business result collects the
            // service's violations, and the notifier arguments describe the change that is
            // broadcast after a clean save.
            PV.Common.Third.Company.Company company;
            BusinessResult businessResult = new BusinessResult();
            DataChangedNotifierEventArgs companyDataChangedNotifierEventArgs = new DataChangedNotifierEventArgs();

            // Si pas de suppressions en attente
            if (DeletedEntities.Count == 0 && !IsDeleting)
            {
                //Si on veut modifier ou rajouter un thrid  
                company = GetUpdatedThird();
                // The description from the current entity is copied onto the rebuilt company, and
                // ThirdDescription falls back to the current entity's value when GetUpdatedThird
                // left it null. Without this, the save would send a company without these parts.
                company.Description = CurrentItems.CurrentItem.Entity.Description;
                if (((PV.Common.Third.Third)company).ThirdDescription == null)
                {
                    ((PV.Common.Third.Third)company).ThirdDescription = ((PV.Common.Third.Third)CurrentItems.CurrentItem.Entity).ThirdDescription;
                }
                //Créer une liste de sociétés
                CompanyCollection companyCollections = new CompanyCollection();
                // The streaming service takes a collection, so the single company is wrapped in
                // one.
                companyCollections.Add(company);
                // Serializes the collection into stream parameters before the branch. Both the add
                // call and the update call use the same parameters.
                CompanyStreamParameters parameters = GetCompanyStreamParameters(companyCollections);
                // A new item goes to AddCompany and its notification carries CurrentItem.Id. A
                // modified item goes to UpdateCompany and carries company.Id. An item in neither
                // state returns true with no call to the service.
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    Wait.ShowWaitStatus();

                    // The response is disposed when the block ends. Its business result is merged
                    // first, so violations survive after disposal.
                    using (StreamResponse response = ServiceProviderHelper<IInputCompanyStreamingService>.Instance.AddCompany(parameters))
                    {
                        businessResult.Merge(response.Br);
                        companyDataChangedNotifierEventArgs.Action = StateContextInfoLevel.Add;
                        companyDataChangedNotifierEventArgs.Ids = new List<Guid>();
                        companyDataChangedNotifierEventArgs.Ids.Add(CurrentItems.CurrentItem.Id);
                    }
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    Wait.ShowWaitStatus();
                    using (StreamResponse response = ServiceProviderHelper<IInputCompanyStreamingService>.Instance.UpdateCompany(parameters))
                    {
                        businessResult.Merge(response.Br);
                        companyDataChangedNotifierEventArgs.Action = StateContextInfoLevel.Change;
                        companyDataChangedNotifierEventArgs.Ids = new List<Guid>();
                        companyDataChangedNotifierEventArgs.Ids.Add(company.Id);
                    }
                }
                else
                {
                    // The item is neither added nor modified, so there is nothing to persist and
                    // the save counts as successful.
                    return true;
                }

                //Si la récupération du résultat se passe bien
                if (!businessResult.HasViolations())
                {
                    //Mettre à jour l'objet companyDataNotifierChangedDescription
                    InstanceFor(ThirdDataChangedNotifierDescriptions.CompanyDataNotifierChangedDescription).Notify(companyDataChangedNotifierEventArgs);
                }

                // The company data notification fires only when no violations came back. A result
                // that is not successful is passed to ThrowBusinessResult, and IsSuccess is still
                // returned to the caller.
                if (!businessResult.IsSuccess)
                {
                    ThrowBusinessResult(businessResult);
                }
                return businessResult.IsSuccess;
            }
            return true;
        }

        /// <summary>
        /// Valider les champs requis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CompanyViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PV.Common.Third.Company.Company, CompanyView> e)
        {
            // Runs CompanyRule.CheckFieldsRequired on the entity being edited and collects the
            // outcome in a local result. That result is merged into the event's result, and
            // Handled is set true only when it holds violations.
            var localBr = new BusinessResult();
            new CompanyRule().CheckFieldsRequired(e.EntityView.UpdatingEntity, localBr);
            e.BusinessResult.Merge(localBr);
            e.Handled = localBr.HasViolations();
        }

        /// <summary>
        /// Pour se positionner dans le bon contexte du module de suppression
        /// </summary>
        /// <returns></returns>
        protected override CompanyDeleteManager CreateDeleteManager()
        {
            // Passes this module to the delete manager so the manager works in this screen's
            // context.
            return new CompanyDeleteManager(this);
        }

        /// <summary>
        /// Chargement des données
        /// </summary>
        /// <param name="infoLevels"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override List<PV.Common.Third.Company.Company> LoadData(Enum infoLevels, out BusinessResult businessResult)
        {
            // Companies are fetched only when the requested levels include Description; otherwise
            // the method returns null. The request always asks for the same fixed set of levels,
            // whatever other flags the caller passed.
            CompanyInfoLevels companyInfoLevels = (CompanyInfoLevels)infoLevels;
            businessResult = new BusinessResult();
            CompanyCollection companyCollections = null;
            if ((companyInfoLevels & CompanyInfoLevels.Description) == CompanyInfoLevels.Description)
            {
                CompanyKind companyKind;
                // When function "15" is missing or Hidden, only simple companies are loaded. When
                // that function is visible, all companies are requested.
                if (FunctionManager.Instance.GetFunction("15") == null || FunctionManager.Instance.GetFunction("15").RightType == RightType.Hidden)
                {
                    // Si pas d'organisation, on donne juste les sociétés
                    companyKind = CompanyKind.SimpleCompany;
                }
                else
                {
                    companyKind = CompanyKind.AllCompany;
                }
                // charger les Sociétés
                using (StreamResponse response = ServiceProviderHelper<IInputCompanyStreamingService>.Instance.LoadCompanies(new RequestCompanyParameters()
                {
                    CompanyKind = companyKind,
                    InfoLevel = CompanyInfoLevels.ThirdCollectionByType | CompanyInfoLevels.Description | CompanyInfoLevels.CorporatesGroups | CompanyInfoLevels.DispatchInfos
                }))
                {
                    // The service's business result is checked before the stream is deserialized.
                    // A failed call therefore stops before CompanySerializer reads the response.
                    CheckBusinessResult(response.Br);
                    companyCollections = CompanySerializer.Deserialize(response.Stream);

                }
            }
            return companyCollections;
        }
        #endregion

        #region Méthodes et commandes publiques

        /// <summary>
        /// Commande pour "Parcourrir l'image du titre que l'on désire mettre sur le logo"
        /// </summary>
        public DelegateCommand BrowseTitlePageLogoCommand
        {
            // Builds the command on first access and returns the cached instance afterwards.
            // Bindings therefore always see one command object.
            get
            {
                if (_browseTitlePageLogoCommand == null)
                {
                    _browseTitlePageLogoCommand = new DelegateCommand("BrowseTitlePageLogoCommand", typeof(InputCompanyModule), BrowseTitlePageLogoCommand_Execute);
                }
                return _browseTitlePageLogoCommand;
            }
        }

        /// <summary>
        /// Commande pour "Parcourrir l'image du titre que l'on désire mettre sur le logo"
        /// </summary>
        /// <param name="parameter"></param>
        private void BrowseTitlePageLogoCommand_Execute(object parameter)
        {
            // Shows a BMP file dialog. The file is first opened with Image.FromFile, which throws
            // OutOfMemoryException when the file is not a readable image format. In that case a
            // not-BMP error is set on the title logo name and the method stops. If a logo already
            // exists, the user must confirm the replacement.
            bool toInsertBitmap = false;

            System.Windows.Forms.OpenFileDialog openFile = OpenDialogHelper.GetOpenFileDialog(false, " BMP |*.bmp", string.Empty);

            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    Image.FromFile(openFile.FileName);
                }
                catch (OutOfMemoryException)
                {
                    CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.TitlePageBitmapName, 0, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoNotBMPImageError"));
                    return;
                }

                if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.Description.TitlePageBitmapName))
                {
                    if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Company.Message.ConfirmAddingLogoCompanyOnExistingLogoCompany"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        toInsertBitmap = true;
                    }
                }
                else
                {
                    toInsertBitmap = true;
                }

                if (toInsertBitmap)
                {
                    FileInfo infos = new FileInfo(openFile.FileName);
                    // The file length is divided by 1.027 to allow for encoding growth. For
                    // example, a 2,150,000-byte file gives about 2,093,476, which is under
                    // 2,097,152, so it is accepted. A file of 2,160,000 bytes gives about
                    // 2,103,213 and is refused with a size error.
                    if ((infos.Length / 1.027) < _sizeMaxTitleLogo)//L'encodage ajoute environ 2.7 %
                    {
                        int numBytesRead;
                        byte[] byteArray;
                        using (FileStream inFile = new FileStream(openFile.FileName, FileMode.Open, FileAccess.Read))
                        {
                            // L'image est au format bitmap
                            byteArray = new byte[inFile.Length];
                            // Reads the whole file into a buffer sized to its length. The number
                            // of bytes read is kept for the check below.
                            numBytesRead = inFile.Read(byteArray, 0, Convert.ToInt32(inFile.Length));
                        }
                        // Requires the first two bytes to be 0x42 and 0x4D, the "BM" signature at
                        // the start of a Windows bitmap. BitConverter.ToString formats one byte as
                        // two uppercase hex digits, which is what these comparisons expect.
                        if (BitConverter.ToString(byteArray, 0, 1).Equals("42") && BitConverter.ToString(byteArray, 1, 1).Equals("4D") && numBytesRead > 0)
                        {
                            // BeginEdit opens an edit on the description before the name and
                            // bitmap change, so the new logo becomes part of the pending edit that
                            // a later save sends. Only SafeFileName, the name without its folder,
                            // is stored.
                            MemoryStream memStream = GetMemoryStreamBytesArray(byteArray);
                            CurrentItems.CurrentItem.Description.BeginEdit();
                            CurrentItems.CurrentItem.Description.TitlePageBitmapName = openFile.SafeFileName;
                            CurrentItems.CurrentItem.Description.TitlePageBitmap = memStream;
                        }
                        else
                        {
                            CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.TitlePageBitmapName, 0, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoNotBMPImageError"));
                        }
                    }
                    else
                    {
                        // The limit is formatted in megabytes: 2097152 / 1048576 gives 2.
                        CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.TitlePageBitmapName, 0, string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoTitleSizeError"), _sizeMaxTitleLogo / 1048576));
                    }
                }
            }
        }

        /// <summary>
        /// Commande pour "Parcourrir l'image d'en-tête que l'on désire mettre sur le logo"
        /// </summary>
        public DelegateCommand BrowseHeaderPageLogoCommand
        {
            // Created lazily on first access, like the title logo command.
            get
            {
                if (_browseHeaderPageLogoCommand == null)
                {
                    _browseHeaderPageLogoCommand = new DelegateCommand("BrowseHeaderPageLogoCommand", typeof(InputCompanyModule), BrowseHeaderPageLogoCommand_Execute);
                }
                return _browseHeaderPageLogoCommand;
            }
        }

        /// <summary>
        /// Commande pour "Parcourrir l'image d'en-tête que l'on désire mettre sur le logo"
        /// </summary>
        /// <param name="parameter"></param>
        private void BrowseHeaderPageLogoCommand_Execute(object parameter)
        {
            // Same flow as the title logo: a dialog, an image load check, and a confirmation
            // before replacing an existing header logo. This flow has no 2.7% allowance.
            bool toInsertBitmap = false;

            System.Windows.Forms.OpenFileDialog openFile = OpenDialogHelper.GetOpenFileDialog(false, " BMP |*.bmp", string.Empty);

            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    Image.FromFile(openFile.FileName);
                }
                catch (OutOfMemoryException)
                {
                    CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.HeaderPageBitmapName, 0, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoNotBMPImageError"));
                    return;
                }

                if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.Description.HeaderPageBitmapName))
                {
                    if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Company.Message.ConfirmAddingLogoCompanyOnExistingLogoCompany"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        toInsertBitmap = true;
                    }
                }
                else
                {
                    toInsertBitmap = true;
                }

                if (toInsertBitmap)
                {
                    FileInfo infos = new FileInfo(openFile.FileName);
                    // Strict comparison with the raw length: a 255,999-byte file passes and a
                    // 256,000-byte file is refused.
                    if (infos.Length < _sizeMaxHeaderLogo)
                    {
                        int numBytesRead;
                        byte[] byteArray;
                        using (FileStream inFile = new FileStream(openFile.FileName, FileMode.Open, FileAccess.Read))
                        {
                            // L'image est au format bitmap
                            byteArray = new byte[inFile.Length];
                            numBytesRead = inFile.Read(byteArray, 0, Convert.ToInt32(inFile.Length));
                        }
                        // The same "BM" bitmap signature check as for the title logo. On success
                        // the header name and stream are set inside an edit on the description.
                        if (BitConverter.ToString(byteArray, 0, 1).Equals("42") && BitConverter.ToString(byteArray, 1, 1).Equals("4D") && numBytesRead > 0)
                        {
                            MemoryStream memStream = GetMemoryStreamBytesArray(byteArray);
                            CurrentItems.CurrentItem.Description.BeginEdit();
                            CurrentItems.CurrentItem.Description.HeaderPageBitmapName = openFile.SafeFileName;
                            CurrentItems.CurrentItem.Description.HeaderPageBitmap = memStream;

                        }
                        else
                        {
                            CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.HeaderPageBitmapName, 0, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoNotBMPImageError"));
                        }
                    }
                    else
                    {
                        // The limit is formatted in kilobytes: 256000 / 1024 gives 250.
                        CurrentItems.CurrentItem.CheckBusinessError(() => CurrentItems.CurrentItem.Entity.Description.HeaderPageBitmapName, 0, string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Third.Company.Message.CompanyLogoHeaderSizeError"), _sizeMaxHeaderLogo / 1024));
                    }
                }
            }
        }

        #region DeleteTitlePageLogoCommand
        /// <summary>
        /// Static registration that links the command name to its execute and can-execute handlers.
        /// Each module instance gets its own ViewCommand through GetValue.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<PV.Common.Third.Company.Company>>.ViewCommandProperty<InputCompanyModule> DeleteTitlePageLogoCommandProperty =
          new ViewBase<ListOfEntities<PV.Common.Third.Company.Company>>.ViewCommandProperty<InputCompanyModule>("DeleteTitlePageLogoCommand", DeleteTitlePageLogoCommandProperty_Execute, DeleteTitlePageLogoCommandProperty_CanExecute);

        /// <summary>
        /// Declared dependent on the title logo name and on the current position, so the command's
        /// state is re-evaluated when either changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Description.TitlePageBitmapName")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand DeleteTitlePageLogoCommand
        {
            get
            {
                return GetValue<ViewCommand>(DeleteTitlePageLogoCommandProperty);
            }
        }

        #region Validation

        /// <summary>
        /// Enabled only when there is a current item with a description whose title logo name is
        /// not null. An empty name still enables it.
        /// </summary>
        private static void DeleteTitlePageLogoCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputCompanyModule> e)
        {
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Description != null && e.EntityView.CurrentItems.CurrentItem.Description.TitlePageBitmapName != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        #endregion

        #region Execute Code

        /// <summary>
        /// After the user answers Yes to the delete warning, it opens an edit and clears both the
        /// name and the bitmap, so neither is left without the other.
        /// </summary>
        private static void DeleteTitlePageLogoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCompanyModule> e)
        {
            if (DialogBox.ShowDeletingWarning("Core.Third.Company.InputCompanyForm.ConfirmDeleteTitlePageLogo") == MessageBoxResult.Yes)
            {
                e.EntityView.CurrentItems.CurrentItem.Description.BeginEdit();
                e.EntityView.CurrentItems.CurrentItem.Description.TitlePageBitmapName = null;
                e.EntityView.CurrentItems.CurrentItem.Description.TitlePageBitmap = null;
            }
        }
        #endregion
        #endregion

        #region DeleteHeaderPageLogoCommand
        /// <summary>
        /// Same registration pattern as the title logo delete command, bound to the header
        /// handlers.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<PV.Common.Third.Company.Company>>.ViewCommandProperty<InputCompanyModule> DeleteHeaderPageLogoCommandProperty =
          new ViewBase<ListOfEntities<PV.Common.Third.Company.Company>>.ViewCommandProperty<InputCompanyModule>("DeleteHeaderPageLogoCommand", DeleteHeaderPageLogoCommandProperty_Execute, DeleteHeaderPageLogoCommandProperty_CanExecute);

        /// <summary>
        /// Re-evaluated when the header logo name or the current position changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Description.HeaderPageBitmapName")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand DeleteHeaderPageLogoCommand
        {
            get
            {
                return GetValue<ViewCommand>(DeleteHeaderPageLogoCommandProperty);
            }
        }

        #region Validation

        /// <summary>
        /// Enabled only when a current item, its description and a non-null header logo name all
        /// exist.
        /// </summary>
        private static void DeleteHeaderPageLogoCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputCompanyModule> e)
        {
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Description != null && e.EntityView.CurrentItems.CurrentItem.Description.HeaderPageBitmapName != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        #endregion

        #region Execute Code

        /// <summary>
        /// With a Yes answer, clears the header name and bitmap together inside an edit on the
        /// description.
        /// </summary>
        private static void DeleteHeaderPageLogoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCompanyModule> e)
        {
            if (DialogBox.ShowDeletingWarning("Core.Third.Company.InputCompanyForm.ConfirmDeleteHeaderPageLogo") == MessageBoxResult.Yes)
            {
                e.EntityView.CurrentItems.CurrentItem.Description.BeginEdit();
                e.EntityView.CurrentItems.CurrentItem.Description.HeaderPageBitmapName = null;
                e.EntityView.CurrentItems.CurrentItem.Description.HeaderPageBitmap = null;
            }
        }
        #endregion
        #endregion

        #region Méthodes Privées
        /// <summary>
        /// Wraps the byte array in a MemoryStream and hands it to the caller, who then owns it. The
        /// finally block disposes the temporary only if it was not handed over.
        /// </summary>
        private static MemoryStream GetMemoryStreamBytesArray(byte[] bytesArray)
        {
            MemoryStream dataStream = null;
            MemoryStream tempStream = null;
            try
            {
                tempStream = new MemoryStream(bytesArray);
                dataStream = tempStream;
                tempStream = null;
            }
            finally
            {
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }
            }
            return dataStream;
        }
        #endregion

        #region Méthodes statiques

        /// <summary>
        /// Builds stream parameters that hold the serialized company stream, and the caller owns
        /// the result. If GetCompanyStream throws, the parameters already created are disposed in
        /// the finally block.
        /// </summary>
        private static CompanyStreamParameters GetCompanyStreamParameters(CompanyCollection companyCollection)
        {
            CompanyStreamParameters parameters = null;
            CompanyStreamParameters tempParameters = null;
            try
            {
                tempParameters = new CompanyStreamParameters();
                tempParameters.Stream = GetCompanyStream(companyCollection);
                parameters = tempParameters;
                tempParameters = null;
            }
            finally
            {
                if (tempParameters != null)
                {
                    tempParameters.Dispose();
                }
            }
            return parameters;
        }
        /// <summary>
        /// Creates a CompanyStream over the collection and passes ownership to the caller. The
        /// temporary is disposed in the finally block only when it was not returned.
        /// </summary>
        private static CompanyStream GetCompanyStream(CompanyCollection companyCollection)
        {
            CompanyStream csStream = null;
            CompanyStream tempStream = null;
            try
            {
                tempStream = new CompanyStream(companyCollection);
                csStream = tempStream;
                tempStream = null;
            }
            finally
            {
                if (tempStream != null)
                {
                    tempStream.Dispose();
                }
            }
            return csStream;
        }
        #endregion
        #endregion
    }
}
