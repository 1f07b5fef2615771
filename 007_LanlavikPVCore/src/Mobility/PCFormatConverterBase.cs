using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using System.Globalization;
using System.Reflection;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Convertisseur du format de sauvegarde
    /// </summary>
    public abstract class PCFormatConverterBase
    {
        /// <summary>
        /// Version du format de sauvegarde
        /// </summary>
        private Version _pcFormatVersion;

        /// <summary>
        /// Contructeur
        /// </summary>
        /// <exception cref="Exception">Attribut PCFormatVersion non spécifiée</exception>
        public PCFormatConverterBase()
        {
            // The version comes from the class attribute; a concrete converter without
            // [PCFormatVersion] fails at construction.
            var attr = Attribute.GetCustomAttribute(GetType(), typeof(PCFormatVersionAttribute), true) as PCFormatVersionAttribute;
            if (attr == null)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Attribut PCFormatVersion non spécifiée sur {0}", GetType()));
            }

            _pcFormatVersion = attr.Value;
        }

        /// <summary>
        /// Renvoie la version précédente du format de conversion
        /// </summary>
        public abstract PCFormatConverterBase PreviousConverter { get; }

        /// <summary>
        /// Details sur les concepts synchronisés s'il y en a
        /// </summary>
        public virtual List<SyncConcept> SyncConcepts
        {
            get { return new List<SyncConcept>(); }
        }

        /// <summary>
        /// Version du format de sauvegarde
        /// </summary>
        public Version PCFormatVersion
        {
            get
            {
                return _pcFormatVersion;
            }
        }

        /// <summary>
        /// Version du format de sauvegarde dans lequel cette classe peut convertir 
        /// </summary>
        public virtual Version PreviousPCFormatVersion
        {
            get
            {
                if (PreviousConverter != null)
                {
                    return PreviousConverter.PCFormatVersion;
                }
                else
                {
                    // With no previous converter, this returns a default Version, which compares
                    // lower than any version string that Version can parse.
                    return new Version();
                }
            }
        }

        /// <summary>
        /// Converti les données du format précédent vers le format actuel
        /// </summary>
        /// <param name="data">données à converti</param>
        /// <param name="parameters">paramètres spécifiques</param>
        /// <returns>les données converties</returns>
        protected abstract BusinessResult<string> ConvertFromPreviousVersion(string data, object parameters);

        /// <summary>
        /// Détermine si la version des données est convertible avec ce convertiseur
        /// </summary>
        /// <param name="version">Version des données à converti</param>
        /// <returns>resultat</returns>
        internal virtual BusinessResult<CanConvertPCFormatResult> CanConvert(string version)
        {
            ParameterHelper.CheckNullParameter(version, "version");

            BusinessResult<CanConvertPCFormatResult> result = new BusinessResult<CanConvertPCFormatResult>();
            result.Value = CanConvertPCFormatResult.NoConvert; // Initialisation à : Ne pas converti

            // Throws when the string is not a valid version, for example "3.x".
            var v = new Version(version);

            // Same version: no conversion is needed and the data is returned unchanged, with
            // result None.
            if (v.CompareTo(this.PCFormatVersion) != 0) // Si c'est la même version -> on ne converti pas
            {
                // Newer than the previous version but not equal to this one, for example 3.15
                // against a 3.20 converter, gives NoConvert.
                switch (v.CompareTo(this.PreviousPCFormatVersion))
                {
                    // Si c'est une version ultérieur -> on ne converti pas
                    case 1:
                        break;

                    // Si c'est la version précédent -> on peut convertir
                    case 0:
                        result.Value = CanConvertPCFormatResult.Convert;
                        break;

                    // Si c'est une version antérieure au précédent -> on teste avec le convertisseur précédent
                    case -1:
                        if (PreviousConverter != null)
                        {
                            // The request goes down the chain; for example 3.10 data given to the
                            // 5.10 converter reaches the 4.00 converter, which returns Convert.
                            result = PreviousConverter.CanConvert(version);
                        }

                        break;
                }
            }
            else  // Si même version, on sort le flags correspondant
            {
                result.Value = CanConvertPCFormatResult.None;
            }

            return result;
        }

        /// <summary>
        /// Essaye de convertir les données spécifiées en utilisant la version correspondant
        /// </summary>
        /// <param name="version">version des données à converti</param>
        /// <param name="data">données à converti</param>
        /// <param name="parameters">paramètres spécifiques</param>
        /// <param name="isConverted">true si les données ont été réellement converti</param>
        /// <returns>résultat</returns>
        /// <exception cref="ArgumentNullException">version est null</exception>
        public BusinessResult<string> TryConvert(string version, string data, object parameters, out bool isConverted)
        {
            ParameterHelper.CheckNullParameter(version, "version");

            BusinessResult<string> result = new BusinessResult<string>();

            isConverted = false;

            BusinessResult<CanConvertPCFormatResult> r = this.CanConvert(version);
            // Failures from CanConvert are merged in, so the switch runs only when the check
            // succeeded.
            result.Merge(r);

            if (result.IsSuccess)
            {
                switch (r.Value)
                {
                    case CanConvertPCFormatResult.Convert:
                        result = this.Convert(version, data, parameters);
                        if (result.IsSuccess)
                        {
                            isConverted = true;
                        }

                        break;

                    case CanConvertPCFormatResult.NoConvert:
                        // Unsupported versions give a null Value with success, not an error;
                        // callers must check for null.
                        result.Value = null;
                        break;

                    case CanConvertPCFormatResult.None:
                        result.Value = data;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Essaye de convertir les données spécifiées en utilisant la version correspondant
        /// </summary>
        /// <param name="version">version des données à converti</param>
        /// <param name="data">données à converti</param>
        /// <param name="parameters">paramètres spécifiques</param>
        /// <returns>résultat</returns>
        /// <exception cref="ArgumentNullException">version est null</exception>
        private BusinessResult<string> Convert(string version, string data, object parameters)
        {
            ParameterHelper.CheckNullParameter(version, "version");

            BusinessResult<string> result = new BusinessResult<string>();

            BusinessResult<string> r = new BusinessResult<string>();
            r.Value = data;

            Version v = new Version(version);

            switch (v.CompareTo(this.PreviousPCFormatVersion))
            {
                // version inférieur à la version convertissable
                case -1:
                    // Older data is first brought up to the previous version through the chain,
                    // and then converted one step up below. CanConvert rules out the case where
                    // PreviousConverter is null here.
                    r = this.PreviousConverter.Convert(version, r.Value, parameters);
                    result.Merge(r);
                    break;

                // version identiques
                case 0:
                    break;

                // version plus récente
                case 1:
                    break;
            }

            // The last step runs only when every earlier step in the chain succeeded.
            if (result.IsSuccess)
            {
                // Le résultat précedent est bon -> On converti vers le format actuel
                r = this.ConvertFromPreviousVersion(r.Value, parameters);
                result.Merge(r);

                if (result.IsSuccess)
                {
                    result.Value = r.Value;
                }
            }

            return result;
        }
    }
}
