using System;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class MapLegendItem
    {
        /// <summary>
        /// Identifiant de l'aspect
        /// </summary>
        public Guid AspectId { get; set; }

        /// <summary>
        /// Valeur de la légende
        /// </summary>
        public string ThemeValue { get; set; }

        /// <summary>
        /// Code de l'îlot en numérique
        /// </summary>
        public int NumericIsletCode
        {
            // Returns 0 when ThemeValue is null, empty or not an integer, so 0 also stands for "no
            // code"; for example "12" gives 12 and "12a" gives 0.
            get
            {
                int res = 0;
                bool resConvert = false;
                if (!string.IsNullOrEmpty(ThemeValue))
                {
                    resConvert = int.TryParse(this.ThemeValue, out res);
                }
                return resConvert ? res : 0;
            }
        }

        /// <summary>
        /// Superficie des objets
        /// </summary>
        public decimal Surface { get; set; }

        /// <summary>
        /// Pourcentage des objets
        /// </summary>
        public decimal Percentage { get; set; }

        /// <summary>
        /// Nombre d'objet ayant la valeur ThemeValue
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Longueur des îlots faisant partie de la valeur du thème
        /// </summary>
        public decimal Length { get; set; }
    }
}
