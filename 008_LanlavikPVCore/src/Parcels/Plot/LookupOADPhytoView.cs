using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Synchyptography_client;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Vue associée à l&#39;entité métier LookupOADPhyto.
	/// Cette classe de passerelle, propose au code métier comme à l&#39;interface graphique, un accès bidirectionnel typé aux valeurs.
	/// </summary>
	/// <seealso cref="LookupOADPhyto"/>
	public class LookupOADPhytoView : EntityViewBase<LookupOADPhyto>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<LookupOADPhyto, LookupOADPhytoView> LookupOADPhytoViewInstance = new EntityInstanceProperty<LookupOADPhyto, LookupOADPhytoView>();

		#region Propriétés de liaison
		/// <summary>
		/// Obtient ou définit la valeur de l&#39;identifiant de l&#39;OAD pour ce produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, int?> IdProperty = new EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, int?>("Id");

		/// <summary>
		/// Obtient ou définit la valeur du nom d&#39;affichage du produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, string> NameProperty = new EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, string>("Name");

		/// <summary>
		/// Obtient ou définit la valeur de la catégorie du produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, OADPhytoCategory> OADPhytoCategoryProperty = new EntityValueProperty<LookupOADPhyto, LookupOADPhytoView, OADPhytoCategory>("OADPhytoCategory");

		#endregion

		#region Propriétés publiques

		/// <summary>
		/// Obtient ou définit la valeur de l&#39;identifiant de l&#39;OAD pour ce produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>
		/// Obtient ou définit la valeur du nom d&#39;affichage du produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get { return GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		/// <summary>
		/// Obtient ou définit la valeur de la catégorie du produit phyto.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OADPhytoCategory OADPhytoCategory
		{
			get { return GetValue(OADPhytoCategoryProperty); }
			set { SetValue(OADPhytoCategoryProperty, value); }
		}


		/// <summary>
		/// Gets the ToolTip for the lookup's link command.
		/// </summary>
		public string ToolTip
		{
			get
			{
				// On met en avant le produit car c'est le produit sélectionné qui est exploité
				var name = this.Name;
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ClickToOADResult", name);
			}
		}

		#endregion

		#region les commandes
		/// <summary>
		/// Commande permettant la liaison vers la fonctionnalité PAC - Visualisation des résultats du projet de plan stratégique OAD
		/// </summary>
		public ViewCommand LinkCommand => GetValue(LinkCommandProperty);

		/// <summary>
		/// Commande permettant la liaison vers la fonctionnalité PAC - Visualisation des résultats du projet de plan stratégique OAD
		/// </summary>
		public static readonly ViewCommandProperty<LookupOADPhytoView> LinkCommandProperty = new ViewCommandProperty<LookupOADPhytoView>("LinkCommand", LinkCommandProperty_Execute, LinkCommandProperty_CanExecute);

		private static void LinkCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<LookupOADPhytoView> e)
		{
			e.CanExecute = e.EntityView.LinkCommandCanExecute();
		}

		private bool LinkCommandCanExecute()
		{
			// on récupère l'id de l'exploitation à partir du filtre pour faire une recherche ciblée
			var exploitationId = ((LookupOADPhytoModule)(Module as LookupOADPhytoModule)).Params.Entity.FarmId;
			var farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(exploitationId);

			if (farm == null)
			{
				return false;
			}

			var zeroActionIndictor = this.Id.Value == 5; // Identifiant pour les produits à zéro action indicateur
			return !zeroActionIndictor && farm.OADPhytoUrls.Exists(item => (int)item.Kind == this.Id.Value);
		}

		private static void LinkCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupOADPhytoView> e)
		{
			e.EntityView.LinkCommandExecute();
		}

		private void LinkCommandExecute()
		{
			// Ouvrir l'url donnée dans le navigateur internet
			var exploitationId = ((LookupOADPhytoModule)(Module as LookupOADPhytoModule)).Params.Entity.FarmId;
			var farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(exploitationId);
			OpenOADUrl(farm, (OADPhytoKind)(this.Id.Value));
		}

		internal static BusinessResult<string> GetOADUrl(LookupFarm farm, OADPhytoKind oadPhytoKind, IInputOADPhytoValidatingService iInputOADPhytoValidatingService)
		{
			var businessResult = new BusinessResult<string>() { Value = string.Empty };
			// URL déjà constituée dans l'espace client : à simplement l'ouvrir 
			OADPhytoKindFarm oadPhytoKindFarm = farm.OADPhytoUrls.FirstOrDefault(item => item.Kind == oadPhytoKind);
			if (oadPhytoKindFarm == null)
			{
				return businessResult;
			}
			var url = oadPhytoKindFarm.Url;

			if (oadPhytoKind == OADPhytoKind.Avisio)
			{
				if (InternetConnection.CheckInternetConnection(true))
				{
					if (PVContextManager.AuthenticatedUser.Email.IsEmpty())
					{
						DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.OAD.Message.AvisioMailEmptyMessage"), System.Windows.MessageBoxButton.OK);
						return businessResult;
					}
					// Besoin de récupérer National IDentification Prescriber pour la construction de l'url
					var result = iInputOADPhytoValidatingService.GetNationalIdentificationPrescriber(farm.Id, PVContextManager.DefaultFilterSettings.HarvestYearId, oadPhytoKind);
					businessResult.Merge(result);

					if (!result.IsSuccess || result.Value.IsNullOrEmpty())
					{
						return businessResult;
					}

					var securityKeyEncrypter = new SecurityKeyEncrypter()
					{
						CallerIdentifier = result.Value,
						UserID = PVContextManager.AuthenticatedUser.Email
					};
					var key = securityKeyEncrypter.GetSecurityKey();
					key = key.Replace("=", "%3D");
					url = oadPhytoKindFarm.Url.Replace("$", key);
				}
			}
			businessResult.Value = url;
			return businessResult;
		}
		public static BusinessResult OpenOADUrl(LookupFarm farm, OADPhytoKind oadPhytoKind)
		{

			var businessResult = GetOADUrl(farm, oadPhytoKind, ServiceProviderHelper<IInputOADPhytoValidatingService>.Instance);
			if (businessResult.IsSuccess && !string.IsNullOrEmpty(businessResult.Value))
			{ 
				// Ouvrir un nouvel onglet sur le navigateur internet
				Process.Start(businessResult.Value);
			}
			return businessResult;
		}
		#endregion
	}
}
