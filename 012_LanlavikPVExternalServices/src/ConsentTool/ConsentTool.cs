using Lanlavik.PV.ExternalServices.Consent;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.CacheEntities;
using Lanlavik.PV.Shared.Consent;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

using System.Reflection.Metadata.Ecma335;




namespace Lanlavik.PV.ExternalServices.ConsentTool
{
    /// <summary>
    /// Based on the user of the request, gets the user partner from the cache. Based on the query parameters, here the contractId, Concept and action.
    /// Depending on the partner consumption mode, perform the corresponding filter computing. 
    /// This filter is then used to execute the strategy and fetch the corresponding result.
    /// Later the returned result and potential warning due to the filter construction are returned.
    /// </summary>
    public class ConsentTool<TEntity> : IConsentTool<TEntity>
    {
        /// <summary>
        /// Initializes a new instance of the ConsentTool class.
        /// </summary>
        /// <param name="consentAdapter">The consent adapter for API calls.</param>
        /// <param name="consentStrategyService">The service for consent strategies.</param>
        /// <param name="aclAdapter">The adapter for ACL operations.</param>
        /// <param name="consentHelperFunctions">The helper functions for partner user consent.</param>
        public ConsentTool(IConsentAdapter consentAdapter, IConsentStrategyService consentStrategyService, IACLAdapter aclAdapter, IPartnerUserConsentHelperFunctions consentHelperFunctions)
        {
            this._consentAdapter = consentAdapter;
            this._consentStrategyService = consentStrategyService;
            this._aclAdapter = aclAdapter;
            this._consentHelperFunctions = consentHelperFunctions;
        }

        /// <summary>
        /// Checks the validity of a contract for a partner.
        /// </summary>
        /// <param name="contractId">The ID of the contract.</param>
        /// <param name="parnterId">The ID of the partner.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        internal async Task<(bool, Result<TEntity>)> CheckPartnerContractValidity(Guid contractId, Guid parnterId, CancellationToken cancellationToken)
        {
            // Both the contract and the partner are sent, so a contract that belongs to another
            // partner is answered as invalid or not found.
            Result<ContractValidityWebDTO> resultContract = await _consentAdapter.GetPartnerContractsValidity(contractId, parnterId, cancellationToken);
            if (resultContract.IsError)
            {
                // A missing contract is reported as Forbidden rather than NotFound, so callers
                // cannot tell whether the contract id exists.
                if (resultContract.Errors[0].ErrorType == ErrorType.NotFound)
                {
                    return (false, Result.Failure<TEntity>(Error.Forbidden("Contract_Not_Found", "The contract does not exist.")));
                }

                return (false, Result.Failure<TEntity>(resultContract.Errors));
            }

            if (!resultContract.Value.IsValid)
            {
                // Every invalidity reason becomes its own Forbidden error, so the caller sees all
                // reasons at once.
                return (false, Result.Failure<TEntity>([.. resultContract.Value.InvalidityReasons.Select(reason => Error.Forbidden(reason.Code, reason.Message))]));
            }

            // On success the Result part is null. Callers must read it only when the flag is
            // false.
            return (true, null);
        }

        /// <summary>
        /// Checks the validity of a concept action for a contract.
        /// </summary>
        /// <param name="contractId">The ID of the contract.</param>
        /// <param name="concept">The concept to check.</param>
        /// <param name="actionToRealize">The action to realize.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        internal async Task<(bool, Result<TEntity>)> CheckConceptActionValidity(Guid contractId, Concept concept, ActionStrategy actionToRealize, CancellationToken cancellationToken)
        {
            // The action name is sent upper-cased, for example Read becomes "READ".
            Result<bool> resultContract = await _consentAdapter.GetConceptActionValidity(contractId, concept, actionToRealize.ToString().ToUpperInvariant(), cancellationToken);
            if (resultContract.IsError)
            {
                return (false, Result.Failure<TEntity>(resultContract.Errors));
            }

            if (!resultContract.Value)
            {
                return (false, Result.Failure<TEntity>(Error.Forbidden("Concept_Action_Validity", "The contract does not allow this operation to be performed on the concept.")));
            }

            return (true, null);
        }

        /// <summary>
        /// Performs checks based on the consumption mode.
        /// </summary>
        /// <param name="partner">The partner user information.</param>
        /// <param name="consumptionModes">The consumption mode.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        internal async Task<Result> ConsumptionModeBasedChecks(UserPartner partner, DataConsumptionModes consumptionModes, ConsentToolsQueryParameters parameters, CancellationToken cancellationToken)
        {
            // Any mode other than Owner or ThirdParty fails with NullValue instead of passing
            // unchecked.
            Result result = consumptionModes switch
            {
                DataConsumptionModes.Owner => await ChecksOnOwnerMode(partner, parameters.DomainId, cancellationToken),
                DataConsumptionModes.ThirdParty => await ChecksOnThirdPartyMode(partner, parameters.ContractId, parameters.Concept, parameters.ActionToRealize, cancellationToken),
                _ => Result.Failure(Error.NullValue),
            };
            return result;
        }

        /// <summary>
        /// Performs checks on third-party mode.
        /// </summary>
        /// <param name="partner">The partner user information.</param>
        /// <param name="contractId">The ID of the contract.</param>
        /// <param name="concept">The concept to check.</param>
        /// <param name="actionToRealize">The action to realize.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        internal async Task<Result> ChecksOnThirdPartyMode(UserPartner partner, Guid contractId, Concept concept, ActionStrategy actionToRealize, CancellationToken cancellationToken)
        {
            // The mode derived from the request must match the partner's registered mode.
            // Otherwise a partner could change mode by adding or leaving out a contract id.
            if (partner.DataConsumptionMode != DataConsumptionModes.ThirdParty)
            {
                return Result.Failure(Error.Forbidden("Error.Forbidden", "A forbidden error has occurred."));
            }

            (bool Success, Result<TEntity>) checkPartnerResult = await CheckPartnerContractValidity(contractId, partner.PartnerId, cancellationToken);
            if (!checkPartnerResult.Success)
            {
                return checkPartnerResult.Item2;
            }

            (bool Success, Result<TEntity>) checkConceptResult = await CheckConceptActionValidity(contractId, concept, actionToRealize, cancellationToken);
            if (!checkConceptResult.Success)
            {
                return checkConceptResult.Item2;
            }

            return Result.Success();
        }

        /// <summary>
        /// Performs checks on owner mode.
        /// </summary>
        /// <param name="partner">The partner user information.</param>
        /// <param name="domainId">The ID of the domain.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        internal async Task<Result> ChecksOnOwnerMode(UserPartner partner, int domainId, CancellationToken cancellationToken)
        {
            if (partner.DataConsumptionMode != DataConsumptionModes.Owner)
            {
                return Result.Failure(Error.Forbidden("Error.Forbidden", "A forbidden error has occurred."));
            }

            // An adapter error is treated the same as "not owned", so lookup failures deny access
            // instead of letting the request through.
            Result<bool> domainResult = await _consentAdapter.IsPartnerOwnedDomainAsync(partner.PartnerId, domainId, cancellationToken);
            if (domainResult.IsError || !domainResult.Value)
            {
                return Result.Failure(Error.Forbidden("Error.Forbidden", "A forbidden error has occurred."));
            }

            return Result.Success();
        }

        /// <summary>
        /// Computes the strategy filter based on the data consumption mode.
        /// </summary>
        /// <param name="consumptionModes">The consumption mode.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the strategy filter.</returns>
        internal async Task<Result<StrategyFilter>> ComputeStrategyFilterBasedOnDataConsumptionMode(DataConsumptionModes consumptionModes, ConsentToolsQueryParameters parameters, CancellationToken cancellationToken)
        {
            if (consumptionModes is not ((DataConsumptionModes.Owner) or (DataConsumptionModes.ThirdParty)))
            {
                return Result.Failure<StrategyFilter>(Error.NullValue);
            }

            if (consumptionModes == DataConsumptionModes.Owner)
            {
                // Owner mode skips the consent lookup. The filter is only the requested domain,
                // loaded at domain level.
                return Result.Success(new StrategyFilter
                {
                    FilterLoadingLevel = LoadingLevel.Domain,
                    DomainIds = [parameters.DomainId]
                });
            }

            List<Warning> warnings = [];
            // Fetching strategie linked to the endpoint'concept -> Complexity n.2
            Result<IPaginationOffset<ConsentStrategy>> resultConsentStrategies = await _consentStrategyService.GetConsentStrategiesAsync(parameters.Concept, parameters.ActionToRealize, null, cancellationToken: default);
            if (!resultConsentStrategies.IsSuccess)
            {
                return Result.Failure<StrategyFilter>(resultConsentStrategies.Errors);
            }

            // The strategies are ordered in a way that duplicate if it exists will take into account like it was intended
            // Ordered by FilteringConceptId before return in the repository, and ordered by consentconceptid when creating the json doc.
            Dictionary<FilteringConcept, Dictionary<ConsentConcept, List<string>>> dicoAttachementConsentConcept = [];
            // This starts as an empty success so that its warnings can be read even when there are
            // no strategies and the loop never runs.
            Result<IReadOnlyCollection<ConsentWebDTO>> resultConsents = Result.Success<IReadOnlyCollection<ConsentWebDTO>>(new List<ConsentWebDTO>());
            // Consents are fetched once per strategy, so the number of remote calls grows with the
            // number of strategies.
            foreach (ConsentStrategy consentStrategy in resultConsentStrategies.Value.Results)
            {
                // Conditions to manage repositionning duplicate filtering concept as a list on the same concepId
                if (!dicoAttachementConsentConcept.ContainsKey(consentStrategy.FilteringConceptId))
                {
                    // Several strategies can share a filtering concept. Their consent concepts are
                    // grouped under one key instead of overwriting each other.
                    dicoAttachementConsentConcept.Add(consentStrategy.FilteringConceptId, new Dictionary<ConsentConcept, List<string>>());
                }

                if (!dicoAttachementConsentConcept[consentStrategy.FilteringConceptId].ContainsKey(consentStrategy.ConsentConceptId))
                {
                    dicoAttachementConsentConcept[consentStrategy.FilteringConceptId].Add(consentStrategy.ConsentConceptId, []);
                }

                // Fetching consents linked to the linked concept on the current iteration strategy -> Complexity n.3
                resultConsents = await _consentAdapter.GetConsents(parameters.ContractId, consentStrategy.ConsentConceptId, cancellationToken);
                if (!resultConsents.IsSuccess)
                {
                    return Result.Failure<StrategyFilter>(resultConsents.Errors);
                }

                // Only consents whose concept id string matches the numeric consent concept are
                // kept, for example "3" for value 3. Expired consents are dropped before their
                // instance ids are collected.
                dicoAttachementConsentConcept[consentStrategy.FilteringConceptId][consentStrategy.ConsentConceptId].AddRange(resultConsents.Value
                    .Where(item => item.ConceptId == ((int)consentStrategy.ConsentConceptId).ToString())
                    .ToList()
                    .RemoveExpiryConsents()
                    .Select(x => x.ConceptInstanceId));
            }

            // Building filter from fetched data (strategies + consents) -> Complexity n.4
            // Can stay on O(1) if the consents/strategies dico are good formed with no duplicate consentconceptid / filteringconceptid in the right
            // final dico of the first loop
            Result<StrategyFilter> filterResult = await BuildStrategyFilterAsync(dicoAttachementConsentConcept, cancellationToken);
            if (filterResult.IsError)
            {
                return Result.Failure<StrategyFilter>(filterResult.Errors);
            }

            // List.Append is the LINQ extension and returns a new sequence, so these calls leave
            // warnings unchanged.
            warnings.Append(resultConsentStrategies.Warnings);
            warnings.Append(resultConsents.Warnings);
            warnings.Append(filterResult.Warnings);

            return Result.Success(filterResult.Value, warnings);
        }

        /// <summary>
        /// Executes the consent tool based on the provided query parameters and strategy.
        /// </summary>
        /// <param name="parameters">The query parameters.</param>
        /// <param name="strategy">The strategy to execute.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the executed result.</returns>
        public async Task<Result<TEntity>> ExecuteAsync(ConsentToolsQueryParameters parameters, IStrategy<TEntity> strategy, CancellationToken cancellationToken)
        {
            List<Warning> warnings = [];

            // Determine consumption mode
            DataConsumptionModes consumptionModes = parameters.ContractId.IsNullOrEmpty() ? DataConsumptionModes.Owner : DataConsumptionModes.ThirdParty;

            Result<UserPartner> partner = await _aclAdapter.GetPartnerFromAutenticatedUserAsync(cancellationToken);
            if (partner.IsError)
            {
                // Every identity lookup error is reported as the same generic Forbidden error.
                return Result.Failure<TEntity>(Error.Forbidden("Error.Forbidden", "A forbidden error has occurred."));
            }

            // Perform consumption mode based checks -> Complexity n.5
            Result checkResult = await ConsumptionModeBasedChecks(partner.Value, consumptionModes, parameters, cancellationToken);
            if (checkResult.IsError)
            {
                return Result.Failure<TEntity>(checkResult.Errors);
            }

            warnings.Append(checkResult.Warnings);

            // Compute strategy filter -> Complexity n.6
            Result<StrategyFilter> strategyFilterResult = await ComputeStrategyFilterBasedOnDataConsumptionMode(consumptionModes, parameters, cancellationToken);
            if (strategyFilterResult.IsError)
            {
                return Result.Failure<TEntity>(strategyFilterResult.Errors);
            }

            warnings.Append(strategyFilterResult.Warnings);

            // The consumption mode is recorded for the user only after checks and filter building
            // have both succeeded.
            Result maximumUserElementsResult = await _consentHelperFunctions.AddUserPartnerConsommationModeAsync(
                parameters.AuthenticatedUserId,
                new UserPartnerConsommationMode(partner.Value.PartnerId,
                consumptionModes)
            );
            if (maximumUserElementsResult.IsError)
            {
                return Result.Failure<TEntity>(Error.Failure("Error.Failure", "A failure has occured."));
            }

            // Execute the strategy with the computed filter -> Complexity n.7
            if (strategyFilterResult.Value.IsEmpty())
            {
                // An empty filter means no data is consented. An empty entity is returned when one
                // can be built, and the strategy is never run.
                Result<(bool, bool)> createEmptyEntityResult = GenericFonctions.TryCreateEmptyEntity<TEntity>(out TEntity emptyEntity);

                if (createEmptyEntityResult.IsSuccess)
                {
                    if (createEmptyEntityResult.Value.Item1 || createEmptyEntityResult.Value.Item2)
                    {
                        return Result.Success<TEntity>(emptyEntity, warnings);
                    }
                }

                // This is reached only when the empty entity was created but neither flag is set.
                // A failed creation falls through to run the strategy with the empty filter.
                if (createEmptyEntityResult.IsSuccess)
                {
                    return Result.Failure<TEntity>(Error.Forbidden("Error.Forbidden", "A forbidden error has occurred."));
                }
            }

            // The strategy receives the computed filter and must apply it itself. The filter
            // narrows the data; it grants no extra access.
            Result<TEntity> result = await strategy.Execute(strategyFilterResult.Value, cancellationToken);

            if (result.IsError)
            {
                return result;
            }

            // Adding the potential warning due to the filter construction and the querry to fetch the linked concept.
            warnings.Append(result.Warnings);
            return Result.Success<TEntity>(result.Value, warnings);
        }

        /// <summary>
        /// Builds the strategy filter for one call based on the consents retrieved from the DB.
        /// </summary>
        /// <param name="dicoAttachementConsentConcept">The dictionary of attachment consent concepts.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the strategy filter.</returns>
        private async Task<Result<StrategyFilter>> BuildStrategyFilterAsync(Dictionary<FilteringConcept, Dictionary<ConsentConcept, List<string>>> dicoAttachementConsentConcept, CancellationToken cancellationToken)
        {
            // Initialize ids
            List<Warning> warnings = [];
            // The domain, farm and field lists are replaced by assignment, while companies are
            // merged through a set. Each key appears only once in the dictionary, so nothing is
            // lost.
            List<int> domainIds = [];
            HashSet<Guid> companyIds = [];
            List<Guid> farmGroupIds = [];
            List<Guid> farmIds = [];
            List<Guid> fieldIds = [];
            foreach (KeyValuePair<FilteringConcept, Dictionary<ConsentConcept, List<string>>> element in dicoAttachementConsentConcept)
            {
                Dictionary<ConsentConcept, List<string>> currentConsentDico = element.Value;
                switch (element.Key)
                {
                    case FilteringConcept.Domain:
                        domainIds = TryParseConsent<int>(currentConsentDico, ConsentConcept.Domain);
                        break;
                    case FilteringConcept.Company:
                        // Company ids are derived from farm and domain consents, not from company
                        // consents.
                        Result<HashSet<Guid>> companyFilterResult = await BuildFilterBasedOnCompanyFiltering(currentConsentDico, cancellationToken);
                        if (companyFilterResult.IsError)
                        {
                            return companyFilterResult.Errors;
                        }

                        companyIds.UnionWith(companyFilterResult.Value);
                        warnings.Append(companyFilterResult.Warnings);
                        break;
                    case FilteringConcept.FarmGroup:
                        // Farm group filtering reads farm consents and maps the farms to their
                        // groups. No farm consents means no group lookup.
                        List<Guid> farmids = TryParseConsent<Guid>(currentConsentDico, ConsentConcept.Farm);
                        if (farmids.Count > 0)
                        {
                            Result<List<Guid>> resultFarmGroup = await _consentAdapter.GetFarmGroupsFromFarms(farmids, cancellationToken);
                            if (!resultFarmGroup.IsSuccess)
                            {
                                return resultFarmGroup.Errors;
                            }

                            farmGroupIds.AddRange(resultFarmGroup.Value);
                            warnings.Append(resultFarmGroup.Warnings);
                        }
                        break;
                    case FilteringConcept.Farm:
                        farmIds = TryParseConsent<Guid>(currentConsentDico, ConsentConcept.Farm);
                        break;
                    case FilteringConcept.Parcel:
                        fieldIds = TryParseConsent<Guid>(currentConsentDico, ConsentConcept.Field);
                        break;
                    default:
                        break;
                }
            }

            // Every third-party filter is loaded at field level, however many of the id lists are
            // filled.
            return Result.Success(new StrategyFilter
            {
                DomainIds = domainIds,
                CompanyIds = [.. companyIds],
                FarmGroupIds = farmGroupIds,
                FarmIds = farmIds,
                FieldIds = fieldIds,
                FilterLoadingLevel = LoadingLevel.Field
            }, warnings);
        }

        /// <summary>
        /// Builds the filter based on company filtering.
        /// </summary>
        /// <param name="consentDico">The consent dictionary.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the hash set of company IDs.</returns>
        private async Task<Result<HashSet<Guid>>> BuildFilterBasedOnCompanyFiltering(Dictionary<ConsentConcept, List<string>> consentDico, CancellationToken cancellationToken)
        {
            HashSet<Guid> companyIds = [];
            List<Warning> warnings = [];
            // Relation between company and farm is through join with the farm in the database.
            List<Guid> farmIds = TryParseConsent<Guid>(consentDico, ConsentConcept.Farm);
            // The remote lookup is skipped when there are no farm ids, which also avoids sending
            // an empty list.
            if (farmIds.Count > 0)
            {
                Result<List<Guid>> resultCompany = await _consentAdapter.GetCompaniesFromFarms(farmIds, cancellationToken);
                if (!resultCompany.IsSuccess)
                {
                    return resultCompany.Errors;
                }

                // A union removes companies reached through both a farm and a domain.
                companyIds.UnionWith(resultCompany.Value);
                warnings.Append(resultCompany.Warnings);
            }

            // Relation between company and domain is throu active Farms.
            List<int> domainIds = TryParseConsent<int>(consentDico, ConsentConcept.Domain);
            if (domainIds.Count > 0)
            {
                Result<List<Guid>> resultCompany = await _consentAdapter.GetCompaniesFromDomains(domainIds, cancellationToken);
                if (!resultCompany.IsSuccess)
                {
                    return resultCompany.Errors;
                }

                companyIds.UnionWith(resultCompany.Value);
                warnings.Append(resultCompany.Warnings);
            }

            return Result.Success(companyIds, warnings);
        }

        /// <summary>
        /// Tries to parse consent values from a dictionary.
        /// </summary>
        /// <typeparam name="T">The type of the values to parse.</typeparam>
        /// <param name="dico">The dictionary containing the consent values.</param>
        /// <param name="concept">The concept to filter by.</param>
        /// <returns>A list of parsed values.</returns>
        private static List<T> TryParseConsent<T>(Dictionary<ConsentConcept, List<string>> dico, ConsentConcept concept)
        {
            // A concept that has no entry gives an empty list rather than an error. Values are
            // parsed to T and duplicates are removed.
            return dico.TryGetValue(concept, out List<string> values) ? values.ParseAndDeduplicate<T>() : [];
        }

        private IACLAdapter _aclAdapter;
        private IConsentStrategyService _consentStrategyService;
        private IConsentAdapter _consentAdapter;
        private IPartnerUserConsentHelperFunctions _consentHelperFunctions;
    }
}
