namespace Lanlavik.PV.Core.List.Target
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Sync;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Services concernant les fonctions communes aux cibles.
    /// </summary>
    public static class TargetHelperService
    {
        #region Public Methods

        /// <summary>
        /// Retourne la cible coorespondant à la cible saisie dans le logiciel.
        /// </summary>
        /// <param name="targetToRecognized">Cible recherchée dans la base de la matrice.</param>
        /// <param name="recognizedTargets">Cibles connues.</param>
        /// <param name="targetFilter">Filtre de recherche des cibles.</param>
        /// <param name="businessResult">Résultat métier.</param>
        /// <returns>La cible recherchée.</returns>
        public static Target GetRecognizedTarget(Target targetToRecognized, TargetCollection recognizedTargets, TargetFilter targetFilter, BusinessResult businessResult)
        {
            // recognizedTargets may be null or empty; only the target and the filter are required.
            ParameterHelper.CheckNullParameter(targetToRecognized, "targetToRecognized");
            ParameterHelper.CheckNullParameter(targetFilter, "targetFilter");

            Target targetRecognized = null;
            TargetDalService service = new TargetDalService();

            // A null result is replaced locally, so errors from the load below are then kept only
            // in that instance.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // on regarde si la cible est connue.
            if (recognizedTargets != null && recognizedTargets.Count > 0)
            {
                // The first known target whose Name and NationalId both equal the searched ones is
                // taken; the string comparison is ordinal and case-sensitive.
                targetRecognized = recognizedTargets.Find(item =>
                                                              {
                                                                  if (item.Name == targetToRecognized.Name &&
                                                                      item.NationalId == targetToRecognized.NationalId)
                                                                  {
                                                                      return true;
                                                                  }

                                                                  return false;
                                                              });
            }

            // When no known target matches, the first target returned by the filter is used. That
            // load uses targetFilter only, not the searched target's fields.
            if (targetRecognized == null)
            {
                // on tente de récupérer la cible dans la base de la matrice.
                TargetCollection loadedTargets = service.LoadTargets(targetFilter, businessResult);
                if (loadedTargets != null && loadedTargets.Count > 0)
                {
                    targetRecognized = loadedTargets[0];
                }
            }

            // Returns null when neither the known targets nor the load produced a match.
            return targetRecognized;
        }

        #endregion
    }
}
