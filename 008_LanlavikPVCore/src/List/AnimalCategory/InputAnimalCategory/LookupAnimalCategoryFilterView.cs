/*
 * Holds one set of animal category kind flags and exposes it both whole, through
 * AnimalCategoryKinds, and as one 0/1 short per kind for a lookup filter. Every per-kind property
 * reads the shared flags through the AnimalCategoryKindsProperty descriptor and masks its own bit.
 * Writes clear or set only that bit and store the whole value back, so the other kinds are kept
 * and toggles can be applied in any order. A per-kind setter ignores any short other than 0 or 1.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory
{
    /// <summary>
    /// Vue de LookupAnimalCategoryFilter.
    /// Filtre de lookup des catégories d'animaux.
    /// </summary>
    public class LookupAnimalCategoryFilterView : LookupReferentialFilterBaseView<LookupAnimalCategoryFilter, System.Guid>
    {
        #region Instances de la classe
        
        /// <summary>
        /// LookupAnimalCategoryFilterView instance definition
        /// </summary>
        public static readonly EntityInstanceProperty<LookupAnimalCategoryFilter, LookupAnimalCategoryFilterView> LookupAnimalCategoryFilterViewInstance = new EntityInstanceProperty<LookupAnimalCategoryFilter, LookupAnimalCategoryFilterView>();

        /// <summary>
        /// AnimalCategoryKinds property definition
        /// </summary>
        public static readonly EntityValueProperty<LookupAnimalCategoryFilter, LookupAnimalCategoryFilterView, AnimalCategoryKinds> AnimalCategoryKindsProperty = new EntityValueProperty<LookupAnimalCategoryFilter, LookupAnimalCategoryFilterView, AnimalCategoryKinds>("AnimalCategoryKinds");
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur par défaut de la classe <see cref="LookupAnimalCategoryFilterView"/>.
        /// </summary>
        public LookupAnimalCategoryFilterView()
        {
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// AnimalCategoryKinds property
        /// </summary>
        public AnimalCategoryKinds AnimalCategoryKinds
        {
            // The flags live behind the property descriptor rather than a field, so this property
            // and all eight per-kind shorts below always read the same stored value.
            get { return GetValue<AnimalCategoryKinds>(AnimalCategoryKindsProperty); }
            // Each per-kind setter ends up here, storing a complete flags value that it computed
            // from the current one.
            set { SetValue<AnimalCategoryKinds>(AnimalCategoryKindsProperty, value); }
        }

        /// <summary>
        /// Filtre de type d'animaux : Bovin
        /// </summary>
        public short IsCattle
        {
            // Masks the flags and compares the result with the full Cattle value, so it returns 1
            // only when every bit of Cattle is set. For example, Cattle|Goat masks to Cattle and
            // gives 1, while Goat alone masks to zero and gives 0.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Cattle) == AnimalCategoryKinds.Cattle ? (short)1 : (short)0; }
            // The setter reads the current flags, changes one bit and writes the whole value back,
            // so a concurrent change to another kind between the read and the write would be
            // overwritten.
            set
            {
                // AND with the complement removes only the Cattle bit and keeps every other
                // selected kind.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Cattle;
                // OR adds the bit, and nothing changes if it is already set. A value such as 2 or
                // -1 matches neither test and leaves the flags as they were.
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Cattle;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Ovin
        /// </summary>
        public short IsOvine
        {
            // Uses the same full-mask test as IsCattle, applied to the Ovine bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Ovine) == AnimalCategoryKinds.Ovine ? (short)1 : (short)0; }
            set
            {
                // Clears only the Ovine bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Ovine;
                // Sets the Ovine bit. Any value other than 0 or 1 is ignored.
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Ovine;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Caprin
        /// </summary>
        public short IsGoat
        {
            // Uses the same full-mask test, applied to the Goat bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Goat) == AnimalCategoryKinds.Goat ? (short)1 : (short)0; }
            set
            {
                // Clears only the Goat bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Goat;
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Goat;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Porcin
        /// </summary>
        public short IsPorcine
        {
            // Uses the same full-mask test, applied to the Porcine bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Porcine) == AnimalCategoryKinds.Porcine ? (short)1 : (short)0; }
            set
            {
                // Clears only the Porcine bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Porcine;
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Porcine;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Equin
        /// </summary>
        public short IsEquine
        {
            // Uses the same full-mask test, applied to the Equine bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Equine) == AnimalCategoryKinds.Equine ? (short)1 : (short)0; }
            set
            {
                // Clears only the Equine bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Equine;
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Equine;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Volaille
        /// </summary>
        public short IsPoultry
        {
            // Uses the same full-mask test, applied to the Poultry bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Poultry) == AnimalCategoryKinds.Poultry ? (short)1 : (short)0; }
            set
            {
                // Clears only the Poultry bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Poultry;
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Poultry;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Lapin
        /// </summary>
        public short IsRabbit
        {
            // Uses the same full-mask test, applied to the Rabbit bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Rabbit) == AnimalCategoryKinds.Rabbit ? (short)1 : (short)0; }
            set
            {
                // Clears only the Rabbit bit.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Rabbit;
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Rabbit;
            }
        }

        /// <summary>
        /// Filtre de type d'animaux : Autre
        /// </summary>
        public short IsOther
        {
            // Uses the same full-mask test, applied to the Other bit.
            get { return (AnimalCategoryKinds & AnimalCategoryKinds.Other) == AnimalCategoryKinds.Other ? (short)1 : (short)0; }
            set
            {
                // Clears only the Other bit, so the remaining kinds stay selected.
                if (value == 0)
                    AnimalCategoryKinds = AnimalCategoryKinds & ~AnimalCategoryKinds.Other;
                // Sets the Other bit. Like the other setters, it ignores values other than 0 and
                // 1.
                if (value == 1)
                    AnimalCategoryKinds = AnimalCategoryKinds | AnimalCategoryKinds.Other;
            }
        }
        #endregion
    }
}
