/*
 * Validates a referential's three version strings in steps: presence, then a three-part dotted
 * format, then whether the application max and min versions pass CommonRule.CompareVersions. Each
 * check adds Error violations on the referential's entry in the caller's BusinessResult instead of
 * returning one, so several checks accumulate into a single result. CheckReferentialVersions calls
 * Split on each string, so a null version throws there rather than being reported.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Referential;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Referential
{
    public class ReferentialRule
    {
        /// <summary>
        /// Contrôle des données obligatoire.
        /// </summary>
        public void CheckRequiredFields( Lanlavik.PV.Common.Referential.Referential referential, BusinessResult businessResult )
        {
            // Both arguments must be non-null; violations go into the result that is passed in,
            // not into a new one.
            ParameterHelper.CheckNullParameter( referential, "referential" );
            ParameterHelper.CheckNullParameter( businessResult, "businessResult" );

            if( string.IsNullOrEmpty( referential.ApplicationMinVersion ) )
            {
                // Violations are keyed by the property name written as a literal string, so
                // renaming a property means updating these keys as well.
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMinVersion"].Violations.Add( BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Referential.Message.EmptyVersionError" );
            }

            if( string.IsNullOrEmpty( referential.ApplicationMaxVersion ) )
            {
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMaxVersion"].Violations.Add( BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Referential.Message.EmptyVersionError" );
            }

            if( string.IsNullOrEmpty( referential.ReferentialVersion ) )
            {
                businessResult.EntitiesRef[referential].PropertiesRef["ReferentialVersion"].Violations.Add( BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Referential.Message.EmptyVersionError" );
            }
        }


        /// <summary>
        /// Format des données (nombre de colonne,...)
        /// </summary>
        public void CheckReferentialVersions( Lanlavik.PV.Common.Referential.Referential referential, BusinessResult businessResult )
        {
            ParameterHelper.CheckNullParameter( referential, "referential" );
            ParameterHelper.CheckNullParameter( businessResult, "businessResult" );

            string[] items = null;

            // Example: "1.2.3" passes; "1.2" gives two parts and "1..3" has an empty part, so both
            // get a Consistency error. "a.b.c" also passes, because parts are not checked as
            // numbers.
            items = referential.ApplicationMinVersion.Split( '.' );
            if( items.Count() != 3 || items.Any( item => string.IsNullOrEmpty( item ) ) )
            {
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMinVersion"].Violations.Add( BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Referential.Message.FormatVersionError" );
            }

            items = referential.ApplicationMaxVersion.Split( '.' );
            if( items.Count() != 3 || items.Any( item => string.IsNullOrEmpty( item ) ) )
            {
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMaxVersion"].Violations.Add( BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Referential.Message.FormatVersionError" );
            }

            items = referential.ReferentialVersion.Split( '.' );
            if( items.Count() != 3 || items.Any( item => string.IsNullOrEmpty( item ) ) )
            {
                businessResult.EntitiesRef[referential].PropertiesRef["ReferentialVersion"].Violations.Add( BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Referential.Message.FormatVersionError" );
            }
        }

        /// <summary>
        /// Controle des données (cohérence des versions)
        /// </summary>
        public void CompareReferentialVerions( Lanlavik.PV.Common.Referential.Referential referential, BusinessResult businessResult )
        {
            ParameterHelper.CheckNullParameter( referential, "referential" );
            ParameterHelper.CheckNullParameter( businessResult, "businessResult" );

            CommonRule rule = new CommonRule();
            // CompareVersions gets the max version first and the min version second, and a false
            // result is recorded with BusinessErrorKinds.Empty as the kind.
            if( !rule.CompareVersions( referential.ApplicationMaxVersion, referential.ApplicationMinVersion ) )
            {
                // Les 2 propriétés n'étant pas des propriétées qui doivent figurer sur l'écran on
                // ajoute l'erreur sur chacune d'elles
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMinVersion"].Violations.Add( BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Referential.Message.ConsistencyVersionError" );
                businessResult.EntitiesRef[referential].PropertiesRef["ApplicationMaxVersion"].Violations.Add( BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Referential.Message.ConsistencyVersionError" );
            }
        }
    }
}
