/*
 * Turns a department string and a soil code into a region-specific soil code and a readable soil
 * label. Separately, it turns an organic-fertilizer abbreviation into a numeric code and a label.
 * GetSoilCode is the only public soil entry: it uses the department to pick one private per-region
 * table, and that table's switch maps the soil code to a returned code string plus an out label
 * prefixed with the region name. GetFertiFertilizerInfos is an independent lookup with no link to
 * the soil tables. Nothing is stored between calls, every lookup is an exact string match, and any
 * miss comes back as empty strings rather than an exception.
 */
namespace Lanlavik.PV.Core.Fertilizing.OADValidating
{
    /// <summary>
    /// Static and without fields, so each result depends only on the arguments of the current call,
    /// and no call has to run before another. All data lives in switch statements and one switch
    /// expression. Adding a soil or fertilizer entry means editing the matching case list, and the
    /// compiler rejects a case label that repeats one already present in the same switch statement.
    /// </summary>
    public static class FarmstarHelper
    {
        /// <summary>
        /// Two-stage lookup: department chooses the region table, then codeSoil is resolved inside
        /// that table. Both inputs are compared as exact, case-sensitive strings with no trimming
        /// or numeric parsing, so "8" does not match "08" and "2a" does not match "2A". On success
        /// the result is the region's soil code and nameSoil is "Region : label"; when either stage
        /// finds nothing, both are string.Empty. Example: codeSoil "186" with department "21"
        /// reaches GetSoilCodeBourgogne and returns "120" with nameSoil "Bourgogne : Limon battant
        /// hydr", while the same codeSoil with department "77" returns "280".
        /// </summary>
        public static string GetSoilCode(string codeSoil, string department, out string nameSoil)
        {
            // A null department matches none of the string case labels, so control leaves the
            // switch and reaches the empty-result lines below instead of throwing. Each case group
            // returns directly, so no break is needed, and on a match nameSoil is always assigned
            // inside the called table before this method returns.
            switch (department)
            {
                // Eight departments share the "Ile-de-France" table. Example: department "77" with
                // soil code "104" returns "278" and nameSoil "Ile-de-France : Limon franc".
                case "75": case "77": case "78": case "91": case "92": case "93": case "94": case "95":
                    return GetSoilCodeIleDeFrance(codeSoil, out nameSoil);
                // The leading zero in "08" is part of the key; a caller passing "8" gets no match
                // and receives two empty strings. Example: department "51" with soil code "70"
                // returns "225", labelled "Craie terre blanche".
                case "08": case "10": case "51": case "52":
                    return GetSoilCodeChampagneArdenne(codeSoil, out nameSoil);
                // Three departments route to the Picardie table. Example: department "80" with
                // soil code "69" returns "419", labelled "Craie de Champagne".
                case "02": case "60": case "80":
                    return GetSoilCodePicardie(codeSoil, out nameSoil);
                // Two departments route to the Haute-Normandie table. Example: department "76"
                // with soil code "72" returns "269", labelled "Cranette".
                case "27": case "76":
                    return GetSoilCodeHauteNormandie(codeSoil, out nameSoil);
                // Six departments route to GetSoilCodeCentre, whose labels read
                // "Centre-Val-de-Loire". Example: department "28" with soil code "35" returns
                // "195".
                case "18": case "28": case "36": case "37": case "41": case "45":
                    return GetSoilCodeCentre(codeSoil, out nameSoil);
                // Three departments route to the Basse Normandie table. Example: department "14"
                // with soil code "83" returns "88", labelled "Limon".
                case "14": case "50": case "61":
                    return GetSoilCodeBasseNormandie(codeSoil, out nameSoil);
                // "21" is listed last in this group, but order within the labels of one section
                // has no effect on matching. Example: department "21" with soil code "186" returns
                // "120".
                case "58": case "71": case "89": case "21":
                    return GetSoilCodeBourgogne(codeSoil, out nameSoil);
                // Two departments route to the Nord-Pas-de-Calais table. Example: department "62"
                // with soil code "103" returns "688", the one result in that table outside its
                // otherwise narrow range.
                case "59": case "62":
                    return GetSoilCodeNordPasdeCalais(codeSoil, out nameSoil);
                // Four departments route to the Lorraine table. Example: department "57" with soil
                // code "186" returns "312", labelled "Limon battant hydromorphe".
                case "54": case "55": case "57": case "88":
                    return GetSoilCodeLorraine(codeSoil, out nameSoil);
                // Two departments route to the Alsace table. Example: department "67" with soil
                // code "30" returns "30", so a result equal to the input is still a successful
                // lookup.
                case "67": case "68":
                    return GetSoilCodeAlsace(codeSoil, out nameSoil);
                // Four departments route to the Franche-Comté table. Example: department "25" with
                // soil code "227" returns "234", labelled "Limon argileux très profond (>1.2 m)".
                case "25": case "39": case "70": case "90":
                    return GetSoilCodeFrancheComte(codeSoil, out nameSoil);
                // Five departments route to the Pays-de-la-Loire table. Example: department "85"
                // with soil code "175" returns "433", labelled "Tourbe".
                case "44": case "49": case "53": case "72": case "85":
                    return GetSoilCodePaysDeLaLoire(codeSoil, out nameSoil);
                // Four departments route to the Bretagne table. Example: department "29" with soil
                // code "254" returns "745", one of two results in that table far above its other
                // codes.
                case "22": case "29": case "35": case "56":
                    return GetSoilCodeBretagne(codeSoil, out nameSoil);
                // Four departments route to GetSoilCodePoitouCharente, whose labels read
                // "Poitou-Charentes". Example: department "17" with soil code "78" returns "403",
                // labelled "Groie moyenne".
                case "16": case "17": case "79": case "86":
                    return GetSoilCodePoitouCharente(codeSoil, out nameSoil);
                // Five departments route to the Aquitaine table. Example: department "33" with
                // soil code "121" returns "36", labelled "Palus".
                case "24": case "33": case "40": case "47": case "64":
                    return GetSoilCodeAquitaine(codeSoil, out nameSoil);
                // Eight departments route to the Midi-Pyrénées table; "09" again needs its leading
                // zero. Example: department "31" with soil code "59" returns "337".
                case "09": case "12": case "31": case "32": case "46": case "65": case "81": case "82":
                    return GetSoilCodeMidiPyrenees(codeSoil, out nameSoil);
                // Three departments route to the Limousin table, the smallest soil table alongside
                // the last one. Example: department "87" with soil code "145" returns "300".
                case "19": case "23": case "87":
                    return GetSoilCodeLimousin(codeSoil, out nameSoil);
                // Eight departments route to the Rhône-Alpes table; "01" and "07" need their
                // leading zeros. Example: department "69" with soil code "253" returns "477".
                case "01": case "07": case "26": case "38": case "42": case "69": case "73": case "74":
                    return GetSoilCodeRhoneAlpes(codeSoil, out nameSoil);
                // Four departments route to the Auvergne table. Example: department "63" with soil
                // code "160" returns "76", while the same soil code under a Rhône-Alpes department
                // returns "485".
                case "03": case "15": case "43": case "63":
                    return GetSoilCodeAuvergne(codeSoil, out nameSoil);
                // Five departments route to the Languedoc-Roussillon table. Example: department
                // "34" with soil code "261" returns "755".
                case "11": case "30": case "34": case "48": case "66":
                    return GetSoilCodeLanguedocRoussillon(codeSoil, out nameSoil);
                // The alphanumeric keys "2A" and "2B" are why department is a string rather than a
                // number; they share the table whose labels always carry the
                // "Provence-Alpes-Côte-d'Azur" prefix. Example: department "2A" with soil code
                // "261" returns "755", the same code the Languedoc-Roussillon table gives.
                case "04": case "05": case "06": case "13": case "83": case "84": case "2A": case "2B":
                    return GetSoilCodeProvenceAlpesCoteAzurAndCorse(codeSoil, out nameSoil);

            }
            // Reached only when department matched no group, for example null, empty, or an
            // unpadded "8". The out parameter must be assigned on this path for the method to
            // compile, and setting it to empty keeps the contract that a miss gives two empty
            // strings, so checking the return value alone is enough.
            nameSoil = string.Empty;
            return string.Empty;
        }

        #region Soil Code
        /// <summary>
        /// Resolves soil codes for the departments routed to Bourgogne. The results run from 108 to
        /// 151, and every case returns a different value, so a returned code traces back to exactly
        /// one input code here. Every label begins with "Bourgogne : ". Example: input "230"
        /// returns "128" with label "Bourgogne : Argile à silex". Codes accepted elsewhere but
        /// absent here, such as "83", hit the default and return empty.
        /// </summary>
        private static string GetSoilCodeBourgogne(string codeSoil, out string nameSoil)
        {
            // Accepted soil codes are scattered values from 1 to 235, not a continuous run, so
            // only the listed strings resolve; a value between them such as "2" falls to the
            // default.
            switch (codeSoil)
            {
                // Soil code "1" appears in many regional tables, but each table returns its own
                // code for it; here it gives "111", while the Basse Normandie table gives "84".
                case "1":
                    nameSoil = $"Bourgogne : Alluvions argileuses hydromorphes";
                    return "111";
                case "4":
                    nameSoil = $"Bourgogne : Alluvions argilo calcaires profondes";
                    return "144";
                case "8":
                    nameSoil = $"Bourgogne : Alluvions limono argileuses calcaires";
                    return "142";
                case "15":
                    nameSoil = $"Bourgogne : Alluvions sableuses profondes";
                    return "122";
                case "20":
                    nameSoil = $"Bourgogne : Argile hydromorphe-terre noire";
                    return "112";
                case "21":
                    nameSoil = $"Bourgogne : Argile limoneuse";
                    return "110";
                case "26":
                    nameSoil = $"Bourgogne : Argile-terre noire";
                    return "109";
                case "30":
                    nameSoil = $"Bourgogne : Argilo-calc sup/calc dur fissuré";
                    return "149";
                case "31":
                    nameSoil = $"Bourgogne : Argilo-calc sup/calc dur non fissuré";
                    return "148";
                case "32":
                    nameSoil = $"Bourgogne : Argilo-calc sup/calc marneux";
                    return "145";
                case "38":
                    nameSoil = $"Bourgogne : Argilo-calcaire profond";
                    return "150";
                case "47":
                    nameSoil = $"Bourgogne : Argilo-calcaire/craie";
                    return "147";
                case "48":
                    nameSoil = $"Bourgogne : Argilo-calcaire/marne";
                    return "140";
                case "52":
                    nameSoil = $"Bourgogne : Aubue rouge";
                    return "108";
                case "91":
                    nameSoil = $"Bourgogne : Limon argileux profond";
                    return "114";
                // Input "186" returns "120", but input "219" further down carries the identical
                // label "Limon battant hydr" and returns "117"; label text therefore cannot be
                // used to recover which code was returned.
                case "186":
                    nameSoil = $"Bourgogne : Limon battant hydr";
                    return "120";
                case "96":
                    nameSoil = $"Bourgogne : Limon battant hydr caill";
                    return "130";
                case "101":
                    nameSoil = $"Bourgogne : Limon caillouteux superficiel/Argile à silex";
                    return "129";
                case "104":
                    nameSoil = $"Bourgogne : Limon franc";
                    return "119";
                case "108":
                    nameSoil = $"Bourgogne : Limon sableux";
                    return "121";
                case "129":
                    nameSoil = $"Bourgogne : Sable argileux/Argiles vertes";
                    return "127";
                case "130":
                    nameSoil = $"Bourgogne : Sable argileux humide/Argile sableuse";
                    return "124";
                case "136":
                    nameSoil = $"Bourgogne : Sable limoneux caill/granite";
                    return "135";
                case "138":
                    nameSoil = $"Bourgogne : Sable limoneux hydr/argile";
                    return "126";
                case "147":
                    nameSoil = $"Bourgogne : Sable profond sain";
                    return "123";
                case "156":
                    nameSoil = $"Bourgogne : Sol de graviers superficiel";
                    return "151";
                case "164":
                    nameSoil = $"Bourgogne : Terre forte";
                    return "125";
                case "192":
                    nameSoil = $"Bourgogne : Limon sableux superficiel sur granite";
                    return "132";
                case "203":
                    nameSoil = $"Bourgogne : Argile limoneuse hydromorphe sur marne";
                    return "113";
                case "204":
                    nameSoil = $"Bourgogne : Limon argileux profond humide";
                    return "115";
                case "205":
                    nameSoil = $"Bourgogne : Limon argileux profond sur colluvions";
                    return "116";
                case "206":
                    nameSoil = $"Bourgogne : Limon sableux superficiel sur grès";
                    return "131";
                case "207":
                    nameSoil = $"Bourgogne : Alluvions limono sablo argileuses caillouteuses";
                    return "133";
                case "208":
                    nameSoil = $"Bourgogne : Sable graveleux sur graviers";
                    return "136";
                case "209":
                    nameSoil = $"Bourgogne : Sables sur micaschiste";
                    return "137";
                case "210":
                    nameSoil = $"Bourgogne : Sable graveleux sur arène granitique";
                    return "138";
                case "211":
                    nameSoil = $"Bourgogne : Sable graveleux sur sables";
                    return "139";
                case "212":
                    nameSoil = $"Bourgogne : Sol argileux calcaire alluvial";
                    return "141";
                // Shares its label text with input "186" above but returns a different code, so
                // two different soil codes in this table can display identically to a user.
                case "219":
                    nameSoil = $"Bourgogne : Limon battant hydr";
                    return "117";
                case "225":
                    nameSoil = $"Bourgogne : Argilo-calcaire superficiel sur craie dure";
                    return "146";
                case "230":
                    nameSoil = $"Bourgogne : Argile à silex";
                    return "128";
                case "235":
                    nameSoil = $"Bourgogne : Limon sableux hydromorphe";
                    return "134";

                // Sits after the other cases, but placement inside a switch statement does not
                // change matching because each label can appear only once; input "5" returns
                // "118".
                case "5":
                    nameSoil = $"Bourgogne : Alluvions limoneuses profondes";
                    return "118";

                // Every regional table ends with this same shape of default, with both outputs
                // empty. The result is a single miss signal for both stages, so a caller of
                // GetSoilCode cannot tell whether the department or the soil code failed to match.
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Basse Normandie departments. Results run from 84 to 107,
        /// with each of the 24 cases returning a different value. Labels begin with "Basse
        /// Normandie : ". Example: "110" returns "91" and "141" returns "94"; both labels mention
        /// granite, but the codes differ.
        /// </summary>
        private static string GetSoilCodeBasseNormandie(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Basse Normandie : Alluvions argileuses hydromorphes";
                    return "84";
                case "22":
                    nameSoil = $"Basse Normandie : Argile lourde non calcaire";
                    return "85";
                case "27":
                    nameSoil = $"Basse Normandie : Argilo-calc moyen/calc dur";
                    return "105";
                case "28":
                    nameSoil = $"Basse Normandie : Argilo-calc prof/calc dur";
                    return "106";
                case "30":
                    nameSoil = $"Basse Normandie : Argilo-calc sup/calc dur fissuré";
                    return "104";
                case "48":
                    nameSoil = $"Basse Normandie : Argilo-calcaire/marne";
                    return "103";
                case "83":
                    nameSoil = $"Basse Normandie : Limon";
                    return "88";
                case "84":
                    nameSoil = $"Basse Normandie : Limon arg/schiste dur";
                    return "100";
                case "88":
                    nameSoil = $"Basse Normandie : Limon argileux caillouteux superficiel sur argile à silex";
                    return "99";
                case "92":
                    nameSoil = $"Basse Normandie : Limon argileux sur calcaire";
                    return "86";
                case "93":
                    nameSoil = $"Basse Normandie : Limon argileux/craie";
                    return "96";
                case "186":
                    nameSoil = $"Basse Normandie : Limon battant hydr";
                    return "90";
                case "102":
                    nameSoil = $"Basse Normandie : Limon caillouteux sur argile à silex";
                    return "101";
                case "107":
                    nameSoil = $"Basse Normandie : Limon profond sain";
                    return "89";
                case "110":
                    nameSoil = $"Basse Normandie : Limon sableux sur granite";
                    return "91";
                // Input "241" sits among the 1xx codes, which has no effect on matching, and
                // returns "92" for "Limon sableux/grès"; the Pays-de-la-Loire table maps the same
                // input to "437".
                case "241":
                    nameSoil = $"Basse Normandie : Limon sableux/grès";
                    return "92";
                case "113":
                    nameSoil = $"Basse Normandie : Limon/schiste tendre";
                    return "87";
                case "129":
                    nameSoil = $"Basse Normandie : Sable argileux/Argiles vertes";
                    return "98";
                case "132":
                    nameSoil = $"Basse Normandie : Sable graveleux";
                    return "102";
                case "137":
                    nameSoil = $"Basse Normandie : Sable limoneux calc caill";
                    return "107";
                case "141":
                    nameSoil = $"Basse Normandie : Sable limoneux sur granite";
                    return "94";
                case "143":
                    nameSoil = $"Basse Normandie : Sable noir/granite";
                    return "93";
                case "147":
                    nameSoil = $"Basse Normandie : Sable profond sain";
                    return "95";
                case "196":
                    nameSoil = $"Basse Normandie : Limon argileux humide sur alterite de schiste";
                    return "97";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the departments routed to Centre, with labels that begin with
        /// "Centre-Val-de-Loire : ". Results run from 175 to 204, each case distinct. This table
        /// has no case for "1", so soil code "1" with department "45" returns two empty strings.
        /// The "de Beauce" variants have their own codes: "38" returns "203" but "39" returns
        /// "196".
        /// </summary>
        private static string GetSoilCodeCentre(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "20":
                    nameSoil = $"Centre-Val-de-Loire : Argile hydromorphe-terre noire";
                    return "175";
                case "24":
                    nameSoil = $"Centre-Val-de-Loire : Argile sableuse/Sables verts";
                    return "193";
                case "33":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calc/calc marneux";
                    return "204";
                case "34":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire moyen";
                    return "202";
                case "35":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire moyen de Beauce";
                    return "195";
                // Generic "Argilo-calcaire profond" returns "203"; the following Beauce variant
                // "39" returns "196", so the two labels are kept apart by input code and never
                // collapse to one result.
                case "38":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire profond";
                    return "203";
                case "39":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire profond de Beauce";
                    return "196";
                case "42":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire superficiel";
                    return "201";
                case "43":
                    nameSoil = $"Centre-Val-de-Loire : Argilo-calcaire superficiel de Beauce";
                    return "199";
                case "54":
                    nameSoil = $"Centre-Val-de-Loire : Aubuis moyenne";
                    return "198";
                case "55":
                    nameSoil = $"Centre-Val-de-Loire : Aubuis superficielle";
                    return "200";
                case "83":
                    nameSoil = $"Centre-Val-de-Loire : Limon";
                    return "180";
                case "85":
                    nameSoil = $"Centre-Val-de-Loire : Limon argileux";
                    return "176";
                case "87":
                    nameSoil = $"Centre-Val-de-Loire : Limon argileux caillouteux peu épais sur calc. de Beauce";
                    return "187";
                case "88":
                    nameSoil = $"Centre-Val-de-Loire : Limon argileux caillouteux superficiel sur argile à silex";
                    return "190";
                case "91":
                    nameSoil = $"Centre-Val-de-Loire : Limon argileux profond";
                    return "177";
                case "92":
                    nameSoil = $"Centre-Val-de-Loire : Limon argileux sur calcaire";
                    return "178";
                case "186":
                    nameSoil = $"Centre-Val-de-Loire : Limon battant hydr";
                    return "181";
                case "97":
                    nameSoil = $"Centre-Val-de-Loire : Limon battant hydr profond";
                    return "182";
                case "102":
                    nameSoil = $"Centre-Val-de-Loire : Limon caillouteux sur argile à silex";
                    return "191";
                case "106":
                    nameSoil = $"Centre-Val-de-Loire : Limon profond";
                    return "179";
                case "112":
                    nameSoil = $"Centre-Val-de-Loire : Limon sablo argileux sur schistes";
                    return "188";
                case "130":
                    nameSoil = $"Centre-Val-de-Loire : Sable argileux humide/Argile sableuse";
                    return "185";
                case "132":
                    nameSoil = $"Centre-Val-de-Loire : Sable graveleux";
                    return "192";
                case "135":
                    nameSoil = $"Centre-Val-de-Loire : Sable limoneux (Ardentes)";
                    return "183";
                case "138":
                    nameSoil = $"Centre-Val-de-Loire : Sable limoneux hydromorphe/argile";
                    return "189";
                case "146":
                    nameSoil = $"Centre-Val-de-Loire : Sable profond hydromorphe";
                    return "186";
                case "147":
                    nameSoil = $"Centre-Val-de-Loire : Sable profond sain";
                    return "184";
                case "165":
                    nameSoil = $"Centre-Val-de-Loire : Terre forte calcaire";
                    return "194";
                case "166":
                    nameSoil = $"Centre-Val-de-Loire : Terre noire saine calcaire moyenne";
                    return "197";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Haute-Normandie departments. Results run from 249 to 271,
        /// one distinct value per case, and labels begin with "Haute-Normandie : ". Example: "153"
        /// returns "265" for the chalk soil of the Pays de Bray, and "154", its deep variant,
        /// returns "266". Input "237" returns "271", the top of the range.
        /// </summary>
        private static string GetSoilCodeHauteNormandie(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Haute-Normandie : Alluvions argileuses hydromorphes";
                    return "249";
                case "34":
                    nameSoil = $"Haute-Normandie : Argilo-calcaire moyen";
                    return "270";
                case "42":
                    nameSoil = $"Haute-Normandie : Argilo-calcaire superficiel";
                    return "267";
                // The "Cranette" inputs "72" and "73" also appear in the Picardie and
                // Nord-Pas-de-Calais tables with different results, so the department chosen in
                // GetSoilCode decides which value is seen.
                case "72":
                    nameSoil = $"Haute-Normandie : Cranette";
                    return "269";
                case "73":
                    nameSoil = $"Haute-Normandie : Cranette séchante";
                    return "268";
                case "86":
                    nameSoil = $"Haute-Normandie : Limon argileux caillouteux hydromorphe sur argile à silex";
                    return "260";
                case "89":
                    nameSoil = $"Haute-Normandie : Limon argileux caillouteux sur argile à silex";
                    return "259";
                case "90":
                    nameSoil = $"Haute-Normandie : Limon argileux hydromorphe/Argiles";
                    return "251";
                case "91":
                    nameSoil = $"Haute-Normandie : Limon argileux profond";
                    return "250";
                case "186":
                    nameSoil = $"Haute-Normandie : Limon battant hydr";
                    return "253";
                case "98":
                    nameSoil = $"Haute-Normandie : Limon battant sain";
                    return "252";
                case "100":
                    nameSoil = $"Haute-Normandie : Limon caillouteux superficiel hydromorphe/Argile à silex";
                    return "262";
                case "101":
                    nameSoil = $"Haute-Normandie : Limon caillouteux superficiel/Argile à silex";
                    return "261";
                case "109":
                    nameSoil = $"Haute-Normandie : Limon sableux/argile sableuse";
                    return "254";
                case "116":
                    nameSoil = $"Haute-Normandie : Marais calcaire";
                    return "264";
                case "129":
                    nameSoil = $"Haute-Normandie : Sable argileux/Argiles vertes";
                    return "258";
                case "132":
                    nameSoil = $"Haute-Normandie : Sable graveleux";
                    return "263";
                case "139":
                    nameSoil = $"Haute-Normandie : Sable limoneux hydromorphe/grès";
                    return "255";
                case "146":
                    nameSoil = $"Haute-Normandie : Sable profond hydromorphe";
                    return "257";
                case "147":
                    nameSoil = $"Haute-Normandie : Sable profond sain";
                    return "256";
                case "153":
                    nameSoil = $"Haute-Normandie : Sol de craie du Pays de Bray";
                    return "265";
                case "154":
                    nameSoil = $"Haute-Normandie : Sol de craie profond du Pays de Bray";
                    return "266";
                case "237":
                    nameSoil = $"Haute-Normandie : Sable caillouteux calcaire";
                    return "271";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Picardie departments. Results run from 406 to 427, one
        /// distinct value per case, and labels begin with "Picardie : ". Example: "27" returns
        /// "427" while the neighbouring "28" returns "423", so adjacent inputs do not give adjacent
        /// results. Input "85" is listed last and returns "417".
        /// </summary>
        private static string GetSoilCodePicardie(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "7":
                    nameSoil = $"Picardie : Alluvions limono argileuses";
                    return "409";
                case "18":
                    nameSoil = $"Picardie : Alluvions sablo-limoneuses calcaires";
                    return "422";
                case "20":
                    nameSoil = $"Picardie : Argile hydromorphe-terre noire";
                    return "406";
                case "21":
                    nameSoil = $"Picardie : Argile limoneuse";
                    return "407";
                case "27":
                    nameSoil = $"Picardie : Argilo-calc moyen/calc dur";
                    return "427";
                case "28":
                    nameSoil = $"Picardie : Argilo-calcaire profond/Calcaire dur";
                    return "423";
                case "30":
                    nameSoil = $"Picardie : Argilo-calc sup/calc dur fissuré";
                    return "425";
                case "69":
                    nameSoil = $"Picardie : Craie de Champagne";
                    return "419";
                case "72":
                    nameSoil = $"Picardie : Cranette";
                    return "426";
                case "73":
                    nameSoil = $"Picardie : Cranette séchante";
                    return "424";
                case "89":
                    nameSoil = $"Picardie : Limon argileux caillouteux sur argile à silex";
                    return "416";
                case "91":
                    nameSoil = $"Picardie : Limon argileux profond";
                    return "408";
                case "93":
                    nameSoil = $"Picardie : Limon argileux/craie";
                    return "418";
                case "94":
                    nameSoil = $"Picardie : Limon argilo sableux";
                    return "420";
                case "186":
                    nameSoil = $"Picardie : Limon battant hydr";
                    return "412";
                case "98":
                    nameSoil = $"Picardie : Limon battant sain";
                    return "411";
                case "103":
                    nameSoil = $"Picardie : Limon calcaire";
                    return "421";
                case "104":
                    nameSoil = $"Picardie : Limon franc";
                    return "410";
                case "108":
                    nameSoil = $"Picardie : Limon sableux";
                    return "413";
                case "131":
                    nameSoil = $"Picardie : Sable argileux/Sable";
                    return "415";
                case "142":
                    nameSoil = $"Picardie : Sable limoneux/Sable";
                    return "414";
                // Listed after the 1xx cases; order is irrelevant in a switch statement, and input
                // "85" resolves the same wherever it appears.
                case "85":
                    nameSoil = $"Picardie : Limon argileux";
                    return "417";

                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Champagne-Ardenne departments, with labels that begin with
        /// "Champagne-Ardenne : ". Thirty cases give only 26 distinct results, covering 205 to 230,
        /// because four late inputs repeat earlier codes. Example: "70" returns "225" and "77"
        /// returns "224"; a returned code here does not always identify a single input.
        /// </summary>
        private static string GetSoilCodeChampagneArdenne(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Champagne-Ardenne : Alluvions argileuses hydromorphes";
                    return "208";
                case "7":
                    nameSoil = $"Champagne-Ardenne : Alluvions limono argileuses";
                    return "210";
                case "20":
                    nameSoil = $"Champagne-Ardenne : Argile hydromorphe-terre noire";
                    return "206";
                case "21":
                    nameSoil = $"Champagne-Ardenne : Argile limoneuse";
                    return "207";
                case "23":
                    nameSoil = $"Champagne-Ardenne : Argile sableuse";
                    return "205";
                case "26":
                    nameSoil = $"Champagne-Ardenne : Argile-terre noire";
                    return "218";
                case "27":
                    nameSoil = $"Champagne-Ardenne : Argilo-calc moyen/calc dur";
                    return "229";
                case "30":
                    nameSoil = $"Champagne-Ardenne : Argilo-calc sup/calc dur fissuré";
                    return "228";
                case "31":
                    nameSoil = $"Champagne-Ardenne : Argilo-calc sup/calc dur non fissuré";
                    return "227";
                case "38":
                    nameSoil = $"Champagne-Ardenne : Argilo-calcaire profond";
                    return "230";
                case "48":
                    nameSoil = $"Champagne-Ardenne : Argilo-calcaire/marne";
                    return "220";
                // The "Craie" inputs "68", "70" and "71" each give their own code (226, 225, 222),
                // even though all three labels describe chalk soils.
                case "68":
                    nameSoil = $"Champagne-Ardenne : Craie à poches";
                    return "226";
                case "70":
                    nameSoil = $"Champagne-Ardenne : Craie terre blanche";
                    return "225";
                case "71":
                    nameSoil = $"Champagne-Ardenne : Craie terre colorée";
                    return "222";
                case "77":
                    nameSoil = $"Champagne-Ardenne : Graveluche";
                    return "224";
                case "89":
                    nameSoil = $"Champagne-Ardenne : Limon argileux caillouteux sur argile à silex";
                    return "217";
                case "91":
                    nameSoil = $"Champagne-Ardenne : Limon argileux profond";
                    return "209";
                case "93":
                    nameSoil = $"Champagne-Ardenne : Limon argileux/craie";
                    return "219";
                case "94":
                    nameSoil = $"Champagne-Ardenne : Limon argilo sableux";
                    return "223";
                case "186":
                    nameSoil = $"Champagne-Ardenne : Limon battant hydr";
                    return "213";
                case "98":
                    nameSoil = $"Champagne-Ardenne : Limon battant sain";
                    return "212";
                case "104":
                    nameSoil = $"Champagne-Ardenne : Limon franc";
                    return "211";
                case "108":
                    nameSoil = $"Champagne-Ardenne : Limon sableux";
                    return "214";
                case "131":
                    nameSoil = $"Champagne-Ardenne : Sable argileux/Sable";
                    return "216";
                case "142":
                    nameSoil = $"Champagne-Ardenne : Sable limoneux/Sable";
                    return "215";
                case "193":
                    nameSoil = $"Champagne-Ardenne : Alluvions argileuses hydromorphes calcaire";
                    return "221";
                // Inputs "245" to "248" return the same codes as "31", "30", "27" and "38" (227,
                // 228, 229, 230), but their labels differ and end in G1 to G4. Both inputs of each
                // pair therefore produce one code with two different label texts.
                case "245":
                    nameSoil = $"Champagne-Ardenne : argilo-calc très superficiel sur calc. dur non fissuré, G1";
                    return "227";
                case "246":
                    nameSoil = $"Champagne-Ardenne : Argilo-calc sup/calc dur fissuré, G2";
                    return "228";
                case "247":
                    nameSoil = $"Champagne-Ardenne : Argilo-calc moyen/calc dur, G3";
                    return "229";
                case "248":
                    nameSoil = $"Champagne-Ardenne : Argilo-calcaire profond, G4";
                    return "230";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Ile-de-France departments. Results run from 272 to 297, one
        /// distinct value per case, and labels begin with "Ile-de-France : ". Example: "213"
        /// returns "291", "214" returns "292", and "27" returns "290". These are three
        /// "Argilo-calcaire moyen" variants told apart by what lies beneath.
        /// </summary>
        private static string GetSoilCodeIleDeFrance(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = "Ile-de-France : Alluvions argileuses hydromorphes";
                    return "274";
                case "20":
                    nameSoil = $"Ile-de-France : Argile hydromorphe-terre noire";
                    return "272";
                case "21":
                    nameSoil = $"Ile-de-France : Argile limoneuse";
                    return "273";
                case "42":
                    nameSoil = $"Ile-de-France : Argilo-calcaire superficiel";
                    return "297";
                case "48":
                    nameSoil = $"Ile-de-France : Argilo-calcaire/marne";
                    return "296";
                case "83":
                    nameSoil = $"Ile-de-France : Limon";
                    return "279";
                case "86":
                    nameSoil = $"Ile-de-France : Limon argileux caillouteux hydromorphe sur argile à silex";
                    return "286";
                case "89":
                    nameSoil = $"Ile-de-France : Limon argileux caillouteux sur argile à silex";
                    return "285";
                case "91":
                    nameSoil = $"Ile-de-France : Limon argileux profond";
                    return "275";
                case "92":
                    nameSoil = $"Ile-de-France : Limon argileux sur calcaire";
                    return "276";
                case "186":
                    nameSoil = $"Ile-de-France : Limon battant hydr";
                    return "280";
                case "100":
                    nameSoil = $"Ile-de-France : Limon caillouteux superficiel hydromorphe/Argile à silex";
                    return "288";
                case "101":
                    nameSoil = $"Ile-de-France : Limon caillouteux superficiel/Argile à silex";
                    return "287";
                case "103":
                    nameSoil = $"Ile-de-France : Limon calcaire";
                    return "295";
                case "104":
                    nameSoil = $"Ile-de-France : Limon franc";
                    return "278";
                case "106":
                    nameSoil = $"Ile-de-France : Limon profond";
                    return "277";
                case "130":
                    nameSoil = $"Ile-de-France : Sable argileux humide/Argile sableuse";
                    return "283";
                case "132":
                    nameSoil = $"Ile-de-France : Sable graveleux";
                    return "289";
                case "138":
                    nameSoil = $"Ile-de-France : Sable limoneux hydromorphe/Argile";
                    return "284";
                case "142":
                    nameSoil = $"Ile-de-France : Sable limoneux/Sable";
                    return "281";
                case "147":
                    nameSoil = $"Ile-de-France : Sable profond sain";
                    return "282";
                case "213":
                    nameSoil = $"Ile-de-France : Argilo-calcaire moyen/craies";
                    return "291";
                case "214":
                    nameSoil = $"Ile-de-France : Argilo-calcaire moyen/calcaire sableux";
                    return "292";
                case "215":
                    nameSoil = $"Ile-de-France : Limon calcaire hydromorphe";
                    return "294";
                // Listed after the 2xx cases, yet found like any other label; "27" returns "290",
                // and "38" just below returns "293".
                case "27":
                    nameSoil = $"Ile-de-France : Argilo-calcaire moyen/calcaire dur";
                    return "290";
                case "38":
                    nameSoil = $"Ile-de-France : Argilo-calcaire profond";
                    return "293";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;

            }
        }

        /// <summary>
        /// Resolves soil codes for the Lorraine departments. Results run from 307 to 321 across 14
        /// cases, and labels begin with "Lorraine : ". Here input "186" is labelled "Limon battant
        /// hydromorphe" in full, while most tables use "hydr". Label text for the same input can
        /// therefore differ between regions beyond the prefix.
        /// </summary>
        private static string GetSoilCodeLorraine(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = "Lorraine : Alluvions argileuses hydromorphes";
                    return "310";
                case "16":
                    nameSoil = $"Lorraine : Alluvions sablo argileuses caillouteuses";
                    return "314";
                case "19":
                    nameSoil = $"Lorraine : Argile calc hydr/marnes";
                    return "317";
                case "21":
                    nameSoil = $"Lorraine : Argile limoneuse";
                    return "308";
                case "22":
                    nameSoil = $"Lorraine : Argile lourde non calcaire";
                    return "307";
                case "27":
                    nameSoil = $"Lorraine : Argilo-calc moyen/calc dur";
                    return "320";
                case "38":
                    nameSoil = $"Lorraine : Argilo-calcaire profond";
                    return "321";
                case "42":
                    nameSoil = $"Lorraine : Argilo-calcaire superficiel";
                    return "319";
                case "46":
                    nameSoil = $"Lorraine : Argilo-calcaire très superficiel";
                    return "318";
                case "186":
                    nameSoil = $"Lorraine : Limon battant hydromorphe";
                    return "312";
                case "197":
                    nameSoil = $"Lorraine : Sable profond/grès";
                    return "315";
                case "203":
                    nameSoil = $"Lorraine : Argile limoneuse hydromorphe sur marne";
                    return "309";
                case "216":
                    nameSoil = $"Lorraine : Limon argileux profond hydromorphe sur alluvions";
                    return "313";
                case "223":
                    nameSoil = $"Lorraine : Limon argileux profond sur calcaire";
                    return "311";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Nord-Pas-de-Calais departments, with labels beginning
        /// "Nord-Pas-de-Calais : ". All results fall between 356 and 371 except one, so a range
        /// test on the returned code cannot reliably tell which region produced it. Example: "227"
        /// returns "358", while the Franche-Comté table maps the same input to "234".
        /// </summary>
        private static string GetSoilCodeNordPasdeCalais(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "20":
                    nameSoil = $"Nord-Pas-de-Calais : Argile hydromorphe-terre noire";
                    return "356";
                case "72":
                    nameSoil = $"Nord-Pas-de-Calais : Cranette";
                    return "371";
                case "73":
                    nameSoil = $"Nord-Pas-de-Calais : Cranette séchante";
                    return "370";
                case "98":
                    nameSoil = $"Nord-Pas-de-Calais : Limon battant sain";
                    return "360";
                // Input "103" returns "688", the only result here outside 356–371; in the Picardie
                // and Ile-de-France tables the same input gives "421" and "295".
                case "103":
                    nameSoil = $"Nord-Pas-de-Calais : Limons crayeux";
                    return "688";
                case "108":
                    nameSoil = $"Nord-Pas-de-Calais : Limon sableux";
                    return "363";
                case "116":
                    nameSoil = $"Nord-Pas-de-Calais : Marais calcaire";
                    return "369";
                case "117":
                    nameSoil = $"Nord-Pas-de-Calais : marais humifère";
                    return "367";
                case "142":
                    nameSoil = $"Nord-Pas-de-Calais : Sable limoneux/Sable";
                    return "364";
                case "186":
                    nameSoil = $"Nord-Pas-de-Calais : Limon battant hydromorphe";
                    return "362";
                case "204":
                    nameSoil = $"Nord-Pas-de-Calais : Limon argileux profond humide";
                    return "359";
                case "227":
                    nameSoil = $"Nord-Pas-de-Calais : Limon argileux très profond sup 1.2 m";
                    return "358";
                case "228":
                    nameSoil = $"Nord-Pas-de-Calais : Limon 14-18% argile";
                    return "361";
                case "229":
                    nameSoil = $"Nord-Pas-de-Calais : Cranette grasse";
                    return "366";
                case "230":
                    nameSoil = $"Nord-Pas-de-Calais : Argile à silex";
                    return "365";
                case "231":
                    nameSoil = $"Nord-Pas-de-Calais : Argile";
                    return "357";
                case "249":
                    nameSoil = "Nord-Pas-de-Calais : Limons sur craies";
                    return "368";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Alsace departments. Results run from 1 to 32, and labels
        /// begin with "Alsace : ". Results overlap in value with input codes: "28" returns "31",
        /// while input "31" returns "29". Feeding a returned code back in as codeSoil gives an
        /// unrelated answer, so the two code spaces must not be mixed.
        /// </summary>
        private static string GetSoilCodeAlsace(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                // Returns the same string it was given; such a result is still a match, told apart
                // from a miss only by being non-empty.
                case "2":
                    nameSoil = $"Alsace : Alluvions argileuses hydromorphes de l'ill";
                    return "2";
                case "9":
                    nameSoil = $"Alsace : Alluvions limono argileuses de l'ill";
                    return "5";
                case "10":
                    nameSoil = $"Alsace : Alluvions limono argileuses hydr. de l'ill et du pied des Vosges";
                    return "8";
                case "12":
                    nameSoil = $"Alsace : Alluvions limono-sableuses profondes";
                    return "12";
                case "14":
                    nameSoil = $"Alsace : Alluvions sableuses caillouteuses des rivières vosgiennes";
                    return "17";
                case "17":
                    nameSoil = $"Alsace : Alluvions sablo-argileuses profondes des rivières vosgiennes";
                    return "14";
                // Input "21" returns "4", while "4" is not an input accepted by this table,
                // another case where the input and output code spaces do not line up.
                case "21":
                    nameSoil = $"Alsace : Argile limoneuse";
                    return "4";
                case "28":
                    nameSoil = $"Alsace : Argilo-calcaire profond/calcaire dur";
                    return "31";
                case "30":
                    nameSoil = $"Alsace : Argilo-calc sup/calc dur fissuré";
                    return "30";
                case "31":
                    nameSoil = $"Alsace : Argilo-calc sup/calc dur non fissuré";
                    return "29";
                case "34":
                    nameSoil = $"Alsace : Argilo-calcaire moyen";
                    return "25";
                case "36":
                    nameSoil = $"Alsace : Argilo-calcaire moyen du Jura";
                    return "26";
                case "40":
                    nameSoil = $"Alsace : Argilo-calcaire profond du Jura";
                    return "32";
                case "44":
                    nameSoil = $"Alsace : Argilo-calcaire superficiel du Jura";
                    return "28";
                case "84":
                    nameSoil = $"Alsace : Limon arg/schiste dur";
                    return "16";
                case "186":
                    nameSoil = $"Alsace : Limon battant hydr";
                    return "11";
                case "114":
                    nameSoil = $"Alsace : Limons de loess";
                    return "21";
                case "115":
                    nameSoil = $"Alsace : Limons lehm";
                    return "10";
                case "123":
                    nameSoil = $"Alsace : Ried gris";
                    return "1";
                case "124":
                    nameSoil = $"Alsace : Ried noir";
                    return "3";
                case "125":
                    nameSoil = $"Alsace : Ried noir calcaire";
                    return "19";
                case "149":
                    nameSoil = $"Alsace : Sables/Sable caillouteux";
                    return "13";
                case "157":
                    nameSoil = $"Alsace : Sol profond de Hardt (ou Ried brun profond)";
                    return "20";
                case "159":
                    nameSoil = $"Alsace : Sol superficiel de Hardt (ou Ried brun superficiel)";
                    return "27";
                case "152":
                    nameSoil = $"Alsace : Sol de basse plaine rhénane";
                    return "23";
                case "199":
                    nameSoil = $"Alsace : Limon argileux profond hydromorphe/Argiles";
                    return "6";
                case "200":
                    nameSoil = $"Alsace : Limon argileux profond hydromorphe";
                    return "9";
                case "201":
                    nameSoil = $"Alsace : Argilo-calcaire profond sur marnes";
                    return "18";
                case "215":
                    nameSoil = $"Alsace : Limon calcaire hydromorphe";
                    return "22";
                case "238":
                    nameSoil = $"Alsace : Limon argileux profond sur loess";
                    return "7";
                case "239":
                    nameSoil = $"Alsace : Sol profond des sables du Rhin et de la Hardt";
                    return "24";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Franche-Comté departments. Results run from 231 to 248, and
        /// labels begin with "Franche-Comté : ". Example: "156" returns "248" for "Sol de graviers
        /// superficiel". The Bourgogne table returns "151" for the same input and the same label
        /// text after the prefix.
        /// </summary>
        private static string GetSoilCodeFrancheComte(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Franche-Comté : Alluvions argileuses hydromorphes";
                    return "232";
                case "14":
                    nameSoil = $"Franche-Comté : Alluvions sableuses caillouteuses des rivières vosgiennes";
                    return "239";
                case "26":
                    nameSoil = $"Franche-Comté : Argile-terre noire";
                    return "231";
                case "30":
                    nameSoil = $"Franche-Comté : Argilo-calc sup/calc dur fissuré";
                    return "245";
                case "31":
                    nameSoil = $"Franche-Comté : Argilo-calc sup/calc dur non fissuré";
                    return "244";
                case "36":
                    nameSoil = $"Franche-Comté : Argilo-calcaire moyen du Jura";
                    return "241";
                case "38":
                    nameSoil = $"Franche-Comté : Argilo-calcaire profond";
                    return "246";
                case "40":
                    nameSoil = $"Franche-Comté : Argilo-calcaire profond du Jura";
                    return "247";
                case "44":
                    nameSoil = $"Franche-Comté : Argilo-calcaire superficiel du Jura";
                    return "242";
                case "47":
                    nameSoil = $"Franche-Comté : Argilo-calcaire/craie";
                    return "243";
                case "48":
                    nameSoil = $"Franche-Comté : Argilo-calcaire/marne";
                    return "240";
                case "91":
                    nameSoil = $"Franche-Comté : Limon argileux profond";
                    return "233";
                case "186":
                    nameSoil = $"Franche-Comté : Limon battant hydr";
                    return "236";
                case "96":
                    nameSoil = $"Franche-Comté : Limon battant hydr caill";
                    return "237";
                case "104":
                    nameSoil = $"Franche-Comté : Limon franc";
                    return "235";
                case "156":
                    nameSoil = $"Franche-Comté : Sol de graviers superficiel";
                    return "248";
                case "207":
                    nameSoil = $"Franche-Comté : Alluvions limono sablo argileuses caillouteuses";
                    return "238";
                case "227":
                    nameSoil = $"Franche-Comté : Limon argileux très profond (>1.2 m)";
                    return "234";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Pays-de-la-Loire departments. Results run from 428 to 465,
        /// with each of the 38 cases distinct, and labels begin with "Pays-de-la-Loire : ".
        /// Example: "118" returns "430" for "Marais non calcaire", while the Poitou-Charentes table
        /// maps it to "372".
        /// </summary>
        private static string GetSoilCodePaysDeLaLoire(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Pays-de-la-Loire : Alluvions argileuses hydromorphes";
                    return "428";
                case "15":
                    nameSoil = $"Pays-de-la-Loire : Alluvions sableuses profondes";
                    return "439";
                case "16":
                    nameSoil = $"Pays-de-la-Loire : Alluvions sablo argileuses caillouteuses";
                    return "451";
                case "20":
                    nameSoil = $"Pays-de-la-Loire : Argile hydromorphe-terre noire";
                    return "429";
                case "24":
                    nameSoil = $"Pays-de-la-Loire : Argile sableuse/Sables verts";
                    return "454";
                case "27":
                    nameSoil = $"Pays-de-la-Loire : Argilo-calc moyen/calc dur";
                    return "462";
                case "28":
                    nameSoil = $"Pays-de-la-Loire : Argilo-calcaire profond/Calcaire dur";
                    return "463";
                case "30":
                    nameSoil = $"Pays-de-la-Loire : Argilo-calc sup/calc dur fissuré";
                    return "461";
                case "33":
                    nameSoil = $"Pays-de-la-Loire : Argilo-calc/calc marneux";
                    return "464";
                case "50":
                    nameSoil = $"Pays-de-la-Loire : Aubue moyenne";
                    return "457";
                case "51":
                    nameSoil = $"Pays-de-la-Loire : Aubue profonde";
                    return "458";
                case "53":
                    nameSoil = $"Pays-de-la-Loire : Aubue superficielle";
                    return "459";
                case "88":
                    nameSoil = $"Pays-de-la-Loire : Limon argileux caillouteux superficiel sur argile à silex";
                    return "446";
                case "91":
                    nameSoil = $"Pays-de-la-Loire : Limon argileux profond";
                    return "431";
                case "186":
                    nameSoil = $"Pays-de-la-Loire : Limon battant hydr";
                    return "436";
                case "96":
                    nameSoil = $"Pays-de-la-Loire : Limon battant hydr caill";
                    return "449";
                case "98":
                    nameSoil = $"Pays-de-la-Loire : Limon battant sain";
                    return "435";
                // Input "256" sits between lower codes; position does not matter. The Limousin and
                // Bretagne tables accept the same input and return "303" and "746".
                case "256":
                    nameSoil = $"Pays-de-la-Loire : Limon caill/schiste tendre";
                    return "447";
                case "102":
                    nameSoil = $"Pays-de-la-Loire : Limon caillouteux sur argile à silex";
                    return "448";
                case "241":
                    nameSoil = $"Pays-de-la-Loire : Limon sableux/grès";
                    return "437";
                case "113":
                    nameSoil = $"Pays-de-la-Loire : Limon/schiste tendre";
                    return "434";
                case "116":
                    nameSoil = $"Pays-de-la-Loire : Marais calcaire";
                    return "455";
                case "117":
                    nameSoil = $"Pays-de-la-Loire : Marais humifère";
                    return "456";
                case "118":
                    nameSoil = $"Pays-de-la-Loire : Marais non calcaire";
                    return "430";
                case "120":
                    nameSoil = $"Pays-de-la-Loire : Mattuau basique";
                    return "460";
                case "129":
                    nameSoil = $"Pays-de-la-Loire : Sable argileux/Argiles vertes";
                    return "444";
                case "130":
                    nameSoil = $"Pays-de-la-Loire : Sable argileux humide/Argile sableuse";
                    return "441";
                case "136":
                    nameSoil = $"Pays-de-la-Loire : Sable limoneux caill/granite";
                    return "452";
                case "138":
                    nameSoil = $"Pays-de-la-Loire : Sable limoneux hydromorphe/Argile";
                    return "443";
                case "141":
                    nameSoil = $"Pays-de-la-Loire : Sable limoneux/granite";
                    return "438";
                case "146":
                    nameSoil = $"Pays-de-la-Loire : Sable profond hydromorphe";
                    return "445";
                case "147":
                    nameSoil = $"Pays-de-la-Loire : Sable profond sain";
                    return "440";
                case "175":
                    nameSoil = $"Pays-de-la-Loire : Tourbe";
                    return "433";
                case "192":
                    nameSoil = $"Pays-de-la-Loire : Limon sableux superficiel sur granite";
                    return "450";
                case "195":
                    nameSoil = $"Pays-de-la-Loire : Alluvions limono argileuses hydromorphes";
                    return "432";
                case "196":
                    nameSoil = $"Pays-de-la-Loire : Limon argileux humide sur alterite de schiste";
                    return "442";
                case "197":
                    nameSoil = $"Pays-de-la-Loire : Sable profond/grès";
                    return "453";
                case "198":
                    nameSoil = $"Pays-de-la-Loire : Sables calcaire";
                    return "465";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Bretagne departments. Results run from 152 to 174, apart
        /// from two cases in the 740s, and labels begin with "Bretagne : ". Example: "241" returns
        /// "160" for "Limon sableux sur grès", while the Basse Normandie table returns "92" for the
        /// same input.
        /// </summary>
        private static string GetSoilCodeBretagne(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Bretagne : Alluvions argileuses hydromorphes";
                    return "152";
                case "13":
                    nameSoil = $"Bretagne : Alluvions sableuses";
                    return "166";
                case "82":
                    nameSoil = $"Bretagne : Limon argileux hydromorphe sur schiste dur";
                    return "154";
                case "84":
                    nameSoil = $"Bretagne : Limon argileux sur schiste dur";
                    return "170";
                case "85":
                    nameSoil = $"Bretagne : Limon argileux";
                    return "168";
                case "91":
                    nameSoil = $"Bretagne : Limons argileux profond";
                    return "167";
                case "186":
                    nameSoil = $"Bretagne : Limon battant hydromorphe";
                    return "159";
                case "98":
                    nameSoil = $"Bretagne : Limon battant sain";
                    return "157";
                case "105":
                    nameSoil = $"Bretagne : Limon profond sur schiste tendre";
                    return "158";
                case "108":
                    nameSoil = $"Bretagne : Limon sableux";
                    return "172";
                case "111":
                    nameSoil = $"Bretagne : Limon sableux hydromorphe sur grès";
                    return "161";
                case "113":
                    nameSoil = $"Bretagne : Limon sur schiste tendre";
                    return "156";
                case "116":
                    nameSoil = $"Bretagne : Marais calcaire";
                    return "174";
                case "143":
                    nameSoil = $"Bretagne : Sable noir sur granite";
                    return "163";
                case "144":
                    nameSoil = $"Bretagne : Sable profond hydromorphe sur micaschiste";
                    return "165";
                case "145":
                    nameSoil = $"Bretagne : Sable profond sur granite";
                    return "164";
                case "195":
                    nameSoil = $"Bretagne : Alluvions limono argileuses hydromophes";
                    return "155";
                case "240":
                    nameSoil = $"Bretagne : Alluvions argileuses hydromorphes tourbeuses";
                    return "153";
                case "241":
                    nameSoil = $"Bretagne : Limon sableux sur grès";
                    return "160";
                case "242":
                    nameSoil = $"Bretagne : Limon sablo-argileux profond hydromorphe sur granite";
                    return "162";
                case "243":
                    nameSoil = $"Bretagne : Marais calcaire argileux";
                    return "173";
                case "251":
                    nameSoil = $"Bretagne : Limon sableux superficiel sur granite ou micaschiste";
                    return "171";
                case "252":
                    nameSoil = $"Bretagne : Limon sableux sur granite ou micaschiste";
                    return "169";
                // Inputs "254" and "256" return "745" and "746", well above the rest of this
                // table, so a region cannot be inferred from a code range here.
                case "254":
                    nameSoil = $"Bretagne : Limon sableux profond sur granite ou micaschiste";
                    return "745";
                case "256":
                    nameSoil = $"Bretagne : Limon caillouteux sur schiste tendre";
                    return "746";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the departments routed to GetSoilCodePoitouCharente, whose
        /// labels begin with "Poitou-Charentes : ". Results run from 372 to 405, with each of the
        /// 34 cases distinct. Example: "78" returns "403" for "Groie moyenne", while the Aquitaine
        /// table maps the same input to "67".
        /// </summary>
        private static string GetSoilCodePoitouCharente(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "8":
                    nameSoil = $"Poitou-Charentes : Alluvions limono argileuses calcaires";
                    return "397";
                case "16":
                    nameSoil = $"Poitou-Charentes : Alluvions sablo argileuses caillouteuses";
                    return "392";
                case "24":
                    nameSoil = $"Poitou-Charentes : Argile sableuse/Sables verts";
                    return "394";
                case "49":
                    nameSoil = $"Poitou-Charentes : Aubue et Champagne moyenne";
                    return "399";
                case "66":
                    nameSoil = $"Poitou-Charentes : Champagne et aubue profonde";
                    return "398";
                case "67":
                    nameSoil = $"Poitou-Charentes : Champagne superficielle et groisaille";
                    return "401";
                case "74":
                    nameSoil = $"Poitou-Charentes : Doucin argileux";
                    return "375";
                case "78":
                    nameSoil = $"Poitou-Charentes : Groie moyenne";
                    return "403";
                case "79":
                    nameSoil = $"Poitou-Charentes : Groie moyenne sur calcaire marneux";
                    return "405";
                case "80":
                    nameSoil = $"Poitou-Charentes : Groie profonde";
                    return "404";
                case "81":
                    nameSoil = $"Poitou-Charentes : Groie superficielle";
                    return "402";
                case "82":
                    nameSoil = $"Poitou-Charentes : Lim arg hydr/schiste dur";
                    return "373";
                case "83":
                    nameSoil = $"Poitou-Charentes : Limon";
                    return "378";
                case "88":
                    nameSoil = $"Poitou-Charentes : Limon argileux caillouteux superficiel sur argile à silex";
                    return "388";
                case "91":
                    nameSoil = $"Poitou-Charentes : Limon argileux profond";
                    return "374";
                case "186":
                    nameSoil = $"Poitou-Charentes : Limon battant hydr";
                    return "379";
                case "102":
                    nameSoil = $"Poitou-Charentes : Limon caillouteux sur argile à silex";
                    return "390";
                case "113":
                    nameSoil = $"Poitou-Charentes : Limon/schiste tendre";
                    return "377";
                case "116":
                    nameSoil = $"Poitou-Charentes : Marais calcaire";
                    return "395";
                case "117":
                    nameSoil = $"Poitou-Charentes : Marais humifère";
                    return "396";
                case "118":
                    nameSoil = $"Poitou-Charentes : Marais non calcaire";
                    return "372";
                case "129":
                    nameSoil = $"Poitou-Charentes : Sable argileux/Argiles vertes";
                    return "387";
                case "132":
                    nameSoil = $"Poitou-Charentes : Sable graveleux";
                    return "393";
                case "136":
                    nameSoil = $"Poitou-Charentes : Sable limoneux caill/granite";
                    return "391";
                case "138":
                    nameSoil = $"Poitou-Charentes : Sable limoneux hydr/argile";
                    return "386";
                case "141":
                    nameSoil = $"Poitou-Charentes : Sable limoneux/granite";
                    return "380";
                case "145":
                    nameSoil = $"Poitou-Charentes : Sable prof/granite";
                    return "381";
                case "147":
                    nameSoil = $"Poitou-Charentes : Sable profond sain";
                    return "382";
                case "164":
                    nameSoil = $"Poitou-Charentes : Terre forte";
                    return "383";
                case "165":
                    nameSoil = $"Poitou-Charentes : Terre forte calcaire";
                    return "400";
                // The three "Terre rouge à châtaigniers" depths "168", "169" and "170" return
                // "384", "385" and "389"; adjacent inputs do not give adjacent results, so each
                // case must be read on its own.
                case "168":
                    nameSoil = $"Poitou-Charentes : Terre rouge à châtaigniers moyenne";
                    return "384";
                case "169":
                    nameSoil = $"Poitou-Charentes : Terre rouge à châtaigniers profonde";
                    return "385";
                case "170":
                    nameSoil = $"Poitou-Charentes : Terre rouge à châtaigniers superficielle";
                    return "389";
                case "175":
                    nameSoil = $"Poitou-Charentes : Tourbe";
                    return "376";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Aquitaine departments. Results run from 33 to 67, with each
        /// of the 35 cases distinct, and labels begin with "Aquitaine : ". Example: "177" returns
        /// "41" for "Touyas (&lt;18% argile)" and "178" returns "33" for "Touyas (&gt;30% argile)".
        /// Returned values such as "41" are also valid input codes, so results must not be fed back
        /// as codeSoil.
        /// </summary>
        private static string GetSoilCodeAquitaine(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Aquitaine : Alluvions argileuses hydromorphes";
                    return "34";
                case "4":
                    nameSoil = $"Aquitaine : Alluvions argilo calcaires profondes";
                    return "59";
                case "7":
                    nameSoil = $"Aquitaine : Alluvions limono argileuses";
                    return "38";
                case "12":
                    nameSoil = $"Aquitaine : Alluvions limono-sableuses profondes";
                    return "44";
                case "20":
                    nameSoil = $"Aquitaine : Argile hydromorphe-terre noire";
                    return "35";
                case "37":
                    nameSoil = $"Aquitaine : Argilo-calcaire moyen sur molasse";
                    return "62";
                case "41":
                    nameSoil = $"Aquitaine : Argilo-calcaire profond sur molasse";
                    return "56";
                case "45":
                    nameSoil = $"Aquitaine : Argilo-calcaire superficiel sur molasse";
                    return "61";
                case "56":
                    nameSoil = $"Aquitaine : Boulbène colorée";
                    return "37";
                case "57":
                    nameSoil = $"Aquitaine : Boulbène sableuse";
                    return "46";
                case "58":
                    nameSoil = $"Aquitaine : Boulbènes et limons blancs";
                    return "43";
                case "62":
                    nameSoil = $"Aquitaine : Causses profondes";
                    return "51";
                case "63":
                    nameSoil = $"Aquitaine : Causses superficielles";
                    return "64";
                case "78":
                    nameSoil = $"Aquitaine : Groie moyenne";
                    return "67";
                case "91":
                    nameSoil = $"Aquitaine : Limon argileux profond";
                    return "42";
                case "119":
                    nameSoil = $"Aquitaine : Mattes";
                    return "55";
                case "121":
                    nameSoil = $"Aquitaine : Palus";
                    return "36";
                case "122":
                    nameSoil = $"Aquitaine : Petite groie";
                    return "65";
                case "132":
                    nameSoil = $"Aquitaine : Sable graveleux";
                    return "53";
                case "133":
                    nameSoil = $"Aquitaine : Sable Lande humide";
                    return "47";
                case "134":
                    nameSoil = $"Aquitaine : Sable lande sèche";
                    return "48";
                case "138":
                    nameSoil = $"Aquitaine : Sable limoneux hydr/argile";
                    return "52";
                case "140":
                    nameSoil = $"Aquitaine : Sable limoneux Marsan";
                    return "45";
                case "161":
                    nameSoil = $"Aquitaine : Terre de champagne moyenne";
                    return "63";
                case "162":
                    nameSoil = $"Aquitaine : Terre de champagne profonde";
                    return "60";
                case "163":
                    nameSoil = $"Aquitaine : Terre de champagne superficielle";
                    return "66";
                case "171":
                    nameSoil = $"Aquitaine : Terreforts moyens";
                    return "58";
                case "172":
                    nameSoil = $"Aquitaine : Terreforts profonds";
                    return "54";
                case "173":
                    nameSoil = $"Aquitaine : Terreforts superficiels";
                    return "57";
                case "175":
                    nameSoil = $"Aquitaine : Tourbe";
                    return "39";
                case "177":
                    nameSoil = $"Aquitaine : Touyas (<18% argile)";
                    return "41";
                case "178":
                    nameSoil = $"Aquitaine : Touyas (>30% argile)";
                    return "33";
                // Input "187" returns "40" here, but "336" in the Midi-Pyrénées table, whose label
                // there is the plural "Boulbènes superficielles".
                case "187":
                    nameSoil = $"Aquitaine : Boulbène superficielle";
                    return "40";
                case "188":
                    nameSoil = $"Aquitaine : Sable profond sain sur sables";
                    return "49";
                case "189":
                    nameSoil = $"Aquitaine : Sable profond sain sur sables rouges";
                    return "50";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Midi-Pyrénées departments. Results run from 333 to 355
        /// across 23 cases, and labels begin with "Midi-Pyrénées : ". Example: "217" returns "340"
        /// for "Causses très profondes", while the Languedoc-Roussillon table gives "322" for the
        /// same input.
        /// </summary>
        private static string GetSoilCodeMidiPyrenees(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "4":
                    nameSoil = $"Midi-Pyrénées : Alluvions argilo calcaires profondes";
                    return "354";
                case "5":
                    nameSoil = $"Midi-Pyrénées : Alluvions limoneuses profondes";
                    return "335";
                case "7":
                    nameSoil = $"Midi-Pyrénées : Alluvions limono argileuses";
                    return "333";
                case "207":
                    nameSoil = $"Midi-Pyrénées : Alluvions limono sablo argileuses caillouteuses";
                    return "345";
                case "18":
                    nameSoil = $"Midi-Pyrénées : Alluvions sablo-limoneuses calcaires";
                    return "351";
                case "57":
                    nameSoil = $"Midi-Pyrénées : Boulbène sableuse";
                    return "338";
                case "59":
                    nameSoil = $"Midi-Pyrénées : Boulbènes profondes";
                    return "337";
                case "61":
                    nameSoil = $"Midi-Pyrénées : Boulbènes superficielles caillouteuses";
                    return "344";
                case "62":
                    nameSoil = $"Midi-Pyrénées : Causses profondes";
                    return "341";
                case "63":
                    nameSoil = $"Midi-Pyrénées : Causses superficielles";
                    return "355";
                case "84":
                    nameSoil = $"Midi-Pyrénées : Limon arg/schiste dur";
                    return "343";
                case "126":
                    nameSoil = $"Midi-Pyrénées : Rougiers profonds";
                    return "347";
                case "127":
                    nameSoil = $"Midi-Pyrénées : Rougiers superficiels";
                    return "346";
                case "147":
                    nameSoil = $"Midi-Pyrénées : Sable profond sain";
                    return "339";
                case "150":
                    nameSoil = $"Midi-Pyrénées : Ségalas légers";
                    return "348";
                case "151":
                    nameSoil = $"Midi-Pyrénées : Ségalas profonds";
                    return "349";
                case "171":
                    nameSoil = $"Midi-Pyrénées : Terreforts moyens";
                    return "353";
                case "172":
                    nameSoil = $"Midi-Pyrénées : Terreforts profonds";
                    return "350";
                case "173":
                    nameSoil = $"Midi-Pyrénées : Terreforts superficiels";
                    return "352";
                case "176":
                    nameSoil = $"Midi-Pyrénées : Touyas";
                    return "334";
                case "217":
                    nameSoil = $"Midi-Pyrénées : Causses très profondes";
                    return "340";
                case "187":
                    // This label is a plain literal while its neighbours use the interpolated
                    // form; with no placeholders both produce the same constant text.
                    nameSoil = "Midi-Pyrénées : Boulbènes superficielles";
                    return "336";
                case "218":
                    nameSoil = $"Midi-Pyrénées : Limon argileux caillouteux";
                    return "342";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Limousin departments. Its nine cases return 298 to 306, and
        /// labels begin with "Limousin : ". Common inputs such as "1" and "91" are absent, so they
        /// return empty here even though most tables accept them. Example: "186" returns "298".
        /// </summary>
        private static string GetSoilCodeLimousin(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "12":
                    nameSoil = $"Limousin : Alluvions limono-sableuses profondes";
                    return "299";
                case "63":
                    nameSoil = $"Limousin : Causses superficielles";
                    return "306";
                case "186":
                    nameSoil = $"Limousin : Limon battant hydr";
                    return "298";
                case "96":
                    nameSoil = $"Limousin : Limon battant hydr caill";
                    return "304";
                case "256":
                    nameSoil = $"Limousin : Limon caill/schiste tendre";
                    return "303";
                case "128":
                    nameSoil = $"Limousin : Sable argileux caill/granite";
                    return "305";
                case "138":
                    nameSoil = $"Limousin : Sable limoneux hydromorphe/Argile";
                    return "302";
                case "144":
                    nameSoil = $"Limousin : Sable prof hydr/micaschiste";
                    return "301";
                case "145":
                    nameSoil = $"Limousin : Sable prof/granite";
                    return "300";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Rhône-Alpes departments, with labels that begin with
        /// "Rhône-Alpes : ". Results run from 477 to 495, plus "747", "748" and "767" for "21",
        /// "117" and "262". Some inputs share a result, so this table is not one-to-one. Example:
        /// "21" returns "747" for "Argile limoneuse".
        /// </summary>
        private static string GetSoilCodeRhoneAlpes(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                // Two stacked labels share one section, which C# allows when no statements come
                // between them; both "253" and "1" return "477".
                case "253":
                case "1":
                    nameSoil = $"Rhône-Alpes : Argile hydromorphe";
                    return "477";
                case "8":
                    nameSoil = $"Rhône-Alpes : Alluvions limono argileuses calcaires";
                    return "492";
                case "12":
                    nameSoil = $"Rhône-Alpes : Alluvions limono-sableuses profondes";
                    return "482";
                case "18":
                    nameSoil = $"Rhône-Alpes : Alluvions sablo-limoneuses calcaires";
                    return "493";
                case "21":
                    nameSoil = $"Rhône-Alpes : Argile limoneuse";
                    return "747";
                case "30":
                    nameSoil = $"Rhône-Alpes : Argilo-calc sup/calc dur fissuré";
                    return "494";
                case "41":
                    nameSoil = $"Rhône-Alpes : Argilo-calcaire profond sur molasse";
                    return "490";
                case "64":
                    nameSoil = $"Rhône-Alpes : Limon argileux profond sur alluvions";
                    return "478";
                case "65":
                    nameSoil = $"Rhône-Alpes : Sable à sable limoneux sur alluvions";
                    return "483";
                // Input "75" returns the same "490" and the same label text as input "41" above,
                // so callers receive identical output for either code.
                case "75":
                    nameSoil = $"Rhône-Alpes : Argilo-calcaire profond sur molasse";
                    return "490";
                case "76":
                    nameSoil = $"Rhône-Alpes : Argilo-calcaire profond hydromorphe sur molasse";
                    return "491";
                case "186":
                    nameSoil = $"Rhône-Alpes : Limon battant hydr";
                    return "481";
                case "98":
                    nameSoil = $"Rhône-Alpes : Limon battant sain";
                    return "480";
                case "104":
                    nameSoil = $"Rhône-Alpes : Limon franc";
                    return "479";
                case "117":
                    nameSoil = $"Rhône-Alpes : Marais humifère";
                    return "748";
                case "132":
                    nameSoil = $"Rhône-Alpes : Sable graveleux";
                    return "489";
                case "148":
                    nameSoil = $"Rhône-Alpes : Sable sur gore";
                    return "487";
                case "155":
                    nameSoil = $"Rhône-Alpes : Sol de graviers profond";
                    return "486";
                case "156":
                    nameSoil = $"Rhône-Alpes : Sol de graviers superficiel";
                    return "495";
                case "160":
                    nameSoil = $"Rhône-Alpes : Sol volcanique";
                    return "485";
                case "179":
                    nameSoil = $"Rhône-Alpes : Sable argileux caillouteux hydromorphe sur argile";
                    return "488";
                case "191":
                    nameSoil = $"Rhône-Alpes : Limon sableux sur micaschistes";
                    return "484";
                case "262":
                    nameSoil = $"Rhône-Alpes : Alluvions organiques sains";
                    return "767";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Auvergne departments. Its 16 cases return each value from 68
        /// to 83 once, and labels begin with "Auvergne : ". Example: "160" returns "76" for "Sol
        /// volcanique", whereas the Rhône-Alpes table returns "485" for the same input and label
        /// text.
        /// </summary>
        private static string GetSoilCodeAuvergne(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "1":
                    nameSoil = $"Auvergne : Alluvions argileuses hydromorphes";
                    return "68";
                case "12":
                    nameSoil = $"Auvergne : Alluvions limono-sableuses profondes";
                    return "71";
                case "13":
                    nameSoil = $"Auvergne : Alluvions sableuses";
                    return "73";
                case "25":
                    nameSoil = $"Auvergne : Argiles rouges";
                    return "69";
                case "29":
                    nameSoil = $"Auvergne : Argilo-calcaire profond/calcaire marneux";
                    return "80";
                case "32":
                    nameSoil = $"Auvergne : Argilo-calc sup/calc marneux";
                    return "83";
                case "33":
                    nameSoil = $"Auvergne : Argilo-calc/calc marneux";
                    return "79";
                case "96":
                    nameSoil = $"Auvergne : Limon battant hydr caill";
                    return "70";
                case "117":
                    nameSoil = $"Auvergne : Marais humifère";
                    return "81";
                case "132":
                    nameSoil = $"Auvergne : Sable graveleux";
                    return "78";
                case "138":
                    nameSoil = $"Auvergne : Sable limoneux hydr/argile";
                    return "72";
                case "160":
                    nameSoil = $"Auvergne : Sol volcanique";
                    return "76";
                case "164":
                    nameSoil = $"Auvergne : Terre forte";
                    return "75";
                case "166":
                    nameSoil = $"Auvergne : Terre noire saine calcaire moyenne";
                    return "82";
                case "167":
                    nameSoil = $"Auvergne : Terre noire saine moyenne";
                    return "74";
                case "174":
                    nameSoil = $"Auvergne : Terres légères saines";
                    return "77";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the Languedoc-Roussillon departments, with labels that begin
        /// with "Languedoc-Roussillon : ". Results form two groups, 322 to 330 and 749 to 766, so
        /// the returned value alone does not fall in a single band. Example: "272" returns "326",
        /// while its neighbour "271" returns "761".
        /// </summary>
        private static string GetSoilCodeLanguedocRoussillon(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                // Input "4" returns "766" here; other tables map the same input to "144"
                // (Bourgogne), "59" (Aquitaine), "354" (Midi-Pyrénées) and "470" (the last table).
                case "4":
                    nameSoil = $"Languedoc-Roussillon : Alluvions argilo calcaires profondes";
                    return "766";
                case "5":
                    nameSoil = $"Languedoc-Roussillon : Alluvions limoneuses profondes";
                    return "324";
                case "15":
                    nameSoil = $"Languedoc-Roussillon : Alluvions sableuses profondes";
                    return "325";
                case "62":
                    nameSoil = $"Languedoc-Roussillon : Causses profondes";
                    return "323";
                case "63":
                    nameSoil = $"Languedoc-Roussillon : Causses superficielles";
                    return "327";
                case "79":
                    nameSoil = $"Languedoc-Roussillon : Groie moyenne sur calcaire marneux";
                    return "330";
                case "217":
                    nameSoil = $"Languedoc-Roussillon : Causses très profondes";
                    return "322";
                case "223":
                    nameSoil = $"Languedoc-Roussillon : Limon argileux profond sur calcaire";
                    return "754";
                case "226":
                    nameSoil = $"Languedoc-Roussillon : Alluvions argileuses";
                    return "328";
                case "257":
                    nameSoil = $"Languedoc-Roussillon : Alluvions argilo calcaires profondes hydromorphes";
                    return "760";
                case "258":
                    nameSoil = $"Languedoc-Roussillon : Alluvions argilo-limoneuses calcaires profondes";
                    return "752";
                case "259":
                    nameSoil = $"Languedoc-Roussillon : Alluvions argilo-limoneuses calcaires profondes hydromorphes";
                    return "753";
                case "260":
                    nameSoil = $"Languedoc-Roussillon : Alluvions limoneuses superficielles, sol limono-sableux calcaire superficiel caillouteux";
                    return "749";
                case "261":
                    nameSoil = $"Languedoc-Roussillon : Alluvions limono argileuses profondes";
                    return "755";
                case "263":
                    nameSoil = $"Languedoc-Roussillon : Costière caillouteuse peu profonde";
                    return "750";
                case "264":
                    nameSoil = $"Languedoc-Roussillon : Costière caillouteuse profonde";
                    return "751";
                case "265":
                    nameSoil = $"Languedoc-Roussillon : Limon sableux, ancien marais";
                    return "756";
                case "266":
                    nameSoil = $"Languedoc-Roussillon : Sable argilo-limoneux calcaire caillouteux sur calcaire dur";
                    return "763";
                case "267":
                    nameSoil = $"Languedoc-Roussillon : Sol argilo-limoneux peu caillouteux très profond sur roche calcaire";
                    return "757";
                case "268":
                    nameSoil = $"Languedoc-Roussillon : Sol limono-argileux calcaire peu caillouteux profond sur calcaire dur";
                    return "759";
                case "269":
                    nameSoil = $"Languedoc-Roussillon : Sol limono-argileux calcaire peu caillouteux sur calcaire dur";
                    return "758";
                case "270":
                    nameSoil = $"Languedoc-Roussillon : Sol limono-sableux calcaire caillouteux profond sur calcaire dur";
                    return "762";
                case "271":
                    nameSoil = $"Languedoc-Roussillon : Sol rouge limono-argileux calcaire caillouteux superficiel sur calcaire dur";
                    return "761";
                case "272":
                    nameSoil = $"Languedoc-Roussillon : Sol argilo-limoneux peu caillouteux profond sur roche calcaire";
                    return "326";

                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves soil codes for the last department group, which includes the "2A" and "2B"
        /// keys. Every label still begins with "Provence-Alpes-Côte-d'Azur : ". The nine cases
        /// return 467 to 475 plus "755". Example: "3" returns "472" for "Alluvions argileuses
        /// superficielles".
        /// </summary>
        private static string GetSoilCodeProvenceAlpesCoteAzurAndCorse(string codeSoil, out string nameSoil)
        {
            switch (codeSoil)
            {
                case "3":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions argileuses superficielles";
                    return "472";
                case "4":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions argilo calcaires profondes";
                    return "470";
                case "6":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions limoneuses superficielles";
                    return "474";
                case "15":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions sableuses profondes";
                    return "469";
                case "116":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Marais calcaire";
                    return "467";
                case "158":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Sol sableux calcaire superf";
                    return "475";
                case "244":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions argileuses profondes";
                    return "473";
                case "250":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions limoneuses";
                    return "471";
                // Returns "755", the same code the Languedoc-Roussillon table returns for input
                // "261"; only the label prefix shows which table answered.
                case "261":
                    nameSoil = $"Provence-Alpes-Côte-d'Azur : Alluvions limono argileuses profondes";
                    return "755";
                default:
                    nameSoil = string.Empty;
                    return string.Empty;
            }
        }
        #endregion

        #region Organic CodeValue
        /// <summary>
        /// Maps an organic-fertilizer abbreviation to an unnamed tuple, read as Item1 for the
        /// numeric code and Item2 for the label. Arms are tested in order with exact,
        /// case-sensitive matching, so keys such as "F_Por-cop" need the hyphen. The final discard
        /// arm matches everything else, including null, and returns two empty strings. Several keys
        /// share a tuple: "F_Vol" and "F_Poul_Chair" both give "14", and "F_Bov_CSBat" and
        /// "F_Bov_C2m" both give "1". A code therefore does not lead back to one key. Codes run up
        /// to 113, plus 345 to 349.
        /// </summary>
        public static (string, string) GetFertiFertilizerInfos(string code) => code switch
        {
            "Dig_metha" => ("71", "Digestats bruts ou fraction liquide majorité lisier de non ruminants"),
            "Tourb" => ("68", "Tourbe"),
            "F_P_deshy" => ("66", "Fientes de poule déshydratées"),
            "F_Por_pail" => ("7", "Fumier Porcins, litières accumulées sur paille"),
            "L_Vol" => ("32", "Lisier Poules pondeuses (10%MS)"),
            "C_E_ov" => ("40", "Composts Fumiers d’ovins"),
            "C_E_Por" => ("42", "Composts Fumiers de porcins, de litières accumulées"),
            "F_Bov_CSBat" => ("1", "Fumier Bovins, très compact (litières accumulées)"),
            "L_Veaux" => ("26", "Lisier Veaux"),
            "C_LP_pail" => ("44", "Composts Lisiers de porcins + pailles"),
            "F_Lap" => ("13", "Fumier Lapins"),
            "Vin_dil" => ("58", "Vinasses diluées"),
            "E_fecu" => ("65", "Effluents de féculerie (eaux)"),
            "E_suc" => ("64", "Effluents de sucrerie (eaux)"),
            "B_papet" => ("60", "Boues de papeteries"),
            "F_Champ" => ("67", "Fumier de champignonnière"),
            "B_urb_liq" => ("49", "Boues urbaines liquides"),
            "Fiente_Vol" => ("35", "Fientes Poules pondeuses, fientes humides (25%MS)"),
            "F_Bov_C2m" => ("1", "Fumier Bovins, très compact (litières accumulées)"),
            "P_Bov" => ("39", "Purins Bovins, dilués"),
            "F_Vol" => ("14", "Fumier Poulets de chair, à la sortie du bâtiment"),
            "B_Desen" => ("61", "Boues de désencrage"),
            "C_E_Bov" => ("41", "Composts Fumiers de bovins"),
            "Far_Viande" => ("70", "Farines de viande"),
            "F_Veaux" => ("5", "Fumier Veaux"),
            "F_Cap" => ("11", "Fumier Caprins"),
            "C_fv_dv" => ("56", "Compost de déchets verts (30%) et d'effluent de volailles (70%) (Biofumus Base, Greenland, Orgapig, Sugar K+, Solhumus ...)"),
            "C_LP_DV" => ("91", "Composts de lisiers de porcs + déchets vert"),
            "F_Porcelet_pail" => ("10", "Fumier Porcelets, à base de paille"),
            "B_Lait" => ("62", "Boues de laiterie et fromagerie"),
            "F_Chev" => ("12", "Fumier Chevaux à base de paille"),
            "B_urb_pat" => ("50", "Boues- urbaines pâteuses (18-22% MS)"),
            "Vin_conc" => ("57", "Vinasses concentrées (60%MS)"),
            "C_urb" => ("54", "Composts urbains"),
            "B_Malt" => ("63", "Boues de malterie"),
            "Fiente_Vol_sec" => ("37", "Fientes Poules pondeuses, fientes séchées (80%MS)"),
            "F_Bov_C" => ("3", "Fumier Bovins, compact, d’étable entravée"),
            "Lombri" => ("69", "Lombricompost"),
            "B_urb_sech" => ("52", "Boues urbaines sèches (90-95% MS)"),
            "B_urb_chaul" => ("51", "Boues urbaines chaulées (25-40% MS)"),
            "B_urb_comp" => ("53", "Boues urbaines compostées"),
            "F_Vol_Humid" => ("15", "Fumier Poulets de chair, après stockage en condition très humide"),
            "Dig_metha_Solid" => ("74", "Digestat fraction solide majorité fumier et/ou lisier de ruminants"),
            "C_dv" => ("55", "Compost de déchets verts (Compost végétal, Carboliane ...)"),
            "L_Bov" => ("22", "Lisier Bovins à l’engrais, système couvert,"),
            "L_Por" => ("28", "Lisier Porcins, mixtes (en fosse extérieure)"),
            "F_Ov" => ("6", "Fumier Ovins"),
            "L_Lap" => ("34", "Lisier Lapins"),
            "F_Por-cop" => ("9", "Fumier Porcs, sur copeaux"),
            "Ec_suc" => ("59", "Ecumes de sucrerie surpressées"),
            "L_EBVB" => ("92", "Lixiviats + eaux blanches,vertes et brunes"),
            "L_Can" => ("33", "Lisier Canards (10 à 15 %MS)"),
            "C_E_Vol" => ("48", "Composts Fumiers de volailles"),
            "F_Bov_M" => ("4", "Fumier Bovins, mou, de logette"),
            "F_Poul_Pond" => ("95", "FUMIER Poules pondeuse"),
            "L_Bov_Tdilue" => ("25", "Lisier Bovins, très dilué, système non couvert"),
            "L_Porcelet" => ("29", "Lisier Porcelets"),
            "AlgV_plage" => ("109", "Algues vertes ramassées sur plages"),
            "B_lagunage" => ("108", "Boues de lagunage (C/N>8)"),
            "B_Step" => ("107", "Boues de step ou d'IAA à C/N<2, riche en NH4 liquide"),
            "L_PorGuern_6" => ("97", "COMPOST Lisier de porcs de Guernévez de moins de 6 mois"),
            "L_PorGuern_6_10" => ("98", "COMPOST Lisier de porcs de Guernévez de  6 à 10 mois"),
            "Dig_metha_agricole" => ("112", "Digestats bruts ou fraction liquide autres situations dont majorité végétaux ou urbains"),
            "F_Bov_3" => ("96", "COMPOSTS Fumiers de bovins moins de 3 mois"),
            "Lit_Vol_6" => ("103", "COMPOST Litière de volailles, sciure, de moins de 6 mois"),
            "F_Por_10" => ("101", "COMPOST Fumier de porcs de plus de 10 mois"),
            "L_PorGuern_10" => ("99", "COMPOST Lisier de porcs de Guernévez de plus de 10 mois"),
            "F_Vol_6" => ("83", "COMPOSTS Fumiers de volailles, moins de 6 mois"),
            "Lit_Vol_6_10" => ("104", "COMPOST Litière de volailles, sciure, de 6 à 10 mois"),
            "Lit_Vol_10" => ("105", "COMPOST Litière de volailles, sciure, de plus de 10 mois"),
            "B_DV_4_10" => ("110", "COMPOST Boues avec déchets verts, de 4 à 10 mois"),
            "B_DV_10" => ("111", "COMPOST Boues avec déchets verts, de plus de 10 mois"),
            "E_Peu_Ch" => ("113", "Effluents peu chargés"),
            "C_LP_DV_10" => ("100", "COMPOST Lisier de porcs + Déchets verts de plus de 10 mois"),
            "F_Dinde" => ("18", "Fumier Dindes, à la sortie du bâtiment"),
            "F_Poul_Chair" => ("14", "Fumier Poulets de chair, à la sortie du bâtiment"),
            "F_Poul_Label" => ("16", "Fumier Poulets label, à la sortie du bâtiment"),
            "F_Pint_Tr_Hum" => ("21", "Fumier Pintades, après stockage en condition très humide"),
            "F_Poul_Pond_4" => ("102", "FUMIER Poules pondeuses après stockage plus de 4 mois"),
            "L_Por_Mixte" => ("28", "Lisier Porcins, mixtes (en fosse extérieure)"),
            "L_Truie_Allait" => ("30", "Lisier Truies allaitantes"),
            "F_Pint" => ("20", "Fumier Pintades, à la sortie du bâtiment"),
            "L_Truie_Gest" => ("31", "Lisier Truies gestantes"),
            "C_FP_Cop_6_10" => ("46", "Composts Fumiers de porcins, à base de copeaux"),
            "C_FP_Sci_6_10" => ("47", "Composts Fumiers de porcins, à base de sciure"),
            "C_FP_Lit_Acc_6_10" => ("42", "Composts Fumiers de porcins, de litières accumulées"),
            "C_FP_Ref_Tami_6_10" => ("45", "Composts Fumier de porcins, de refus de tamisage de lisiers"),
            "C_FP_Lit_Racl_6_10" => ("43", "Composts Fumiers de porcins, de litières raclées"),
            "F_Poul_Pond_25" => ("35", "Fientes Poules pondeuses, fientes humides (25%MS)"),
            "F_Poul_Pond_40" => ("36", "Fientes Poules pondeuses, fientes préséchées sur tapis (40%MS)"),
            "F_Bov_C_Etabl_Entr" => ("3", "Fumier Bovins, compact, d’étable entravée"),
            "F_Bov_C_Pent_Pail" => ("2", "Fumier Bovins, compact, de pente paillée"),
            "F_Por_Lit_Acc_Pail" => ("7", "Fumier Porcins, litières accumulées sur paille"),
            "F_Por_Lit_Racl_Pail" => ("8", "Fumier Porcins, litières raclées  sur paille"),
            "F_Poul_Chair_Humid" => ("15", "Fumier Poulets de chair, après stockage en condition très humide"),
            "F_Dinde_Humid" => ("19", "Fumier Dindes, après stockage en condition très humide"),
            "F_Poul_Label_Humid" => ("17", "Fumier Poulets label, après stockage en condition très humide"),
            "L_Bov_Couv_engrais" => ("22", "Lisier Bovins à l’engrais, système couvert,"),
            "L_Bov_Couv_Dilu" => ("24", "Lisier Bovins, dilués, système couvert"),
            "L_Bov_Couv_Presq_Pur" => ("23", "Lisier Bovins, presque pur, système couvert"),
            "P_Bov_Dilue" => ("39", "Purins Bovins, dilués"),
            "P_Bov_Pur" => ("38", "Purins Bovins, pur"),
            "F_Can_Gav" => ("72", "Fumier de canards"),
            "Dig_Liq_FL_Rum" => ("345", "Digestats bruts ou fraction liquide majorité fumier et/ou lisier de ruminants"),
            "Dig_Sol_L_Non_Rum" => ("346", "Digestats fraction solide majorité lisier de non ruminants"),
            "Dig_Brut_VS" => ("347", "Digestats bruts voie sèche"),
            "Dig_Sol_Urb" => ("348", "Digestats phase solide origine urbaine"),
            "Dig_Met_Sol_Comp" => ("349", "Digestats phase solide compostée autres situations dont majorité végétaux ou urbains"),
            _ => (string.Empty, string.Empty)
        };
        #endregion
    }
}
