using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Loads the associations of one concept saved for an import (PV.IEAssociatedItem, as SaveAssociation writes them):
        /// each one becomes a recognition with its association id, the file's label (the value of its variable) and the item it
        /// stands for (its BusinessId, read back from the stored text into the recognition's BusinessId type).
        /// </summary>
        private static BusinessResult<List<T>> LoadAssociations<T>(Concept concept, Guid importId) where T : RecognitionBase, new()
        {
            var businessResult = new BusinessResult<List<T>>();
            var associations = new List<T>();
            const string query = @"SELECT PV.IEAssociatedItem.Id, PV.IEAssociatedItem.BusinessId, PV.IEAssociatedItem_Variable.Value
                                    FROM PV.IEAssociatedItem
                                    LEFT OUTER JOIN PV.IEAssociatedItem_Variable ON (PV.IEAssociatedItem_Variable.IEAssociatedItemId = PV.IEAssociatedItem.Id
                                                                                      AND PV.IEAssociatedItem_Variable.DomainId = PV.IEAssociatedItem.DomainId)
                                    WHERE PV.IEAssociatedItem.IEId = @IEId
                                    AND PV.IEAssociatedItem.ConceptId = @ConceptId
                                    AND PV.IEAssociatedItem.DomainId = @DomainId
                                    ORDER BY PV.IEAssociatedItem.Id;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@IEId", importId);
                    command.SetParam("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(concept), CultureInfo.InvariantCulture));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        T association = null;
                        while (reader.Read())
                        {
                            Guid associationId = reader.GetGuidValue("Id");
                            // An association saved with several variables comes once a variable: the first one labels it.
                            if (association != null && association.AssociationId == associationId)
                            {
                                continue;
                            }

                            association = new T { AssociationId = associationId, AssociationLabel = reader.GetStringValue("Value") };
                            SetBusinessId(association, reader.GetStringValue("BusinessId"));
                            associations.Add(association);
                        }
                    }
                }

                businessResult.Value = associations;
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>Sets the recognition's BusinessId from its stored text (a Guid, a number, an enum value or a text); a text
        /// that does not read as the BusinessId's type leaves it unset.</summary>
        private static void SetBusinessId(RecognitionBase association, string businessId)
        {
            PropertyInfo property = association.GetType().GetProperty("BusinessId");
            if (property == null || string.IsNullOrEmpty(businessId))
            {
                return;
            }

            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = null;
            if (type == typeof(string))
            {
                value = businessId;
            }
            else if (type == typeof(Guid))
            {
                if (Guid.TryParse(businessId, out Guid guid))
                {
                    value = guid;
                }
            }
            else if (type.IsEnum)
            {
                if (Enum.TryParse(type, businessId, out object enumValue))
                {
                    value = enumValue;
                }
            }
            else if (decimal.TryParse(businessId, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number))
            {
                value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }

            if (value != null)
            {
                property.SetValue(association, value);
            }
        }
    }
}
