/*
 * Builds and refreshes the data-grid columns that show characteristic values for a concept, and
 * sends the column visibility chosen by the user back through a service. InitCharacteristicColumns
 * checks the concept's function right, reloads the characteristics and their item-list values,
 * refreshes or drops the characteristic columns already on the grid, then passes everything to
 * GenerateCharacteristicColumns, which appends a column for each visible characteristic not yet
 * shown. SetExtendedDataGridColumnDatas builds or updates a column according to the characteristic
 * kind. It names each new column "xCharacteristic_<id>_..." so that both InitCharacteristicColumns
 * and RemoveCharacteristicColumns can recover the id by splitting on '_'. The concept last passed
 * to GenerateCharacteristicColumns is kept in a static field and read when new columns get their
 * cell right binding, so it is shared by every grid.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Characteristic
{
    public static class CharacteristicColumnHelper
    {
        /// <summary>
        /// Set only by GenerateCharacteristicColumns and read only by
        /// GetCellOverrideRightTypeBindingName; being static, the last call wins for all grids, so
        /// new columns must be built after it is set.
        /// </summary>
        private static PV.Common.Concept _concept;
        /// <summary>
        /// Row property holding characteristic values indexed by characteristic id; it is used in
        /// the binding path and also embedded in every column name.
        /// </summary>
        private const string _propertyPath = "CharacteristicValuesToDisplay";

        /// <summary>
        /// Generer les colonnes de critères
        /// </summary>
        /// <param name="concept">Concept</param>
        /// <param name="grid">Grille à étendre</param>
        /// <param name="characteristics">Critères</param>
        /// <param name="columnExistToCharacteristicIds">Critères déjà crées</param>
        public static void GenerateCharacteristicColumns(PV.Common.Concept concept, ExtendedDataGrid grid,
                                                        List<PV.Common.Characteristic.Characteristic> characteristics, List<Guid> columnExistToCharacteristicIds)
        {
            Requires.NotNull(grid, "grid");
            Requires.NotNull(characteristics, "characteristics");

            // Returning here leaves _concept as it was, so an empty list keeps the previous
            // concept.
            if (characteristics.IsEmpty())
            {
                return;
            }

            _concept = concept;
            // New columns go after all existing ones, and startIndex grows by one per
            // characteristic so they keep the list order. For example, on a grid with 5 columns
            // the first new column is inserted at 5 and the next at 6.
            int startIndex = grid.Columns.Count;

            //Exclure les critères qui sont non visibles
            foreach (var characteristic in characteristics.Where(item => item.IsVisible))
            {
                // Characteristics whose column InitCharacteristicColumns already kept and
                // refreshed are skipped, so a characteristic never gets a second column.
                if (columnExistToCharacteristicIds.Contains(characteristic.Id))
                {
                    continue;
                }

                AddInputCharacteristicColumn(grid, characteristic, startIndex++);
            }
        }

        /// <summary>
        /// Ajouter la colonne d'un critère à la grille
        /// </summary>
        /// <param name="grid">Grille à étendre</param>
        /// <param name="characteristic">Critère</param>
        /// <param name="startIndex">Index de Début d'insertion</param>
        private static void AddInputCharacteristicColumn(ExtendedDataGrid grid, PV.Common.Characteristic.Characteristic characteristic, int startIndex)
        {
            // Binds to CharacteristicValuesToDisplay[<id as 32 hex digits>].Value on each row; the
            // "N" format is the same id format used in the column name.
            var dataLink = new DataLink(string.Format(CultureInfo.InvariantCulture, "{0}[{1}].Value", _propertyPath, characteristic.Id.ToString("N")));
            var column = SetExtendedDataGridColumnDatas(null, characteristic, dataLink);
            // A kind not handled by SetExtendedDataGridColumnDatas yields null, and no column is
            // inserted.
            if (column == null)
            {
                return;
            }

            grid.Columns.Insert(startIndex, column);
        }

        /// <summary>
        /// Construire l'entête d'une colonne
        /// </summary>
        /// <param name="characteristic">Critère</param>
        /// <returns>Nom de l'entête d'une colonne</returns>
        private static string BuildColumnHeader(PV.Common.Characteristic.Characteristic characteristic)
        {
            // The header is the name, with the unit in parentheses when one is set; for example,
            // name Height and unit cm give "Height (cm)".
            var header = new StringBuilder();
            header.Append(characteristic.Name);
            if (!string.IsNullOrEmpty(characteristic.UnitName))
            {
                header.Append(string.Format(CultureInfo.InvariantCulture, " ({0})", characteristic.UnitName));
            }
            return header.ToString();
        }

        /// <summary>
        /// Générer la chaine pour le format pour les critères de type numeric
        /// </summary>
        /// <param name="integerNumber">Nombre de chiffres en partie entière</param>
        /// <param name="decimalNumber">Nombre de chifres en partie décimale</param>
        /// <returns>Chaine du format</returns>
        public static string GenerateFormatText(short integerNumber, short decimalNumber)
        {
            // Builds a .NET custom numeric format: integerNumber - 1 optional digits, then one
            // required 0, then a point and decimalNumber optional digits. Inputs 3 and 2 give
            // "##0.##", and 1 and 0 give "0". An integerNumber of 0 or less still gives "0"
            // because the first loop does not run.
            var formatText = new StringBuilder();
            for (int i = 0; i < integerNumber - 1; i++)
            {
                formatText.Append("#");
            }
            formatText.Append("0");
            if (decimalNumber > 0)
            {
                formatText.Append(".");

                for (int i = 0; i < decimalNumber; i++)
                {
                    formatText.Append("#");
                }
            }
            return formatText.ToString();
        }

        /// <summary>
        /// Obtenir le nom de binding pour entrainer la modification du rightType des cells
        /// </summary>
        private static string GetCellOverrideRightTypeBindingName(string id)
        {
            // Chooses the row property path that supplies a per-cell right type; for crop
            // production documents it is indexed by the characteristic id, and any other unlisted
            // concept gets an empty path.
            switch (_concept)
            {
                case PV.Common.Concept.CropProductionDocument:
                    return string.Format("CharacteristicsRightType[{0}]", id);
                case PV.Common.Concept.PlotDivision:
                    return "CharcteristicRightType";
                case PV.Common.Concept.InvoiceDocument:
                    return "IsInvoiceOverrideRightType";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// en fonction du concept, récupérer le droit associé à la fonction correspondante
        /// </summary>
        /// <param name="concept">Concept</param>
        /// <returns>Type de droit de la fonction associée au concept</returns>
        private static RightType GetRightType(PV.Common.Concept concept)
        {
            // Maps each supported concept to a function id; a concept with no id gets
            // RightType.None, which makes InitCharacteristicColumns skip all work.
            string functionId = "";
            switch (concept)
            {
                case PV.Common.Concept.InvoiceDocument:
                    functionId = "268";
                    break;
                case PV.Common.Concept.PlotDivision:
                    functionId = "310";
                    break;
                case PV.Common.Concept.CropProductionDocument:
                    functionId = "312";
                    break;
                case PV.Common.Concept.TreatmentManagement:
                    functionId = "314";
                    break;
            }

            if (string.IsNullOrEmpty(functionId))
            {
                return RightType.None;
            }

            // The right type is the one of the function registered under that id in
            // FunctionManager.
            return FunctionManager.Instance.GetFunction(functionId).RightType;
        }

        /// <summary>
        /// Methode qui permet de setter les colonnes de la grille à l'initialisation pour que lors des editions en mode RO, celle ci soient crées 
        /// </summary>
        public static void InitCharacteristicColumns(IPVModule module, DisplayDataItemsControl displayDataItemsControl, PV.Common.Concept concept)
        {
            if (GetRightType(concept) == RightType.None)
            {
                return;
            }

            // The provider is cleared before loading so characteristics from an earlier load are
            // not mixed into this result.
            module.InstanceFor<CharacteristicDataProvider>(
                 CharacteristicDataProvider.Description).Clear();

            // chargement des critères en fonction du concept
            var characteristicResult = module.InstanceFor<CharacteristicDataProvider>(
               CharacteristicDataProvider.Description).Load(concept);

            // If the load fails, no column on the grid is touched.
            if (module.CheckBusinessResult(characteristicResult))
            {
                //Chargement des valeurs liées aux items list
                module.InstanceFor<LookupCharacteristicValueItemsDataProvider>(
                LookupCharacteristicValueItemsDataProvider.Description).Clear();
                // Values are loaded only for visible item-list characteristics that have at least
                // one list, so their lookup columns can show the chosen items. A single failed
                // load ends the method before any column changes.
                foreach (var characteristic in characteristicResult.Value.Where(item => item.IsVisible && item.Kind == Lanlavik.PV.Common.Characteristic.CharacteristicKind.ItemList && item.ItemLists != null && item.ItemLists.Any()))
                {
                    var lookupResult = module.InstanceFor<LookupCharacteristicValueItemsDataProvider>(
                    LookupCharacteristicValueItemsDataProvider.Description).LoadByCharacteristicId(characteristic.Id);
                    if (!module.CheckBusinessResult(lookupResult))
                    {
                        return;
                    }
                }

                List<Guid> columnExistToCharacteristicIds = new List<Guid>();
                List<DataGridColumn> toBeDeleted = new List<DataGridColumn>();

                // Characteristic columns are matched by the id in their name. Columns to drop are
                // only collected here, because the column collection cannot be changed while it is
                // being enumerated.
                foreach (var item in displayDataItemsControl.Columns)
                {
                    var extendedColumn = item as IExtendedDataGridColumn;
                    if (extendedColumn != null && extendedColumn.Name.StartsWith("xCharacteristic"))
                    {
                        // The second '_' part of the name is the id; new Guid throws
                        // FormatException if it is not a valid id.
                        string characteristicId = extendedColumn.Name.Split('_')[1];
                        var characteristic = characteristicResult.Value.FirstOrDefault(c => c.Id.Equals(new Guid(characteristicId)));

                        //Si on a plus le droit de voire le critère
                        if (characteristic == null || characteristic.IsVisible == false)
                        {
                            //On supprime la colonne
                            toBeDeleted.Add(item);
                            continue;
                        }

                        //Sinon ... on a toujours le droit
                        columnExistToCharacteristicIds.Add(characteristic.Id);
                        // An existing column only gets its header, tooltip and text or numeric
                        // limits refreshed; its name, binding and cell right binding stay as
                        // created, so _concept is not read on this path.
                        SetExtendedDataGridColumnDatas(item as DataGridBoundColumn, characteristic, null);
                    }
                }

                //Suppression des colonnes s'il y en a
                foreach (var item in toBeDeleted)
                {
                    displayDataItemsControl.Columns.Remove(item);
                }

                // All characteristics are passed in; those listed in
                // columnExistToCharacteristicIds or not visible are skipped, and this call is also
                // where _concept gets set.
                GenerateCharacteristicColumns(concept, displayDataItemsControl, characteristicResult.Value, columnExistToCharacteristicIds);
            }
        }
        /// <summary>
        /// Methode qui permet de créer une colonne selon le type du critère
        /// </summary>
        /// <param name="column">Colonne optionelle</param>
        /// <param name="characteristic">Critère</param>
        /// <param name="dataLink">Lien pour le binding</param>
        private static DataGridBoundColumn SetExtendedDataGridColumnDatas(DataGridBoundColumn column, PV.Common.Characteristic.Characteristic characteristic, DataLink dataLink)
        {
            // A null column means a new one is created; otherwise the given column is updated in
            // place.
            bool isCreaionOfColumn = column == null;
            switch (characteristic.Kind)
            {
                // The lookup column is bound to the selected item id and uses the characteristic
                // value items lookup kind.
                case Lanlavik.PV.Common.Characteristic.CharacteristicKind.ItemList:
                    if (isCreaionOfColumn)
                    {
                        column = new ExtendedDataGridLookupColumn();
                        (column as ExtendedDataGridLookupColumn).Kind = LookupKindsManager.GetKind("LookupCharacteristicValueItems");
                        (column as ExtendedDataGridLookupColumn).SetDataLink(dataLink, LookupColumnPropertyBinding.SelectedId);
                        // The handler is attached only when the column is created; it captures
                        // this characteristic so the lookup is initialised with its id and offers
                        // only its values.
                        LookupModule<LookupCharacteristicValueItemsModule, PV.Common.Characteristic.LookupItemListVariable, EntityViewBase<PV.Common.Characteristic.LookupItemListVariable>, Guid, PV.Common.Characteristic.LookupCharacteristicValueFilter, EntityViewBase<PV.Common.Characteristic.LookupCharacteristicValueFilter>>
                            .LookupEvents[column as ExtendedDataGridLookupColumn].Initialize += (sender, e) =>
                        {
                            e.Params.CharacteristicId = characteristic.Id;
                        };
                    }
                    break;
                // MaxLength is applied outside the creation branch, so a changed maximum also
                // reaches an existing column.
                case Lanlavik.PV.Common.Characteristic.CharacteristicKind.Text:
                    // Il s'agit de text
                    if (isCreaionOfColumn)
                    {
                        column = new ExtendedDataGridTextColumn();
                        (column as ExtendedDataGridTextColumn).SetDataLink(dataLink);
                    }
                    (column as ExtendedDataGridTextColumn).MaxLength = (int)characteristic.MaxLength;
                    break;
                // The format is recomputed on every call from the integer and decimal digit
                // counts, so existing columns follow changes to the characteristic.
                case Lanlavik.PV.Common.Characteristic.CharacteristicKind.Numeric:
                    // Il s'agit d'un chiffre (decimal)
                    if (isCreaionOfColumn)
                    {
                        column = new ExtendedDataGridTextColumn();
                        (column as ExtendedDataGridTextColumn).TextType = TextType.StringFixedNumber;
                        (column as ExtendedDataGridTextColumn).FixedInteger = true;
                        (column as ExtendedDataGridTextColumn).FixedDecimal = true;
                        (column as ExtendedDataGridTextColumn).SetDataLink(dataLink);
                    }
                    (column as ExtendedDataGridTextColumn).FormatText = CommonRule.GetNumericFormat(characteristic.IntegerNumber, characteristic.DecimalNumber);
                    break;
                case Lanlavik.PV.Common.Characteristic.CharacteristicKind.Date:
                    // Il s'agit d'une date
                    if (isCreaionOfColumn)
                    {
                        column = new ExtendedDataGridDatePickerColumn();
                        (column as ExtendedDataGridDatePickerColumn).SetDataLink(dataLink);
                    }

                    break;
                // Clipboard copies read the same path through BooleanToStringConverter, so they
                // yield text rather than the raw bool.
                case Lanlavik.PV.Common.Characteristic.CharacteristicKind.YesNo:
                    // Il s'agit d'un booléen
                    if (isCreaionOfColumn)
                    {
                        column = new ExtendedDataGridCheckBoxColumn();
                        (column as ExtendedDataGridCheckBoxColumn).ClipboardContentBinding = new Binding(dataLink.Path.Path) { Converter = new BooleanToStringConverter() };
                        (column as ExtendedDataGridCheckBoxColumn).SetDataLink(dataLink);
                    }

                    break;
            }

            // The column is null only when no column was passed in and the kind matched no case.
            if (column != null)
            {
                var extendedDataGridColumn = column as IExtendedDataGridColumn;
                if (isCreaionOfColumn)
                {
                    // An example name is xCharacteristic_<32 hex
                    // digits>_CharacteristicValuesToDisplay. The "N" id contains no '_' or '-', so
                    // Split('_')[1] gives the id back.
                    extendedDataGridColumn.Name = string.Format(CultureInfo.CurrentCulture, "xCharacteristic_{0}_{1}", characteristic.Id.ToString("N"), _propertyPath.Replace('.', '_'));
                    column.CanUserSort = true;
                    column.Width = 160;

                    extendedDataGridColumn.CanUserGroup = false;

                    extendedDataGridColumn.CellOverrideRightTypeBinding = new Binding(GetCellOverrideRightTypeBindingName(characteristic.Id.ToString("N")));
                    // Initial visibility follows IsVisibleInMaster, the same flag that
                    // RemoveCharacteristicColumns sends back to the service.
                    FunctionManager.SetOverrideVisibility(column, characteristic.IsVisibleInMaster ? Visibility.Visible : Visibility.Collapsed);
                }

                // The header and tooltip are set for new and existing columns alike, so a renamed
                // characteristic shows its new name.
                extendedDataGridColumn.LongHeader = characteristic.Tooltip;
                column.Header = BuildColumnHeader(characteristic);
            }

            return column;
        }
        /// <summary>
        /// Invoked before saving the format state
        /// Saves the visibility of the characteristic columns
        /// </summary>
        /// <param name="mainFormatState">Format  state</param>
        public static void RemoveCharacteristicColumns(MainFormatState mainFormatState)
        {
            // Only the first grid format state is read; without one, nothing is sent.
            DisplayDataItemsControlFormatState formatState = mainFormatState.FormatStates.FirstOrDefault(
                item => item is DisplayDataItemsControlFormatState) as DisplayDataItemsControlFormatState;

            if (formatState == null)
            {
                return;
            }

            var columnsFormatStateToRemove = new List<ExtendedDataGridColumnFormatState>();

            var dictCharacteristicIdIsVisisble = new Dictionary<Guid, bool>();
            // For each characteristic column, the id parsed from its name is mapped to whether the
            // column is visible; Dictionary.Add throws if two format states carry the same id.
            foreach (var columnFormatState in formatState.ColumnFormatStates)
            {
                if (columnFormatState.Name.StartsWith("xCharacteristic"))
                {
                    columnsFormatStateToRemove.Add(columnFormatState);
                    var splittedName = columnFormatState.Name.Split('_');
                    dictCharacteristicIdIsVisisble.Add(new Guid(splittedName[1]), columnFormatState.IsVisible);
                }
            }

            // The service is called only when at least one characteristic column was found.
            if (dictCharacteristicIdIsVisisble.IsNotNullOrEmpty())
            {
                ServiceProviderHelper<IInputCharacteristicService>.Instance.UpdateCharacteristicsVisibilityInMaster(dictCharacteristicIdIsVisisble);
            }
        }
    }
}
