/*
 * Builds and runs one SQL Server query that returns farm rows for printing: each row joins a
 * farm's PV.Third record with its farm data and, on request, its company, advisor, PER, PLVH,
 * spreading-plan, OAD and OADPHYTO data, under EXPLOIT_-style aliases. LoadFarm first validates
 * the sort clause with IsOrderByClause and adds its columns to filter.UsedFields through
 * GetOrderByFieldNames. It then reads one rights function, and assembles the select list, the FROM
 * joins and the WHERE clause in that order, binding the parameters last. A null UsedFields selects
 * every optional group; otherwise a group is added when any of its tested aliases is listed, and
 * the join its columns read from is added further down on a matching test. The caller gets null on
 * a rights failure, or an open reader tied to its connection; SQL errors are analysed into
 * businessResult and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Accepts only ORDER BY followed by one or more comma-separated names made of word
        /// characters, dots and square brackets, each optionally followed by ASC or DESC, then
        /// optional semicolons and spaces. For example "ORDER BY PV.Farm.Code DESC, [EXPLOIT_NOM]"
        /// matches, while "ORDER BY EXPLOIT_CODE; DROP" or any clause with parentheses or quotes
        /// does not. The match ignores letter case and is anchored at both ends, so nothing may
        /// come before or after the clause.
        /// </summary>
        private static readonly Regex OrderByClauseRegex = new Regex(
            @"^\s*ORDER\s+BY\s+[\w.\[\]]+(\s+(ASC|DESC))?(\s*,\s*[\w.\[\]]+(\s+(ASC|DESC))?)*\s*;*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Lets an absent sort through: null, empty or all-whitespace text counts as valid, and
        /// LoadFarm then appends it as it stands, which adds no sort.
        /// </summary>
        private static bool IsOrderByClause(string orderBy)
        {
            // The null test comes first, so the regex never runs on null.
            return String.IsNullOrWhiteSpace(orderBy) || OrderByClauseRegex.IsMatch(orderBy);
        }

        /// <summary>
        /// Turns a sort clause into bare column names, so that the columns it sorts on can be
        /// selected as well. A leading "ORDER BY" and each "ASC" or "DESC" are removed in any
        /// letter case, then the spaces and trailing semicolons. For example,
        /// "order by EXPLOIT_CODE desc, EXPLOIT_NOM ASC;" gives "EXPLOIT_CODE" and "EXPLOIT_NOM".
        /// </summary>
        private static IEnumerable<string> GetOrderByFieldNames(string orderBy)
        {
            // Strips the keywords only at the very start of the text. A name list without ORDER BY
            // passes this step unchanged.
            string fields = Regex.Replace(orderBy, @"^\s*ORDER\s+BY\s+", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Needs whitespace before the direction word and a word boundary after it. So
            // "FARM_DESC" stays whole, while "FARM DESC" loses its direction.
            fields = Regex.Replace(fields, @"\s+(ASC|DESC)\b", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Only space characters are removed. Once the keywords are gone, this joins each name
            // to its commas, so "EXPLOIT_CODE, EXPLOIT_NOM" becomes "EXPLOIT_CODE,EXPLOIT_NOM".
            fields = fields.Replace(" ", "");
            // Semicolons are trimmed only at the ends, and only after spaces are gone, so
            // "EXPLOIT_NOM ;" also loses its semicolon.
            fields = fields.Trim(';');
            // Names keep any prefix and brackets: "[PV].[Farm].[Code]" comes back as written and
            // only matches a UsedFields entry spelled the same way. A clause of spaces alone also
            // reaches here, because LoadFarm tests it with IsNullOrEmpty, and it splits into a
            // single empty name.
            return fields.Split(',');
        }

        /// <summary>
        /// Throws ArgumentException for a badly shaped orderBy. It returns null without touching
        /// SQL when computing rights fails, and otherwise returns an open reader whose connection
        /// closes with it, so callers must test for null and dispose the reader. The base third and
        /// farm columns and EXPLOIT_DONNEES_MILEOS are present in every result; the other groups
        /// depend on UsedFields and, for the logos, on IsExport.
        /// </summary>
        public IDataReader LoadFarm(FarmPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));

            // This check runs before anything touches the database because orderBy is appended
            // verbatim to the query text at the very end, not passed as a parameter.
            if (!IsOrderByClause(orderBy))
            {
                throw new ArgumentException("Invalid ORDER BY clause.", nameof(orderBy));
            }

            // farmIds stays null when the filter has no list. A null list and an empty list both
            // lead to the no-farm branch of the WHERE clause.
            List<Guid> farmIds = null;
            // Guid.Empty is what gets bound to @HarvestYearId when the filter's year fails the
            // GuidHelper test. The advisor, PER, OADPHYTO, IE and Mileos parts then compare
            // against that value.
            Guid harvestYearId = Guid.Empty;

            // A local result stands in when the caller passes none, so the rights merge and the
            // SQL error analysis have somewhere to write. The caller then cannot see those
            // details.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (filter.FarmIds != null)
            {
                farmIds = filter.FarmIds;
            }
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                harvestYearId = filter.HarvestYearId;
            }

            // Les champs du tri doivent être chargés
            if (filter.UsedFields != null && !String.IsNullOrEmpty(orderBy))
            {
                // The columns the sort is on are selected as well. This adds to the caller's own
                // list, so a filter object used twice collects the sort columns again, and
                // duplicates may build up in it.
                filter.UsedFields.AddRange(GetOrderByFieldNames(orderBy));
            }

            //MILEOS
            var rightsResult = new BusinessResult();
            // Rights are gathered in their own result and merged into businessResult, and the
            // success test reads businessResult after the merge.
            var functions = ComputeRightDalService.GetFunctions(null, rightsResult, false);
            businessResult.Merge(rightsResult);
            if (!businessResult.IsSuccess)
            {
                // Nothing has been built or opened yet, so no connection or reader exists on this
                // path.
                return null;
            }
            // Only the function under code "304" matters here. When its right type is
            // Professional, each farm is checked for Mileos plot data; otherwise
            // EXPLOIT_DONNEES_MILEOS is a constant 0.
            var isMileosOn = functions.GetFunction("304").RightType == RightType.Professional;

            // ConnectLocal
            var connectLocal = DalHelper.GetConnectLocal(connect);

            // These columns are selected whatever UsedFields holds. Every alias reads from
            // PV.Third, PV.Farm, PV.CuadernoFarm or PV_System.AutonomousCommunity, which the fixed
            // part of the FROM clause always joins. Some sources appear twice: Third.Name as
            // EXPLOIT_NOM and EXPLOIT_RAISONSOCIALE, NationalRegisterNumber as
            // EXPLOIT_NUM_REG_NATIONAL and EXPLOIT_CODE_SIEX, and ProvincialRegisterNumber as
            // EXPLOIT_NUM_REG_PROVINCIAL and EXPLOIT_CODE_REA.
            String sqlQuery = "SELECT " +
                                    "PV.Third.Id                     AS EXPLOIT_IDT" +
                                    ", PV.Third.Name                   AS EXPLOIT_NOM" +
                                    ", PV.Third.Name                   AS EXPLOIT_RAISONSOCIALE" +
                                    ", PV.Third.FirstName              AS EXPLOIT_PRENOM" +
                                    ", PV.Third.Address                AS EXPLOIT_ADRESSE" +
                                    ", PV.Third.AddressComplement      AS EXPLOIT_COMPLEMENT_ADRESSE" +
                                    ", PV.Third.PostalCode             AS EXPLOIT_COMMUNE_CODE_POSTAL" +
                                    ", PV.Third.Telephone              AS EXPLOIT_NUM_TELEPHONE" +
                                    ", PV.Third.MobilePhone            AS EXPLOIT_NUM_MOBILE" +
                                    ", PV.Third.Fax                    AS EXPLOIT_NUM_FAX" +
                                    ", PV.Third.EmailAddress           AS EXPLOIT_EMAIL" +
                                    ", PV.Third.UrlAddress             AS EXPLOIT_SITE_WEB" +
                                    ", PV.Third.NationalIdentification AS EXPLOIT_SIRET" +
                                    ", PV.Third.Comment                AS EXPLOIT_COMMENTAIRE" +
                                    ", PV.Third.Region                 AS EXPLOIT_REGION" +
                                    ", PV.Farm.FarmGroupId             AS EXPLOIT_IDT_GROUPE_EXPLOITATION" +
                                    ", PV.Farm.Code                    AS EXPLOIT_CODE" +
                                    ", PV.Farm.NationalRegisterNumber          AS EXPLOIT_NUM_REG_NATIONAL" +
                                    ", PV.Farm.LastModificationDate            AS EXPLOIT_DATEMODIF" +
                                    ", PV.Farm.PACIdentification               AS EXPLOIT_NUMPACAGE" +
                                    ", PV.Farm.ProvincialRegisterNumber        AS EXPLOIT_NUM_REG_PROVINCIAL" +
                                    ", PV.Farm.OrganicFarmingControlsOrganism  AS EXPLOIT_ORGANISME_CONTROL_AGRI_BIO" +
                                    ", PV.Farm.IntegratedProdControlsOrganism  AS EXPLOIT_ORGANISME_CONTROL_PROD_INTEGREE" +
                                    ", PV.Farm.OrganicFarmingControlsThird     AS EXPLOIT_TECH_ORGANISME_CONTROL_AGRI_BIO" +
                                    ", PV.Farm.IntegratedProdControlsThird     AS EXPLOIT_TECH_ORGANISME_CONTROL_PROD_INTEGREE " +
                                    ", PV.Farm.IrrigationClassKindId           AS EXPLOIT_IRRIGATION_CLASSE_IRRIGATION_ID" +
                                    ", PV.Farm.IrrigationControlsOrganism      AS EXPLOIT_IRRIGATION_ORGANISME_CONTROLE" +
                                    ", PV.Farm.IrrigationCertificateNumber     AS EXPLOIT_IRRIGATION_NUMERO_CERTIFICAT" +
                                    ", PV.Farm.IsOADPaperOption                AS EXPLOIT_OPTION_PAPIER" +
                                    ", PV.Farm.EnvironmentalCertificationId    AS EXPLOIT_CERTIFICATION_ENVIRONNEMENTALE" +
                                    ", PV.Farm.NationalRegisterNumber          AS EXPLOIT_CODE_SIEX" +
                                    ", PV_System.AutonomousCommunity.SiexCode   AS EXPLOIT_AUTONOMOUS_COMMUNITY" +
                                    ", PV.CuadernoFarm.Code                    AS EXPLOIT_CUADERNO_ID" +
                                    ", PV.CuadernoFarm.ManagementUnit          AS EXPLOIT_UNITE_GESTION" +
                                    ", PV.Farm.ProvincialRegisterNumber        AS EXPLOIT_CODE_REA";


            // Header logo columns are left out of exports even when requested. The FarmGroup2 and
            // FarmCompany joins they read from are added later on the UsedFields test alone, so an
            // export can carry those joins without their columns.
            if (!filter.IsExport)
            {
                //Logo GED
                if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE"))
                {
                    sqlQuery += " " +
                               ", FarmCompany.HeaderPageLogoName  AS EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE" +
                               ", FarmCompany.HeaderPageLogo      AS EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE ";
                }

            }
            // Same export rule for the parent-company logo. Its FarmCompanyOrganization alias is
            // joined further down on the matching UsedFields test.
            if (!filter.IsExport)
            {
                //Logo GED
                if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE_MERE") || filter.UsedFields.Contains("EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE_MERE"))
                {
                    sqlQuery += " " +
                                       ", FarmCompanyOrganization.HeaderPageLogoName  AS EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE_MERE" +
                                       ", FarmCompanyOrganization.HeaderPageLogo      AS EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE_MERE ";
                }

            }
            // Any one of the four postal aliases brings in all four, together with the inner joins
            // to PV.City and PV.Location below. Because those joins are inner, asking for these
            // fields also drops farms whose third has no matching city, or whose city has no
            // matching location.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_CODE_POSTAL") || filter.UsedFields.Contains("EXPLOIT_NUM_INSEE") ||
                        filter.UsedFields.Contains("EXPLOIT_COMMUNE") || filter.UsedFields.Contains("EXPLOIT_DEPARTEMENT"))
            {
                // The text from GetResourceString is placed between commas in the select list, so
                // it has to be a complete column expression carrying the alias it is given.
                sqlQuery = sqlQuery + " " +
                                ", PV.City.PostalCode              AS EXPLOIT_CODE_POSTAL" +
                                ", PV.City.Code                    AS EXPLOIT_NUM_INSEE" +
                                ", PV.City.Name                    AS EXPLOIT_COMMUNE" +
                                ", " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "EXPLOIT_DEPARTEMENT");
            }

            // The company columns below and the FarmGroup and Company joins further down are
            // added together, on this one test.
            bool usesCompanyFields = filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_NOMSOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_ADRESSE_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_CPLT_ADRESSE_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_CP_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_CODEOS") ||
                         filter.UsedFields.Contains("EXPLOIT_GROUPE_EXPLOIT") || filter.UsedFields.Contains("EXPLOIT_COMMUNE_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_STATUT_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_NUM_SIRET_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_FAX_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_COMMENTAIRE_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_WEB_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_EMAIL_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_TEL_MOBIL_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_TEL_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_DEPARTEMENT_SOCIETE") ||
                         filter.UsedFields.Contains("EXPLOIT_IDT_CLIENT");
            // Only this test adds the company columns. EXPLOIT_ID_SOCIETE is selected with them
            // but is not among the names tested, so a list naming it alone does not bring it in.
            if (usesCompanyFields)
            {
                // In the join for this group, PV.Company is matched with @CompanyKindId and feeds
                // only EXPLOIT_STATUT_SOCIETE through CompanyJuridicalStatus. CompanyThird is
                // matched directly on FarmGroup.CompanyId, so the company's name and contacts come
                // back even when no PV.Company row of that kind exists. The PV.FarmGroup join is
                // inner, so asking for any of these fields drops farms whose FarmGroupId matches
                // no group.
                sqlQuery = sqlQuery + " " +
                                ", CompanyThird.Name                                AS EXPLOIT_NOMSOCIETE" +
                                ", CompanyThird.Address                             AS EXPLOIT_ADRESSE_SOCIETE" +
                                ", CompanyThird.AddressComplement                   AS EXPLOIT_CPLT_ADRESSE_SOCIETE" +
                                ", CompanyThird.PostalCode                          AS EXPLOIT_CP_SOCIETE" +
                                ", CompanyThird.Code                                AS EXPLOIT_CODEOS" +
                                ", PV.FarmGroup.Name                                AS EXPLOIT_GROUPE_EXPLOIT" +
                                ", PV.FarmGroup.CustomerId                          AS EXPLOIT_IDT_CLIENT" +
                                ", City_2.Name                                      AS EXPLOIT_COMMUNE_SOCIETE " +
                                ", " + SqlQueryService.GetResourceString("CompanyJuridicalStatus.NameResourceId", "EXPLOIT_STATUT_SOCIETE") +

                                ", CompanyThird.NationalIdentification              AS EXPLOIT_NUM_SIRET_SOCIETE" +
                                ", CompanyThird.Fax                                 AS EXPLOIT_FAX_SOCIETE" +
                                ", CompanyThird.Comment                             AS EXPLOIT_COMMENTAIRE_SOCIETE" +
                                ", CompanyThird.UrlAddress                          AS EXPLOIT_WEB_SOCIETE" +
                                ", CompanyThird.EmailAddress                        AS EXPLOIT_EMAIL_SOCIETE" +
                                ", CompanyThird.MobilePhone                         AS EXPLOIT_TEL_MOBIL_SOCIETE" +
                                ", CompanyThird.Telephone                           AS EXPLOIT_TEL_SOCIETE" +
                                ", CompanyThird.Id                                  AS EXPLOIT_ID_SOCIETE" +

                                ", " + SqlQueryService.GetResourceString("CompanyLocation.NameResourceId", "EXPLOIT_DEPARTEMENT_SOCIETE");
            }
            // Status id and name are selected as a pair. The left join to
            // PV_System.JuridicalStatus further down is added on the same test, so a farm without
            // a status keeps its row.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_STATUT") || filter.UsedFields.Contains("EXPLOIT_STATUT_IDT"))
            {
                sqlQuery = sqlQuery + " " +
                                ", PV_System.JuridicalStatus.Id AS EXPLOIT_STATUT_IDT" +
                                ", " + SqlQueryService.GetResourceString("PV_System.JuridicalStatus.NameResourceId", "EXPLOIT_STATUT");
            }

            // DRAP
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_DRAP"))
            {
                // The DRAP label relies on the left join to PV_System.RegionalOfficeKind that is
                // added below on the same test.
                sqlQuery = sqlQuery + "," + SqlQueryService.GetResourceString("PV_System.RegionalOfficeKind.NameResourceId", "EXPLOIT_DRAP");
            }
            // Pays
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_CODEISO_PAYS"))
            {
                // The code comes from PV_System.Country matched on the third's CountryLocationId.
                // That table is left joined below, so the code is null when no country row
                // matches.
                sqlQuery = sqlQuery + " " +
                                ", PV_System.Country.Code      AS EXPLOIT_CODEISO_PAYS ";
            }


            // This group also selects EXPLOIT_DATE_CONSEIL_DATECLOTURE, which is not among the
            // names tested.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NOM") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_PRENOM") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_ADRESSE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_COMPLEMENT_ADRESSE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NUM_TELEPHONE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NUM_MOBILE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_EMAIL") ||
                        filter.UsedFields.Contains("EXPLOIT_CONSEIL_CLOTURE") ||
                        filter.UsedFields.Contains("EXPLOIT_CONSEIL_PUBLIE"))
            {
                // The advisor is the third referenced by the farm's PV.Advice row. The join
                // matches advice rows on farm, domain and @HarvestYearId only, with no advice
                // kind, so each advice row found for that year gives its own copy of the farm row.
                // A farm with none keeps one row with these columns null.
                sqlQuery = sqlQuery + " " +
                                ", Third_2.Name               AS EXPLOIT_TECH_CONSEIL_NOM" +
                                ", Third_2.FirstName          AS EXPLOIT_TECH_CONSEIL_PRENOM" +
                                ", Third_2.Address            AS EXPLOIT_TECH_CONSEIL_ADRESSE" +
                                ", Third_2.AddressComplement  AS EXPLOIT_TECH_CONSEIL_COMPLEMENT_ADRESSE" +
                                ", Third_2.Telephone          AS EXPLOIT_TECH_CONSEIL_NUM_TELEPHONE" +
                                ", Third_2.MobilePhone        AS EXPLOIT_TECH_CONSEIL_NUM_MOBILE" +
                                ", Third_2.EmailAddress       AS EXPLOIT_TECH_CONSEIL_EMAIL" +
                                ", PV.Advice.IsClosed         AS EXPLOIT_CONSEIL_CLOTURE" +
                                ", PV.Advice.IsPublished      AS EXPLOIT_CONSEIL_PUBLIE" +
                                ", PV.Advice.ClosingDate      AS EXPLOIT_DATE_CONSEIL_DATECLOTURE ";
            }

            // PER
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PER_CONSEILLER") || filter.UsedFields.Contains("EXPLOIT_PER_PORTABLE_CONSEILLER")
                                || filter.UsedFields.Contains("EXPLOIT_PER_ALTITUDE") || filter.UsedFields.Contains("EXPLOIT_PER_CULTURE_SPE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_CORRECTION_LINEAIRE") || filter.UsedFields.Contains("EXPLOIT_PER_BILAN_IE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PLAN_FUMURE") || filter.UsedFields.Contains("EXPLOIT_PER_DIGESTATS")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PERTE_CONSERVATION_CRECHE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_MARGE_ERREUR_MATIERE_SECHE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_SOLIDE_N") || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_LIQUIDE_N")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_SOLIDE_P") || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_LIQUIDE_P")
                                || filter.UsedFields.Contains("EXPLOIT_PER_NB_FAMILLES_LEGUMES") || filter.UsedFields.Contains("EXPLOIT_PER_DECHETS_LEGUMES"))
            {
                // PER values come from the farm's PV.FarmPER row for @HarvestYearId and from the
                // advisor third it points to, both left joined below on the same test. The four
                // methanisation amounts are wrapped in ISNULL, so they read 0 both when the year
                // has no PER row and when the stored value is null. The other PER columns stay
                // null in those cases.
                sqlQuery = sqlQuery + " " +
                                ", Third_3.Name                            AS EXPLOIT_PER_CONSEILLER" +
                                ", Third_3.MobilePhone                     AS EXPLOIT_PER_PORTABLE_CONSEILLER" +
                                ", PV.FarmPER.Elevation                    AS EXPLOIT_PER_ALTITUDE" +
                                ", PV.FarmPER.HasSpecialCrop               AS EXPLOIT_PER_CULTURE_SPE" +
                                ", PV.FarmPER.HasLinearCorrection          AS EXPLOIT_PER_CORRECTION_LINEAIRE" +
                                ", PV.FarmPER.HasIEBalance                 AS EXPLOIT_PER_BILAN_IE" +
                                ", PV.FarmPER.HasFertiplot                 AS EXPLOIT_PER_PLAN_FUMURE" +
                                ", PV.FarmPER.HasDigestate                 AS EXPLOIT_PER_DIGESTATS" +
                                ", PV.FarmPER.ConservationLoss             AS EXPLOIT_PER_PERTE_CONSERVATION_CRECHE" +
                                ", PV.FarmPER.DryMatterBalanceMarginError  AS EXPLOIT_PER_MARGE_ERREUR_MATIERE_SECHE" +
                                ", ISNULL(PV.FarmPER.SolidProductNMethanisation, 0)   AS EXPLOIT_PER_PRODUIT_SOLIDE_N" +
                                ", ISNULL(PV.FarmPER.LiquidProductNMethanisation, 0)  AS EXPLOIT_PER_PRODUIT_LIQUIDE_N" +
                                ", ISNULL(PV.FarmPER.SolidProductPMethanisation, 0)   AS EXPLOIT_PER_PRODUIT_SOLIDE_P" +
                                ", ISNULL(PV.FarmPER.LiquidProductPMethanisation, 0)  AS EXPLOIT_PER_PRODUIT_LIQUIDE_P" +
                                ", PV.FarmPER.VegetablesFamilyNumber       AS EXPLOIT_PER_NB_FAMILLES_LEGUMES" +
                                ", PV.FarmPER.VegetablesWasteMethanisation       AS EXPLOIT_PER_DECHETS_LEGUMES";
            }

            // PLVH
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PLVH_REGION") || filter.UsedFields.Contains("EXPLOIT_PLVH_MODE_EXPLOITATION") || filter.UsedFields.Contains("EXPLOIT_PLVH_COMMUNAUTE") || filter.UsedFields.Contains("EXPLOIT_PLVH_REMARQUE"))
            {
                // EXPLOIT_PLVH_REGION_THRESHOLD is selected with this group but is not one of the
                // names tested. Unlike PER, the PV.FarmPLVH join below has no year condition. The
                // line breaks inside these verbatim strings become part of the SQL text, where
                // they count as whitespace.
                sqlQuery += " ," + SqlQueryService.GetResourceString("PLVHRegionKind.NameResourceId", "EXPLOIT_PLVH_REGION") + @"
                                  ,PLVHRegionKind.Threshold AS EXPLOIT_PLVH_REGION_THRESHOLD
                                  ," + SqlQueryService.GetResourceString("PLVHFarmMode.NameResourceId", "EXPLOIT_PLVH_MODE_EXPLOITATION") + @"
                                  ," + SqlQueryService.GetResourceString("PLVHCommunity.NameResourceId", "EXPLOIT_PLVH_COMMUNAUTE") + @"
                                   , PV.FarmPLVH.Comment                    AS EXPLOIT_PLVH_REMARQUE ";
            }

            // Plan d'épandage
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PLAN_EPANDAGE_CLOTURE"))
            {
                // AdviceSpreading is a second PV.Advice alias. It is matched on farm, domain and
                // @AdviceKindIdSpreading with no year condition, and that parameter is bound only
                // under this same test.
                sqlQuery = sqlQuery + " " +
                                ", AdviceSpreading.IsClosed   AS EXPLOIT_PLAN_EPANDAGE_CLOTURE ";
            }

            // OAD
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_CODE_VALIDAT"))
            {
                // Each OAD value is a subquery tied to the current farm through PV.Farm.FarmId and
                // filtered on domain, @OADHarvestYear and @OADFertilizing, which come from the
                // filter's OAD fields rather than from HarvestYearId. A farm without a validation
                // row gets null. More than one matching row makes SQL Server fail the whole query,
                // since a subquery used as a column may return at most one value.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT" +
                                        @"
                                            ThirdValidate.Code
                                      FROM
                                            PV.OADValidating V
                                      INNER JOIN PV.Third As ThirdValidate On (V.ThirdId = ThirdValidate.Id AND V.DomainId = ThirdValidate.DomainId)
                                      WHERE
                                            V.DomainId = @DomainId
                                            AND V.HarvestYearId = @OADHarvestYear
                                            AND V.OADFertilizingId = @OADFertilizing
                                            AND V.FarmId = PV.Farm.FarmId ) AS EXPLOIT_CODE_VALIDAT ";
            }

            // Same lookup as the validator code above, returning the validating third's Id
            // instead.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_ID_VALIDAT"))
            {
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT" +
                                            @"
                                            ThirdValidate.Id
                                      FROM
                                            PV.OADValidating V
                                      INNER JOIN PV.Third As ThirdValidate On (V.ThirdId = ThirdValidate.Id AND V.DomainId = ThirdValidate.DomainId)
                                      WHERE
                                            V.DomainId = @DomainId 
                                            AND V.HarvestYearId = @OADHarvestYear
                                            AND V.OADFertilizingId = @OADFertilizing
                                            AND V.FarmId = PV.Farm.FarmId ) AS EXPLOIT_ID_VALIDAT ";
            }

            // The login is reached through the validating third's UserId; with no matching user
            // the column is null.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_LOGIN_VALIDAT"))
            {
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT" +
                                        @"
                                            PV.Users.Login
                                      FROM
                                            PV.OADValidating V
                                                        INNER JOIN PV.Third As ThirdValidate On (V.ThirdId = ThirdValidate.Id AND V.DomainId = ThirdValidate.DomainId)
                                                        LEFT OUTER JOIN PV.Users  ON (ThirdValidate.UserId = PV.Users.Id AND ThirdValidate.DomainId = PV.Users.DomainId)
                                      WHERE
                                            V.DomainId = @DomainId  AND V.HarvestYearId = @OADHarvestYear
                                            AND V.OADFertilizingId = @OADFertilizing
                                            AND V.FarmId = PV.Farm.FarmId ) AS EXPLOIT_LOGIN_VALIDAT ";
            }
            // The date is read straight from PV.OADValidating without going through PV.Third, so
            // it is filled even when the validating third cannot be found.
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_DATE_VALIDAT"))
            {
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT" +
                                        @"
                                            OADValidating.ValidationDate
                                      FROM
                                            PV.OADValidating                                                    
                                      WHERE
                                            PV.OADValidating.DomainId = @DomainId AND PV.OADValidating.HarvestYearId = @OADHarvestYear
                                                            AND PV.OADValidating.OADFertilizingId = @OADFertilizing
                                            AND PV.OADValidating.FarmId = PV.Farm.FarmId ) AS EXPLOIT_DATE_VALIDAT ";
            }

            // OADPHYTO
            if (filter.UsedFields == null)
            {
                // The OADPHYTO columns are added only when UsedFields is null; a caller that lists
                // fields never gets them, whatever names it lists. They filter on @HarvestYearId
                // and @OADPhyto, not on the OAD year. This lookup alone has TOP 1 with ORDER BY
                // ValidationDate DESC, so it returns the e-mail of the latest validation when
                // several exist.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT TOP 1 OAD.MeteusEmail" +
                                    @"
                                     FROM PV.OADPhytoValidating OAD
                                     WHERE OAD.DomainId = @DomainId  
                                        AND OAD.HarvestYearId = @HarvestYearId
                                        AND OAD.OADPhytoKindId = @OADPhyto
                                        AND OAD.FarmId = PV.Farm.FarmId
                                     ORDER BY OAD.ValidationDate DESC) AS EMAIL_METEUS ";
            }

            if (filter.UsedFields == null)
            {
                // This lookup and the technician lookups after it have no TOP 1. More than one
                // validation for the farm, year and kind makes the query fail instead of picking
                // one.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.EmailAddress " +
                                    @"
                                                        FROM PV.OADPhytoValidating OAD
                                                        INNER JOIN PV.Third ON OAD.TechnicianId = PV.Third.Id AND PV.Third.DomainId = OAD.DomainId
                                                            WHERE OAD.DomainId = @DomainId  
                                                            AND OAD.HarvestYearId = @HarvestYearId
                                                            AND OAD.OADPhytoKindId = @OADPhyto
                                                            AND OAD.FarmId = PV.Farm.FarmId ) AS TECHNICIEN_OADPHYTO_EMAIL ";
            }

            if (filter.UsedFields == null)
            {
                // Joins PV.Third on TechnicianId, as the technician e-mail, name and telephone
                // lookups do.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.FirstName " +
                                    @"
                                                        FROM PV.OADPhytoValidating OAD
                                                        INNER JOIN PV.Third ON OAD.TechnicianId = PV.Third.Id AND PV.Third.DomainId = OAD.DomainId
                                                            WHERE OAD.DomainId = @DomainId  
                                                            AND OAD.HarvestYearId = @HarvestYearId
                                                            AND OAD.OADPhytoKindId = @OADPhyto
                                                            AND OAD.FarmId = PV.Farm.FarmId ) AS TECHNICIEN_OADPHYTO_PRENOM ";
            }
            // Surname of the same technician, through the same join as the first name.
            if (filter.UsedFields == null)
            {
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.Name " +
                                    @"
                                                        FROM PV.OADPhytoValidating OAD
                                                        INNER JOIN PV.Third ON OAD.TechnicianId = PV.Third.Id AND PV.Third.DomainId = OAD.DomainId
                                                            WHERE OAD.DomainId = @DomainId  
                                                            AND OAD.HarvestYearId = @HarvestYearId
                                                            AND OAD.OADPhytoKindId = @OADPhyto
                                                            AND OAD.FarmId = PV.Farm.FarmId ) AS TECHNICIEN_OADPHYTO_NOM ";
            }
            if (filter.UsedFields == null)
            {
                // This lookup joins on PrescriberId rather than TechnicianId, so it returns the
                // prescriber's national identification.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.NationalIdentification " +
                                    @"
                                                        FROM PV.OADPhytoValidating OAD
                                                        INNER JOIN PV.Third ON OAD.PrescriberId = PV.Third.Id AND PV.Third.DomainId = OAD.DomainId
                                                            WHERE OAD.DomainId = @DomainId  
                                                            AND OAD.HarvestYearId = @HarvestYearId
                                                            AND OAD.OADPhytoKindId = @OADPhyto
                                                            AND OAD.FarmId = PV.Farm.FarmId ) AS PRESCRIPTEUR_OADPHYTO_SIRET ";
            }
            if (filter.UsedFields == null)
            {
                // The value is the technician's MobilePhone column, not the Telephone column.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.MobilePhone " +
                                    @"
                                                        FROM PV.OADPhytoValidating OAD
                                                        INNER JOIN PV.Third ON OAD.TechnicianId = PV.Third.Id AND PV.Third.DomainId = OAD.DomainId
                                                            WHERE OAD.DomainId = @DomainId  
                                                            AND OAD.HarvestYearId = @HarvestYearId
                                                            AND OAD.OADPhytoKindId = @OADPhyto
                                                            AND OAD.FarmId = PV.Farm.FarmId ) AS TECHNICIEN_OADPHYTO_TELEPHONE ";
            }

            if (filter.UsedFields == null)
            {
                // Reads the national identification of the PV.Third whose Id is the CompanyId of
                // the FarmCompanyOrganization row. That alias exists only through the
                // parent-company logo join below, whose test also holds when UsedFields is null,
                // which is the only case that adds this column.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.Third.NationalIdentification " +
                                    @"
                                                        FROM  PV.Third 
                                                        WHERE FarmCompanyOrganization.CompanyId = PV.Third.Id 
                                                        AND PV.Third.DomainId = FarmCompanyOrganization.DomainId ) AS TECHNICIEN_OADPHYTO_SIRET_SOCIETE_MERE ";
            }
            // IE 
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK"))
            {
                // Tells whether the farm's effluent stock synthesis for @HarvestYearId was
                // computed with inventory change. No synthesis row gives null, and more than one
                // makes the query fail.
                sqlQuery = sqlQuery + " " +
                                    ", (SELECT PV.EffluentStockSynthesis.IsCalculatedWithInventoryChange" +
                                    @"
                                     FROM PV.EffluentStockSynthesis
                                     WHERE PV.EffluentStockSynthesis.DomainId = @DomainId 
                                       AND PV.EffluentStockSynthesis.HarvestYearId = @HarvestYearId 
                                       AND PV.EffluentStockSynthesis.FarmId = PV.Farm.FarmId ) AS EXPLOIT_IE_EST_CALCULE_AVEC_VARIATION_DE_STOCK ";
            }

            //MILEOS
            if (isMileosOn)
            {
                // EXISTS turns "the farm has at least one Mileos plot for the year" into 1 or 0.
                // The column is therefore never null, and several plots still give a single value.
                sqlQuery = String.Concat(sqlQuery, @" , (CASE WHEN EXISTS (
	                                                SELECT 1 
	                                                FROM PV.PlotMileos
	                                                INNER JOIN PV.Plot ON PV.Plot.Id = PV.PlotMileos.PlotId AND PV.Plot.DomainId = PV.PlotMileos.DomainId
	                                                WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.HarvestYearId = @HarvestYearId) THEN 1 ELSE 0 END) AS EXPLOIT_DONNEES_MILEOS ");
            }
            else
            {
                // The column is still selected without the right, so readers of
                // EXPLOIT_DONNEES_MILEOS find it in both cases, here always 0.
                sqlQuery = String.Concat(sqlQuery, " , 0 AS EXPLOIT_DONNEES_MILEOS ");
            }

            // Every row starts from a PV.Third that has a PV.Farm row in the same domain with
            // FarmId equal to the third's Id, so thirds without a farm never appear. CuadernoFarm
            // and AutonomousCommunity are left joined: a farm without them keeps its row, and a
            // farm with several CuadernoFarm rows appears once per row.
            sqlQuery += " " +
                                "FROM" +
                                        " PV.Third" +
                                "  INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id)" +
                                @"  LEFT OUTER JOIN PV.CuadernoFarm ON (PV.Farm.DomainId = PV.CuadernoFarm.DomainId AND PV.Farm.FarmId = PV.CuadernoFarm.FarmId) 
                                  LEFT OUTER JOIN PV_System.AutonomousCommunity ON (PV_System.AutonomousCommunity.Id = PV.CuadernoFarm.AutonomousCommunityId)";

            // Start Logo GED
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE") || filter.UsedFields.Contains("EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE"))
            {
                // FarmGroup2 is a separate alias from the PV.FarmGroup used by the company group,
                // so both joins can sit in one query. This join is inner and does not check
                // IsExport, so asking for the company header logo drops farms whose FarmGroupId
                // matches no group, even in exports.
                sqlQuery += " INNER JOIN PV.FarmGroup AS FarmGroup2 ON (PV.Third.DomainId = FarmGroup2.DomainId AND  FarmGroup2.Id = PV.Farm.FarmGroupId) " +
                                          @"  LEFT OUTER JOIN PV.Company FarmCompany ON (FarmCompany.CompanyId = FarmGroup2.CompanyId AND FarmCompany.DomainId = FarmGroup2.DomainId) ";
            }
            // End GED
            // Start Logo GED
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_NOM_ENTETE_DE_PAGE_SOCIETE_MERE") || filter.UsedFields.Contains("EXPLOIT_LOGO_ENTETE_DE_PAGE_SOCIETE_MERE"))
            {
                // This join is keyed on the domain and company kind 2 only, not on the farm or its
                // group. Each farm row is paired with every such company in the domain, or keeps
                // one row with null columns when there is none.
                sqlQuery += " LEFT OUTER JOIN PV.Company FarmCompanyOrganization ON (FarmCompanyOrganization.DomainId = PV.Farm.DomainId AND FarmCompanyOrganization.CompanyKindId = 2) ";
            }
            // End GED
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_CODE_POSTAL") || filter.UsedFields.Contains("EXPLOIT_NUM_INSEE") ||
                        filter.UsedFields.Contains("EXPLOIT_COMMUNE") || filter.UsedFields.Contains("EXPLOIT_DEPARTEMENT"))
            {
                // PV.Location is reached through the city's RegionLevel2LocationId and feeds
                // EXPLOIT_DEPARTEMENT through the resource lookup in the select list.
                sqlQuery += " INNER JOIN PV.City ON PV.Third.DomainId = PV.City.DomainId AND PV.Third.CityId = PV.City.Id" +
                                  "  INNER JOIN PV.Location ON PV.Location.Id = PV.City.RegionLevel2LocationId ";
            }
            // Same test as the company select block above. The aliases CompanyThird, City_2,
            // CompanyLocation and CompanyJuridicalStatus used by that block exist only through
            // this join.
            if (usesCompanyFields)
            {
                // Left Outer Join	-> PV.Company est facultatif
                // LEFT OUTER JOIN    -> PV.Third AS CompanyThird est facultatif
                sqlQuery += " INNER JOIN PV.FarmGroup ON (PV.Third.DomainId = PV.FarmGroup.DomainId AND  PV.FarmGroup.Id = PV.Farm.FarmGroupId)" +
                                   "  LEFT OUTER JOIN PV.Company ON (PV.Company.CompanyId = PV.FarmGroup.CompanyId AND PV.Company.DomainId = PV.FarmGroup.DomainId AND PV.Company.CompanyKindId = @CompanyKindId)" +
                                   "  LEFT OUTER JOIN PV_System.JuridicalStatus as CompanyJuridicalStatus ON (CompanyJuridicalStatus.Id = PV.Company.JuridicalStatusId)" +
                                   @"  LEFT OUTER JOIN PV.Third AS CompanyThird ON (CompanyThird.DomainId = PV.Third.DomainId AND CompanyThird.Id = PV.FarmGroup.CompanyId)
                                  LEFT OUTER JOIN PV.City AS City_2 ON City_2.DomainId = CompanyThird.DomainId AND City_2.Id = CompanyThird.CityId
                                  LEFT OUTER JOIN PV.Location AS CompanyLocation ON CompanyLocation.Id = City_2.RegionLevel2LocationId ";
            }
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_STATUT") || filter.UsedFields.Contains("EXPLOIT_STATUT_IDT"))
            {
                // Matched on PV.Farm.JuridicalStatusId. The company status uses
                // PV.Company.JuridicalStatusId under the CompanyJuridicalStatus alias, so the two
                // statuses never share a join.
                sqlQuery += " LEFT OUTER JOIN PV_System.JuridicalStatus ON ( PV_System.JuridicalStatus.Id = PV.Farm.JuridicalStatusId) ";
            }
            // DRAP
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_DRAP"))
            {
                // A left join, so a farm with no regional office kind keeps its row.
                sqlQuery += " LEFT OUTER JOIN PV_System.RegionalOfficeKind ON  PV_System.RegionalOfficeKind.Id = PV.Farm.RegionalOfficeKindId ";
            }
            // Country
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_CODEISO_PAYS"))
            {
                // Matched on the third's CountryLocationId against Country.LocationId, not on a
                // country id.
                sqlQuery += " LEFT OUTER JOIN PV_System.Country ON (PV_System.Country.LocationId = PV.Third.CountryLocationId) ";
            }

            // Pour le Conseiller			

            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NOM") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_PRENOM") || filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_ADRESSE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_COMPLEMENT_ADRESSE") || filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NUM_TELEPHONE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_NUM_MOBILE") ||
                        filter.UsedFields.Contains("EXPLOIT_TECH_CONSEIL_EMAIL") || filter.UsedFields.Contains("EXPLOIT_CONSEIL_CLOTURE") ||
                        filter.UsedFields.Contains("EXPLOIT_CONSEIL_PUBLIE"))
            {
                // Left Outer Join
                sqlQuery += " LEFT OUTER JOIN PV.Advice ON PV.Advice.FarmId = PV.Third.Id AND PV.Advice.HarvestYearId = @HarvestYearId AND PV.Advice.DomainId = PV.Third.DomainId" +
                                  "  LEFT OUTER JOIN PV.Third AS Third_2 ON (Third_2.Id = PV.Advice.ThirdId AND Third_2.DomainId = PV.Advice.DomainId) ";
            }

            // Pour le PER
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PER_CONSEILLER") || filter.UsedFields.Contains("EXPLOIT_PER_PORTABLE_CONSEILLER")
                                || filter.UsedFields.Contains("EXPLOIT_PER_ALTITUDE") || filter.UsedFields.Contains("EXPLOIT_PER_CULTURE_SPE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_CORRECTION_LINEAIRE") || filter.UsedFields.Contains("EXPLOIT_PER_BILAN_IE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PLAN_FUMURE") || filter.UsedFields.Contains("EXPLOIT_PER_DIGESTATS")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PERTE_CONSERVATION_CRECHE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_MARGE_ERREUR_MATIERE_SECHE")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_SOLIDE_N") || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_LIQUIDE_N")
                                || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_SOLIDE_P") || filter.UsedFields.Contains("EXPLOIT_PER_PRODUIT_LIQUIDE_P")
                                || filter.UsedFields.Contains("EXPLOIT_PER_NB_FAMILLES_LEGUMES") || filter.UsedFields.Contains("EXPLOIT_PER_DECHETS_LEGUMES"))
            {
                // Left Outer Join
                sqlQuery += " LEFT OUTER JOIN PV.FarmPER ON (PV.FarmPER.FarmId = PV.Third.Id AND PV.FarmPER.HarvestYearId = @HarvestYearId AND PV.FarmPER.DomainId = PV.Third.DomainId)" +
                                  "  LEFT OUTER JOIN PV.Third AS Third_3 ON (Third_3.Id = PV.FarmPER.AdvisorId AND Third_3.DomainId = PV.FarmPER.DomainId) ";
            }

            // Pour la PLVH
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PLVH_REGION") || filter.UsedFields.Contains("EXPLOIT_PLVH_MODE_EXPLOITATION")
                                || filter.UsedFields.Contains("EXPLOIT_PLVH_COMMUNAUTE") || filter.UsedFields.Contains("EXPLOIT_PLVH_REMARQUE"))
            {
                // Left Outer Join
                sqlQuery += " LEFT OUTER JOIN PV.FarmPLVH ON (PV.FarmPLVH.FarmId = PV.Third.Id AND PV.FarmPLVH.DomainId = PV.Third.DomainId)" +
                                  " LEFT OUTER JOIN PV_System.RegionKind As PLVHRegionKind ON (PV.FarmPLVH.RegionKindId = PLVHRegionKind.Id)" +
                                  " LEFT OUTER JOIN PV_System.FarmMode As PLVHFarmMode ON (PV.FarmPLVH.FarmModeId = PLVHFarmMode.Id)" +
                                  " LEFT OUTER JOIN PV_System.Community As PLVHCommunity ON (PV.FarmPLVH.CommunityId = PLVHCommunity.Id) ";
            }

            // Pour le Plan d'épandage
            if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PLAN_EPANDAGE_CLOTURE"))
            {
                // Left Outer Join
                sqlQuery += " LEFT OUTER JOIN PV.Advice AS AdviceSpreading ON AdviceSpreading.FarmId = PV.Third.Id AND AdviceSpreading.AdviceKindId = @AdviceKindIdSpreading AND AdviceSpreading.DomainId = PV.Third.DomainId";

            }

            // @DomainId limits every row to one domain. It is the one parameter that every form of
            // the built text uses.
            sqlQuery += " WHERE" +
                                        @"
                                                PV.Third.DomainId = @DomainId ";

            // Null and empty lists both take the else branch, so passing no farm ids never means
            // "all farms".
            if (farmIds != null && farmIds.Count > 0)
            {
                // @FarmIds is a table parameter whose Id column the SQL reads. It is bound below
                // under the same condition, keeping the text and the bound parameters in step.
                sqlQuery = sqlQuery + @" AND PV.Third.Id IN (SELECT Id FROM @FarmIds) ";
            }
            else
            {
                // Without farm ids, the query compares PV.Third.Name with a fixed text and binds
                // no @FarmIds, so only thirds with exactly that name can come back.
                sqlQuery = sqlQuery + @" AND PV.Third.Name = 'Il n y a pas d exploitation' ";
            }

            // orderBy was validated at the start and lands after the trailing space of the WHERE
            // part. A null orderBy adds nothing, since concatenating null leaves the string
            // unchanged.
            sqlQuery = sqlQuery + orderBy;

            IDataReader reader;
            try
            {
                // Only SqlException is caught below. Any other exception, including one raised
                // while creating the command, leaves without analysis.
                SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery);
                // Clearing first means only the parameters added here are sent with the text.
                cmd.Parameters.Clear();

                // @DomainId is read by the WHERE clause in every case and by most of the
                // subqueries.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (farmIds != null && farmIds.Count > 0)
                {
                    // Bound only when the IN clause was written, so the text and its parameters
                    // stay in step.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                }

                if (filter.UsedFields == null || filter.UsedFields.Contains("EXPLOIT_PLAN_EPANDAGE_CLOTURE"))
                {
                    // AdviceKind.Spreading is converted with the invariant culture to the int
                    // compared against AdviceSpreading.AdviceKindId.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindIdSpreading", Convert.ToInt32(AdviceKind.Spreading, CultureInfo.InvariantCulture)));
                }

                // @CompanyKindId is bound in every case, though only the company join reads it.
                // Its value is CompanyKind.Owner's string value converted to int with the
                // invariant culture. SQL Server accepts bound parameters that the text does not
                // use, as with the OAD ones below.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@CompanyKindId", Convert.ToInt32(CompanyKind.Owner.StringValueOf(), CultureInfo.InvariantCulture)));

                // The OAD validation subqueries use @OADFertilizing and @OADHarvestYear, and the
                // OADPHYTO ones use @OADPhyto with @HarvestYearId. All four are bound whether or
                // not those columns were added.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OADFertilizing", filter.OADFertilizing));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OADPhyto", (Int32)filter.OADPhyto));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@OADHarvestYear", filter.OADHarvestYear));
                // harvestYearId is the value settled at the start: Guid.Empty when the filter gave
                // no usable year.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                // CommandBehavior.CloseConnection ties the connection to the returned reader:
                // closing or disposing the reader closes the connection, so the caller owns both.
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // Une exception est levée, on l'analyse afin de voir si c'est une erreur connue
                // On analyse l'exception
                new SqlDataExceptionHandler<Object>().Analyze(ex, businessResult);
                // Si ce n'est pas une exception connue on la remonte telle quelle
                throw;
            }

            // Reached only when ExecuteReader succeeded. The reader is open and positioned before
            // the first row.
            return reader;
        }
    }
}
