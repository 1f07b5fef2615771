/*
 * View over a ToxicityDescription whose single stored value, Toxicities, is a flags mask, and
 * every bool property reads or writes one flag of it. Getters test the flag with HasFlag. Setters
 * OR the flag in, or AND it out with its complement. Each setter goes through the Toxicities
 * property, so every change passes through SetValue. Because each setter starts from the current
 * mask, a setter changes only the bits of its own flag and keeps the rest.
 */
using System.Diagnostics.CodeAnalysis;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class ToxicityDescriptionView : EntityViewBase<global::Lanlavik.PV.Common.Supply.ToxicityDescription>
	{
		
		/// <summary>
		/// Static descriptor typed on the ToxicityDescription entity and this view.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView> ToxicityDescriptionViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView>();
		
		/// <summary>
		/// Descriptor for the "Toxicities" value; GetValue and SetValue in the Toxicities property
		/// use it as the key for the whole mask.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView, global::Lanlavik.PV.Common.Supply.Toxicities> ToxicitiesProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView, global::Lanlavik.PV.Common.Supply.Toxicities>("Toxicities");
		
		/// <summary>
		/// True when the ExplosifSGH flag is set; setting it changes only that flag's bits, so
		/// ExplosifCLP is left as it was.
		/// </summary>
		public bool IsExplosive
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifSGH);
			}
			set
			{
				// Example: from a mask of Toxique|Irritant, true gives
				// Toxique|Irritant|ExplosifSGH, and a later false removes only ExplosifSGH again.
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifSGH;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifSGH;
				}
			}
		}

		/// <summary>
		/// Maps to the Comburant flag; ComburantCLP is driven separately by IsOxidingCLP.
		/// </summary>
		public bool IsOxiding
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.Comburant);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.Comburant;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.Comburant;
				}
			}
		}

		/// <summary>
		/// Reads and writes the ExtremementInflammable flag only.
		/// </summary>
		public bool IsExtremelyFlammable
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.ExtremementInflammable);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.ExtremementInflammable;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.ExtremementInflammable;
				}
			}
		}

		/// <summary>
		/// Setting false clears FacilementInflammable and keeps whatever else is in the mask.
		/// </summary>
		public bool IsHighlyFlammable
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.FacilementInflammable);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.FacilementInflammable;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.FacilementInflammable;
				}
			}
		}

		/// <summary>
		/// The setter changes only the TresToxique bits of the mask.
		/// </summary>
		public bool IsVeryToxic
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.TresToxique);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.TresToxique;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.TresToxique;
				}
			}
		}

		/// <summary>
		/// Setting true when Toxique is already present leaves the mask equal, since OR with a flag
		/// already set adds nothing.
		/// </summary>
		public bool IsToxic
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.Toxique);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.Toxique;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.Toxique;
				}
			}
		}

		/// <summary>
		/// Nocif flag; clearing it when it is absent also leaves the mask unchanged, because AND
		/// with the complement only zeros that flag's bits.
		/// </summary>
		public bool IsHarmful
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.Nocif);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.Nocif;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.Nocif;
				}
			}
		}

		/// <summary>
		/// Corrosif flag; CorrosifCLP is handled by IsCorrosiveCLP further down.
		/// </summary>
		public bool IsCorrosive
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.Corrosif);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.Corrosif;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.Corrosif;
				}
			}
		}

		/// <summary>
		/// Irritant flag; IrritantCLP has its own property, IsIrritantCLP.
		/// </summary>
		public bool IsIrritant
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.Irritant);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.Irritant;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.Irritant;
				}
			}
		}

		/// <summary>
		/// DangereuxPourEnv flag; the CLP aquatic-environment flag has a separate property at the
		/// end.
		/// </summary>
		public bool IsDangerousForEnvironment
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.DangereuxPourEnv);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.DangereuxPourEnv;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.DangereuxPourEnv;
				}
			}
		}

		/// <summary>
		/// First of the CLP-named properties, each mapped to its own flag in the same mask.
		/// </summary>
		public bool IsExplosiveCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.ExplosifCLP;
				}
			}
		}

		/// <summary>
		/// InflammableCLP flag; the getter reads Toxicities afresh on every call, so it reflects
		/// changes made through any other property.
		/// </summary>
		public bool IsFlammableCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.InflammableCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.InflammableCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.InflammableCLP;
				}
			}
		}

		/// <summary>
		/// ComburantCLP flag, set and cleared with the same OR and AND-NOT pattern.
		/// </summary>
		public bool IsOxidingCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.ComburantCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.ComburantCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.ComburantCLP;
				}
			}
		}

		/// <summary>
		/// GazCLP flag; each setter call writes the whole mask back through SetValue, even when the
		/// flag was already in the requested state.
		/// </summary>
		public bool IsGasCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.GazCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.GazCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.GazCLP;
				}
			}
		}

		/// <summary>
		/// CorrosifCLP flag, kept apart from the Corrosif flag read by IsCorrosive.
		/// </summary>
		public bool IsCorrosiveCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.CorrosifCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.CorrosifCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.CorrosifCLP;
				}
			}
		}

		/// <summary>
		/// ToxicCLP flag, independent of the Toxique flag behind IsToxic.
		/// </summary>
		public bool IsToxicCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.ToxicCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.ToxicCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.ToxicCLP;
				}
			}
		}

		/// <summary>
		/// IrritantCLP flag, toggled without touching Irritant.
		/// </summary>
		public bool IsIrritantCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.IrritantCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.IrritantCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.IrritantCLP;
				}
			}
		}

		/// <summary>
		/// SantePayCLP flag, read and written like the other CLP properties.
		/// </summary>
		public bool IsHealthHazardCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.SantePayCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.SantePayCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.SantePayCLP;
				}
			}
		}

		/// <summary>
		/// MilAquatiqueCLP flag, the last of the flag properties, all of which read and write
		/// through Toxicities below.
		/// </summary>
		public bool IsAquaticEnvironmentHazardCLP
		{
			get
			{
				return this.Toxicities.HasFlag(global::Lanlavik.PV.Common.Supply.Toxicities.MilAquatiqueCLP);
			}
			set
			{
				if (value)
				{
					Toxicities |= global::Lanlavik.PV.Common.Supply.Toxicities.MilAquatiqueCLP;
				}
				else
				{
					Toxicities &= ~global::Lanlavik.PV.Common.Supply.Toxicities.MilAquatiqueCLP;
				}
			}
		}


		/// <summary>
		///  Pictogramme / Lien evidence
		/// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.PV.Common.Supply.Toxicities Toxicities
        {
		    // Reads the mask from the view's value store via ToxicitiesProperty, and every bool
		    // getter above depends on it.
		    get
			{
				return GetValue(ToxicitiesProperty);
			}
			set
			{
				// Stores the whole mask at once; the bool setters call this with the updated
				// value.
				SetValue(ToxicitiesProperty, value);
			}
		}	
    }
}
