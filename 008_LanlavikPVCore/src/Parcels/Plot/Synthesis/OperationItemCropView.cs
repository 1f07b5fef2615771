using Lanlavik.Data;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	public class OperationItemCropView : EntityViewBase<OperationItemCrop>
	{
		private OperationDisplayedDataKind _operationDisplayedDataKind;
        private AmountKind _amountKind;
		private bool _needToUpdateOperationItemKinds;
		private string _amountKindUnit;
        internal const int _maxLenghtForFormatedName = 25;

		#region Initialisation private members & properties : HarvestYearId, PlotSynthesisModule

		private OperationItemHarvestYearView OperationItemHarvestYearView
		{
			get
			{
				return (OperationItemHarvestYearView) ParentView;
			}
		}

		public Guid HarvestYearId
		{
			get
			{
				return OperationItemHarvestYearView.HarvestYearId;
			}
		}
		#endregion


		#region Titre de l'onglet Detail (Cout ou Duree)

		[DependOn( "Data" )]
		public string OperationDetailTitle
		{
			get
			{
				string operationDetailTitle = string.Empty;

				if( ( (PlotSynthesisModule) Module ).OperationDisplayedDataKind == OperationDisplayedDataKind.Cost)
				{
                    operationDetailTitle = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationCostDetailTitle");
                }
				else
				{
                    operationDetailTitle = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationDurationDetailTitle");
                }

                operationDetailTitle += "\n" + CropName + " - " + Module.InstanceFor<LookupHarvestYearDataProvider>( LookupHarvestYearDataProvider.ApplicationDescription ).GetEntity( HarvestYearId ).YearId.ToString( CultureInfo.InvariantCulture );

				return operationDetailTitle;
			}
		}

		#endregion

		#region Gestion du cache des items de culture parents

		public IEnumerable<OperationItemKindView> OperationItemKinds
		{
			get
			{
				// gestion du cache
                if( !OperationItemKindsCache.Any() )
				{
                    OperationItemHelper.StackOperationItemKinds( OperationItemKindsCache, OperationItemVarieties );
				}
				else
				{
					UpdateOperationItemKinds();
				}
                return OperationItemKindsCache.OrderBy( oikc => oikc.OperationKindId );
			}
		}
		#endregion

		#region Quantité - Surface - semées
	
		private decimal? _quantity = -1;
        public decimal? Quantity
		{
			get
			{
                if( _quantity == (-1) )
				{
					_quantity = OperationItemVarieties.Sum( oiv => oiv.Quantity );
				}

                return _quantity;
			}
		}

        private decimal? _surface = -1;
        public decimal? Surface
		{
			get
			{
                if( _surface == (-1) )
				{
					_surface = OperationItemVarieties.Sum( oiv => oiv.Surface );
				}

                return _surface;
			}
		}

        public decimal SurfaceN { get; set; }

		#endregion
        
		public string FormatedName
		{
			get
			{
                string croppedName = CropName; 

                if( croppedName.Length > _maxLenghtForFormatedName )
                {
                    croppedName = CropName.Substring( 0, _maxLenghtForFormatedName );
                }

                return String.Format( CultureInfo.CurrentCulture, "  N      N-1     N-2\n{0}", croppedName );
			}
		}

		public decimal Data
		{
			get
			{
                return OperationItemVarieties.Sum( oiv => oiv.Data );
			}
		}

		/// <summary>
		/// Texte à afficher au-dessus de la colonne dans le graphique (Durée ou Coût pour la parcelle)
		/// </summary>
		[DependOn( "Data" )]
		public string DataLabelText
		{
			get
			{
				string labelText = " ";

                if( Data > 0 )
				{
					// Affichage dans le menu Durée
                    if( _operationDisplayedDataKind == OperationDisplayedDataKind.Time)
					{
						labelText = Decimal.Round( Data ).ToString( CultureInfo.CurrentCulture ) + " h";
					}
                        // Affichage dans le menu Coût culture
					else
					{
						labelText = Decimal.Round( Data ).ToString( CultureInfo.CurrentCulture ) + " " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol;
					}
				}
				return labelText;
			}
		}

        public Brush SolidBrushColor
		{
            get{ return OperationItemHelper.LightenColorBrush( Color.Value, 0.4 ); }
		}

        public Brush SolidBrushColorN
		{
            get 
			{ 
				byte[] rgb = BitConverter.GetBytes( Color.Value );
				return new SolidColorBrush( System.Windows.Media.Color.FromArgb( 255, rgb[ 2 ], rgb[ 1 ], rgb[ 0 ] ) );
			}
		}

		#region Affiche le ToolTip de la colonne de la culture dans le graphique

		[DependOn( "Data" )]
		public string ToolTipTextColumn
		{
			get
			{
				if( Data == 0 )
				{
					return null;
				}
				StringBuilder strBuilder = new StringBuilder();
				string cropName = CropName + " - " + Module.InstanceFor<LookupHarvestYearDataProvider>( LookupHarvestYearDataProvider.ApplicationDescription ).GetEntity( HarvestYearId ).YearId.ToString( CultureInfo.InvariantCulture ) + " - " + ( _operationDisplayedDataKind == OperationDisplayedDataKind.Time ? OperationItemHelper.FormatDataToTime( Data ) : Decimal.Round( Data, 2 ).ToString( CultureInfo.CurrentCulture ) + " " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol ) + " " + _amountKindUnit;
				strBuilder.AppendLine( cropName );
				strBuilder.AppendLine();
				//texte de l'affichage dans le graphique des différentes opérations liées à la culture
				int tooltipWidth = 0;

                if( OperationItemKinds.IsNotNullOrEmpty() )
				{
					tooltipWidth = ( OperationItemKinds.Max( oik => oik.FormatedData ) + " " + this._amountKindUnit ).Length + 1;
				}

                string operationGroupingName = string.Empty;

				foreach( OperationItemKindView currOperationItemKind in OperationItemKinds )
				{                
					if( Decimal.Round( currOperationItemKind.Data, 2 ) == 0 )
					{
						continue;
					}

					operationGroupingName = OperationItemHelper.FillWithFigureSpaces( currOperationItemKind.FormatedData + " " + this._amountKindUnit, tooltipWidth ) + "\t" + currOperationItemKind.OperationName;

					strBuilder.AppendLine( operationGroupingName );
				}

                strBuilder.AppendLine();

                string tooltipEndText = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ToolTipEndText");		

                strBuilder.AppendLine( tooltipEndText );
				return strBuilder.ToString();
			}
		}

		#endregion

		/// <summary>
		/// Mettre à jour les données associées à la culture (class OperationItemCrop).
		/// </summary>
		/// <param name="odk">Selection du menu durée ou cout</param>
		/// <param name="ak">critère affiché</param>
		public void UpdateData( OperationDisplayedDataKind odk, AmountKind ak, OperationGroupingKind ogk )
		{
			decimal currDataDivider = -1;					// On prend -1 car les valeurs diviseur peuvent être nulles et on ne sait plus si on divise par 0 ( issue -1 ) ou si le diviseur = 0
            //Test si affichage du Coût culture
			if( ogk == OperationGroupingKind.ByOperation )
			{
				currDataDivider = OperationItemHelper.ComputeDivider( ak, (decimal) Surface, (decimal) Quantity );
			}

			_amountKindUnit = OperationItemHelper.GetAmountKindUnit( ak, ( (PlotSynthesisModule) Module ) );
            //Pour chaque OperationItemVariety on récupère le Measure et on le met à jour (on convertit en durée et en coûts avec le diviseur)
			foreach( OperationItemVarietyView currOperationItemVariety in OperationItemVarieties )
			{
				currOperationItemVariety.UpdateData( odk, ak, ogk, currDataDivider );
			}

			_operationDisplayedDataKind = odk;
            _amountKind = ak;

            _needToUpdateOperationItemKinds = true;

			RaisePropertyChanged( "Data" );
		}

		public void UpdateOperationItemKinds()
		{
            if( !_needToUpdateOperationItemKinds || !OperationItemKindsCache.Any() )
			{
				return;
			}
			_needToUpdateOperationItemKinds = false;
            // Quantité et Surface sont toujours rempli car même en coût culture
			decimal currDataDivider = OperationItemHelper.ComputeDivider( this._amountKind, (decimal) Surface, (decimal) Quantity );
			this._amountKindUnit = OperationItemHelper.GetAmountKindUnit( _amountKind, ( (PlotSynthesisModule) Module ) );
            //Si changement de référence de coûts (/ha <-> /T)
            //plus de division possible
			if( currDataDivider == -1 )
			{
				return;
			}

			// On update le Diviseur de tous les OperationItemKind de la culture
            foreach( OperationItemKindView currOperationItemKind in OperationItemKinds )
			{
				currOperationItemKind.UpdateData( this._operationDisplayedDataKind, currDataDivider, this._amountKindUnit );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Guid CropId
		{
			get
			{
				return GetValue<Guid>( CropIdProperty );
			}
			set
			{
				SetValue<Guid>( CropIdProperty, value );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public string CropName
		{
			get
			{
				return GetValue<string>( CropNameProperty );
			}
			set
			{
				SetValue<string>( CropNameProperty, value );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public int? Color
		{
			get
			{
				return GetValue<int?>( ColorProperty );
			}
			set
			{
				SetValue<int?>( ColorProperty, value );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public ListView<OperationItemVarietyView> OperationItemVarieties
		{
			get
			{
				return GetValue<ListView<OperationItemVarietyView>>( OperationItemVarietiesProperty );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public ListView<OperationItemKindView> OperationItemKindsCache
		{
			get
			{
				return GetValue<ListView<OperationItemKindView>>( OperationItemKindsCacheProperty );
			}
		}

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<OperationItemCrop, OperationItemCropView> OperationItemCropViewInstance = new EntityInstanceProperty<OperationItemCrop, OperationItemCropView>();

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<OperationItemCrop, OperationItemCropView, Guid> CropIdProperty = new EntityValueProperty<OperationItemCrop, OperationItemCropView, Guid>( "CropId" );

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<OperationItemCrop, OperationItemCropView, string> CropNameProperty = new EntityValueProperty<OperationItemCrop, OperationItemCropView, string>( "CropName" );

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<OperationItemCrop, OperationItemCropView, int?> ColorProperty = new EntityValueProperty<OperationItemCrop, OperationItemCropView, int?>( "Color" );

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityListProperty<OperationItemCrop, OperationItemCropView, OperationItemVariety, OperationItemVarietyView> OperationItemVarietiesProperty = new EntityListProperty<OperationItemCrop, OperationItemCropView, OperationItemVariety, OperationItemVarietyView>( "OperationItemVarieties" );

		[GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityListProperty<OperationItemCrop, OperationItemCropView, OperationItemKind, OperationItemKindView> OperationItemKindsCacheProperty = new EntityListProperty<OperationItemCrop, OperationItemCropView, OperationItemKind, OperationItemKindView>( "OperationItemKindsCache" );
	}
}
