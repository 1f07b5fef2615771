using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ParcelActivity.Fields.Interfaces;

/// <summary>
/// Synchronous data access for fields, their geometry, crops and authorisation checks.
/// </summary>
public interface IFieldDataAccess
{
    /// <summary>
    /// Charge la liste des outils d'aide à la décision d'une parcelle.
    /// </summary>
    /// <param name="fieldId">Id de la parcelle.</param>
    /// <returns>Liste des outils d'aide à la décision.</returns>
    List<FieldDecisionTool> LoadFieldDecisionTools(Guid fieldId);

    /// <summary>
    /// Charge la liste des spécifications de date et d'intervalle du prochain traitement pour une parcelle étendue par exploitant.
    /// </summary>
    /// <param name="fieldId">Id de la parcelle.</param>
    /// <param name="pagManager">Le gestionnaire de la pagination.</param>
    /// <param name="totalCount">Nombre d'élement total matchant avec nos filtres.</param>
    /// <returns>Liste de spécifications de date et d'intervalle du prochain traitement pour une parcelle étendue par exploitant.</returns>
    List<FieldSpecification> LoadFieldSpecifications(Guid fieldId, PaginationManager<FieldSpecification> pagManager, out int totalCount);

    /// <summary>
    /// Charge les géométries d'une parcelle.
    /// </summary>
    /// <param name="fieldId">Id de la parcelle.</param>
    /// <param name="loadFieldGeometriesWithZNTs">Flag indiquant le chargement des ZNT associées aux géométries.</param>
    /// <returns>Les géométries de la parcelle.</returns>
    FieldGeometry LoadFieldGeometries(Guid fieldId, bool loadFieldGeometriesWithZNTs);

    /// <summary>
    /// Charge les géométries des parcelles demandées.
    /// </summary>
    /// <param name="fieldIds">Lise des id de parcelles.</param>
    /// <returns>Liste des géométries des parcelles</returns>
    IDictionary<Guid, FieldGeometry> LoadFieldGeometries(HashSet<Guid> fieldIds);

    /// <summary>
    /// Charge la liste des espèces de raisin cultivées pour une parcelle
    /// </summary>
    /// <param name="fieldId">Id de la parcelle.</param>
    /// <param name="pagManager">Paramètre des entrées de la pagination.</param>
    /// <returns>Liste des espèces de raisin cultivées pour une parcelle.</returns>
    List<FieldPlantedGrape> LoadFieldPlantedGrapes(Guid fieldId, PaginationManager<FieldPlantedGrape> pagManager);

    /// <summary>
    /// Vérifie si les parcelles sont appartiennent aux exploitations autorisées.
    /// </summary>
    /// <param name="authorizedFarmIds">Identifiants des exploitations autorisées.</param>
    /// <param name="fieldIds">Identifiants des parcelles à vérifier.</param>
    /// <returns>Le résultat de la vérification.</returns>
    Dictionary<Guid, bool> AreFieldsAuthorized(List<Guid> authorizedFarmIds, List<Guid> fieldIds);

    /// <summary>
    /// Charge la liste des champs.
    /// </summary>
    /// <param name="farmIds">Id de la structure de production.</param>
    /// <param name="harvestYear">Année de récolte.</param>
    /// <param name="harvestYearId">Id de l'année de récolte.</param>
    /// <param name="fromDateTime">Date et heure de dernière consultation</param>
    /// <param name="paginationManager">Gestionnaire de pagination.</param>
    /// <param name="totalCount">Nombre total de champs.</param>
    /// <param name="projection">Projection à charger.</param>
    /// <returns>Liste de champs.</returns>
    List<Field> LoadFields(List<Guid> farmIds, int? harvestYear, Guid? harvestYearId, DateTime? fromDateTime, PaginationManager<Field> paginationManager, out int totalCount, ProjectionLevel projection);

    /// <summary>
    /// Charge un champ par son id.
    /// </summary>
    /// <param name="fieldId">Id du champ.</param>
    /// <param name="projection">Projection du champ.</param>
    /// <returns>Le champ correspondant à son id.</returns>
    Field LoadField(Guid fieldId, ProjectionLevel projection);

    /// <summary>
    /// Charge un ensemble de champs par leurs ids.
    /// </summary>
    /// <param name="fieldIds">Ids des champs.</param>
    /// <param name="projection">Projection du champ.</param>
    /// <returns>L'ensemble de champs avec des ids spécifiques.</returns>
    List<Field> LoadFields(List<Guid> fieldIds, ProjectionLevel projection);

    /// <summary>
    /// Charge la liste des zones non épandable d'un champ.
    /// </summary>
    /// <param name="fieldId">Id du champ</param>
    /// <param name="projection">Le niveau de projection, seul le Minimal est géré.</param>
    /// <returns>Liste de NonSpreadableAreas</returns>
    List<NonSpreadableArea> LoadNonSpreadableAreas(Guid fieldId, ProjectionLevel projection = ProjectionLevel.Minimal);

    /// <summary>
    /// Charge la plante cultivée principale d'une parcelle.
    /// </summary>
    /// <param name="fieldId">Id de la parcelle étendue par exploitant.</param>
    /// <returns>La plante cultivée de la parcelle.</returns>
    FieldCrop LoadFieldCrop(Guid fieldId);

    /// <summary>
    /// Vérifie si les parcelles ont la même année de récolte.
    /// </summary>
    /// <param name="fieldIds">Ids des parcelles.</param>
    /// <returns>Boolean indiquant si les parcelles ont la même année de récolte.</returns>
    bool DoFieldsHaveSameHarvestYear(List<Guid> fieldIds);

    /// <summary>
    /// Vérifie si les parcelles ont la même unité de gestion.
    /// </summary>
    /// <param name="fieldIds">Ids des parcelles.</param>
    /// <returns>Boolean indiquant si les parcelles ont la même unité de gestion.</returns>
    bool DoFieldsHaveSameFarmGroup(List<Guid> fieldIds);

    /// <summary>
    /// Vérifie si les ids passées en paramètres existent.
    /// </summary>
    /// <param name="ids">La liste des ids à vérifier.</param>
    /// <param name="nonExistantIds">Les ids non existants</param>
    /// <returns>Vrai si tous les ids sont existants ; sinon Faux.</returns>
    bool Exist(List<Guid> ids, out List<Guid> nonExistantIds);

    /// <summary>
    /// Revoi une liste des id d'exploitation de donné une liste d'id de field
    /// </summary>
    /// <param name="ids">la listes des id pour lesquels on veux les id des ferme</param>
    /// <returns>retourne la liste de valeur unique pour la liste d'entrée des id de ferme</returns>
    List<Guid> GetFarmIdsFromFieldIds(List<Guid> ids);

    /// <summary>
    /// Renvoi le type de parcelle de chacune des parcelles passées en paramètre.
    /// </summary>
    /// <param name="fieldIds">Identifiants des parcelles.</param>
    Dictionary<Guid, int> GetDicIdAndPVPlotKindId(List<Guid> fieldIds);

    /// <summary>
    /// Renvoi la liste des identifiants des entités supprimées d'après la date passée en paramètre.
    /// </summary>
    /// <param name="fromDateTime">Date permettant de filtrer les identifiants des entités supprimées.</param>
    List<Guid> GetDeletedItemIds(DateTime? fromDateTime);

    /// <summary>
    /// Maps each field id to a support id.
    /// </summary>
    Dictionary<Guid, Guid> GetSupportIdsFromFields(List<Guid> fieldsIds);

    /// <summary>
    /// Returns the harvest year id of a single field.
    /// </summary>
    Guid GetHarvestYearIdFromFieldId(Guid fieldsId);

    (IList<Field> Paged, int Total) LoadFieldsFilters(GetFieldsFilters filters);
}
