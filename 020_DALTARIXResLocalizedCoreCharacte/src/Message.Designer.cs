#pragma warning disable 1591

namespace DALTARIX.Res.Localized.Core.Characteristic {
    /// <summary>
    ///   Une classe de ressource fortement typée pour la recherche de chaînes localisées, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou regénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Message {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Message() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DALTARIX.Res.Localized.Core.Characteristic.Message", typeof(Message).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CharacExistingErrorMessage {
            get {
                return ResourceManager.GetString("CharacExistingErrorMessage", resourceCulture);
            }
        }
        
        internal static string CharacItemListExistingErrorMessage {
            get {
                return ResourceManager.GetString("CharacItemListExistingErrorMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmBotaSpeDeleteLargeListMessage {
            get {
                return ResourceManager.GetString("ConfirmBotaSpeDeleteLargeListMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmBotaSpeDeleteOneEntityMessage {
            get {
                return ResourceManager.GetString("ConfirmBotaSpeDeleteOneEntityMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmBotaSpeDeleteSmallListMessage {
            get {
                return ResourceManager.GetString("ConfirmBotaSpeDeleteSmallListMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteLargeList {
            get {
                return ResourceManager.GetString("ConfirmDeleteLargeList", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteLargeListWithReadOnly {
            get {
                return ResourceManager.GetString("ConfirmDeleteLargeListWithReadOnly", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteOneEntity {
            get {
                return ResourceManager.GetString("ConfirmDeleteOneEntity", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteOneEntityWithReadOnly {
            get {
                return ResourceManager.GetString("ConfirmDeleteOneEntityWithReadOnly", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteSmallList {
            get {
                return ResourceManager.GetString("ConfirmDeleteSmallList", resourceCulture);
            }
        }
        
        internal static string ConfirmDeleteSmallListWithReadOnly {
            get {
                return ResourceManager.GetString("ConfirmDeleteSmallListWithReadOnly", resourceCulture);
            }
        }
        
        internal static string ConfirmItemListVariableDeleteLargeListMessage {
            get {
                return ResourceManager.GetString("ConfirmItemListVariableDeleteLargeListMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmItemListVariableDeleteOneEntityMessage {
            get {
                return ResourceManager.GetString("ConfirmItemListVariableDeleteOneEntityMessage", resourceCulture);
            }
        }
        
        internal static string ConfirmItemListVariableDeleteSmallListMessage {
            get {
                return ResourceManager.GetString("ConfirmItemListVariableDeleteSmallListMessage", resourceCulture);
            }
        }
        
        internal static string DecimalNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage {
            get {
                return ResourceManager.GetString("DecimalNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage", resourceCulture);
            }
        }
        
        internal static string DecimalNumberIsNullWhenKindIsNumericErrorMessage {
            get {
                return ResourceManager.GetString("DecimalNumberIsNullWhenKindIsNumericErrorMessage", resourceCulture);
            }
        }
        
        internal static string IntegerNumberChangeForSmallerValueErrorMessage {
            get {
                return ResourceManager.GetString("IntegerNumberChangeForSmallerValueErrorMessage", resourceCulture);
            }
        }
        
        internal static string IntegerNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage {
            get {
                return ResourceManager.GetString("IntegerNumberIsNotNullWhenKindIsAlphaNumericOrListErrorMessage", resourceCulture);
            }
        }
        
        internal static string IntegerNumberIsNullWhenKindIsNumericErrorMessage {
            get {
                return ResourceManager.GetString("IntegerNumberIsNullWhenKindIsNumericErrorMessage", resourceCulture);
            }
        }
        
        internal static string IsSystemErrorMessage {
            get {
                return ResourceManager.GetString("IsSystemErrorMessage", resourceCulture);
            }
        }
        
        internal static string IsUsedErrorMessage {
            get {
                return ResourceManager.GetString("IsUsedErrorMessage", resourceCulture);
            }
        }
        
        internal static string ItemListsIsNotEmptyWhenKindIsNotListErrorMessage {
            get {
                return ResourceManager.GetString("ItemListsIsNotEmptyWhenKindIsNotListErrorMessage", resourceCulture);
            }
        }
        
        internal static string ItemListVariableNameIsNotUniqueErrorMessage {
            get {
                return ResourceManager.GetString("ItemListVariableNameIsNotUniqueErrorMessage", resourceCulture);
            }
        }
        
        internal static string ItemListVariableNameIsNullOrWhiteSpaceErrorMessage {
            get {
                return ResourceManager.GetString("ItemListVariableNameIsNullOrWhiteSpaceErrorMessage", resourceCulture);
            }
        }
        
        internal static string ItemListVariableNameIsTooLongErrorMessage {
            get {
                return ResourceManager.GetString("ItemListVariableNameIsTooLongErrorMessage", resourceCulture);
            }
        }
        
        internal static string KindIsUndefinedErrorMessage {
            get {
                return ResourceManager.GetString("KindIsUndefinedErrorMessage", resourceCulture);
            }
        }
        
        internal static string MaxLengthChangeForSmallerValueErrorMessage {
            get {
                return ResourceManager.GetString("MaxLengthChangeForSmallerValueErrorMessage", resourceCulture);
            }
        }
        
        internal static string MaxLengthIsNotNullWhenKindIsNumericErrorMessage {
            get {
                return ResourceManager.GetString("MaxLengthIsNotNullWhenKindIsNumericErrorMessage", resourceCulture);
            }
        }
        
        internal static string MaxLengthIsNullWhenKindIsAlphaNumericOrListErrorMessage {
            get {
                return ResourceManager.GetString("MaxLengthIsNullWhenKindIsAlphaNumericOrListErrorMessage", resourceCulture);
            }
        }
        
        internal static string MaxValueIsNotNullWhenKindIsNotNumeric {
            get {
                return ResourceManager.GetString("MaxValueIsNotNullWhenKindIsNotNumeric", resourceCulture);
            }
        }
        
        internal static string MaxValueMustBeGretterThanMinValue {
            get {
                return ResourceManager.GetString("MaxValueMustBeGretterThanMinValue", resourceCulture);
            }
        }
        
        internal static string MinValueIsNotNullWhenKindIsNotNumeric {
            get {
                return ResourceManager.GetString("MinValueIsNotNullWhenKindIsNotNumeric", resourceCulture);
            }
        }
        
        internal static string MinValueMustBeLowerThanMaxValue {
            get {
                return ResourceManager.GetString("MinValueMustBeLowerThanMaxValue", resourceCulture);
            }
        }
        
        internal static string NameIsNullOrWhiteSpaceErrorMessage {
            get {
                return ResourceManager.GetString("NameIsNullOrWhiteSpaceErrorMessage", resourceCulture);
            }
        }
        
        internal static string SyncCharacteristicMessage {
            get {
                return ResourceManager.GetString("SyncCharacteristicMessage", resourceCulture);
            }
        }
        
        internal static string WithSameNameAlreadyExistingErrorMessage {
            get {
                return ResourceManager.GetString("WithSameNameAlreadyExistingErrorMessage", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
