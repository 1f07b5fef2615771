/*
 * Load-style tests create islets for the current user in two ways: through the input islet module
 * and its save manager, and by calling the islet service directly. TestInitialize loads the
 * default filter settings through a settings module and stores them in PVContextManager; it also
 * copies the domain, user and password into the service provider's client context. Each test
 * copies those shared settings and then loops _isletNumber times, pausing with _thinkTime before
 * field assignments. In each pass it fills the islet's id, name, code, farm, zero surfaces,
 * harvest year, comment and city, then saves. The city comes from the farm's postal address when
 * the settings name exactly one farm, and exceptions make a test inconclusive rather than failed.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.UnitTest.Third.Farm;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.UnitTest.Parcels.Islet
{
	/// <summary>
	/// Classe d'implémentation des tests sur les îlots
	/// </summary>
	[TestClass]
	public class InputIsletModuleTest : UnitTestPVBase
	{
		#region Attributes

		/// <summary>
		/// Value passed to UILoadTestHelper.ApplyThinkTime before each field assignment, to pace
		/// the simulated user.
		/// </summary>
		private int _thinkTime = 500;
		/// <summary>
		/// Number of islets each test creates; each one is saved on its own loop pass.
		/// </summary>
		private int _isletNumber = 5;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Constructeur de la classe de test sur les îlots
		/// </summary>
		public InputIsletModuleTest()
		{
			// Turns off LoadTestHelper trace mode when the class is constructed, before any test
			// initialization.
			LoadTestHelper.UseTraceMode = false;
		}

		#region Initialize and Terminate test
		/// <summary>
		/// Initialise le test en cours d'execution
		/// </summary>
		public override void TestInitialize()
		{
			UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : TestInitialize ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

			InputDefaultFilterSettingsModule inputfrmlst = null;
			// The settings module is built with null, loaded, and its errors are checked on both
			// the module and its current item before the entity is published.
			inputfrmlst = new InputDefaultFilterSettingsModule(null);
			inputfrmlst.LoadData();
			UILoadTestHelper.AnalyzeErrors(inputfrmlst);
			UILoadTestHelper.AnalyzeErrors(inputfrmlst.CurrentItem);
			// The tests copy these shared settings into their own filter settings, so this must
			// run before they do.
			PVContextManager.DefaultFilterSettings = inputfrmlst.CurrentEntity;

			// A fresh context is filled from ClientContext.Current and copied into the service
			// provider, so direct service calls run with these credentials.
			ClientContext context = new ClientContext();
			context.DomainId = ClientContext.Current.DomainId;
			context.UserId = ClientContext.Current.UserId;
			context.Password = ClientContext.Current.Password;
			ServiceProvider.Instance.ClientContext.CopyFrom(context);
		}
		#endregion Initialize and Terminate test

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Création d'un ilôt avec le UModule et l'UForm.
		/// </summary>
		[TestMethod]
		public void AddIslet()
		{
			IsletRule isleteRule = new IsletRule();
			string cityId = string.Empty;
			Guid batchId = Guid.Empty;
			IsletView islet = null;
			BusinessResult res = null;

			InputIsletModule isletModule = new InputIsletModule();
			isletModule.IsletFilter = new IsletFilter();
			isletModule.IsletFilter.DefaultFilterSettings = new DefaultFilterSettings();
			// The module's filter is given its own settings object, filled through Copy from the
			// shared settings.
			isletModule.IsletFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
			try
			{
				List<IsletView> newIslets = new List<IsletView>();
				res = new BusinessResult();

				isletModule.LoadData();
				UILoadTestHelper.AnalyzeErrors(isletModule);

				//On créée des entités IsletInfo
				for (int index = 0; index < _isletNumber; ++index)
				{
					isletModule.CurrentItems.Add();
					//L'entité est automatiquement ajoutée à la liste
					islet = isletModule.CurrentItems.CurrentItem;

					//On initialise les valeurs de l'entité
					islet.BeginEdit();

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					islet.Id = Guid.NewGuid();

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					// Example: user id "3-1" with index 0 gives the name "Îlot n°3-1-0", so each
					// pass gets its own name.
					islet.Name = "Îlot n°" + this.CurrentUserId.ToString() + "-" + index.ToString();

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					// A conversion failure here is caught below and marks the test inconclusive.
					islet.Code = Convert.ToInt32(CurrentUserId);

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					FarmTestHelper.GetRandomFarmId(IsletView.FarmIdProperty, islet.FarmId, isletModule);
					// When the settings hold exactly one farm, that farm id is assigned to the
					// islet.
					if (isletModule.IsletFilter.DefaultFilterSettings.FarmIds != null && isletModule.IsletFilter.DefaultFilterSettings.FarmIds.Count == 1)
					{
						islet.FarmId = isletModule.IsletFilter.DefaultFilterSettings.FarmIds[0];
					}
					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					// Both the surface and the plan surface start at zero.
					islet.Surface = islet.PlanSurface = decimal.Zero;

					// Gestion des brouillons
					if (isletModule.IsletFilter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
					{
						islet.HarvestYearId = isletModule.IsletFilter.DefaultFilterSettings.HarvestYearId;
					}

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					islet.Comment = "Îlot créé par client";

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					if (isletModule.IsletFilter.DefaultFilterSettings.FarmIds != null && isletModule.IsletFilter.DefaultFilterSettings.FarmIds.Count == 1)
					{
						// cityId is declared outside the loop, so without a single farm it keeps
						// the value from an earlier pass, or stays empty on the first.
						cityId = ServiceProviderHelper<IInputFarmService>.Instance.LoadFarm(isletModule.IsletFilter.DefaultFilterSettings.FarmIds[0], FarmInfoLevels.FarmThirdDescription, out res).ThirdDescription.PostalAddress.CityId;
						UILoadTestHelper.AnalyzeErrors(islet);
					}

					// A null or empty city id is stored as string.Empty.
					if (!string.IsNullOrEmpty(cityId))
					{
						islet.CityId = cityId;
					}
					else
					{
						islet.CityId = string.Empty;
					}
					UILoadTestHelper.AnalyzeErrors(islet);

					//Sauvegarde de l'îlot sur le serveur
					if (!isletModule.Manager.SaveExecutedDefault(isletModule))
					{
						// Errors are only analysed when SaveExecutedDefault returns false.
						UILoadTestHelper.AnalyzeErrors(isletModule);
					}
				}
			}
			catch (Exception e)
			{
				// Any exception ends the test as inconclusive, so later islets in the loop are not
				// created.
				Assert.Inconclusive("La création de l'îlot a échoué : " + e.Message);
			}
		}

		/// <summary>
		/// Création d'un ilôt par le service uniquement.
		/// </summary>
		[TestMethod]
		public void AddIsletUsingServiceOnly()
		{
			// Same islet values as AddIslet, but built as a plain entity and saved through
			// IInputIsletService with no module.
			Lanlavik.PV.Common.Parcels.Islet.Islet isletInfo = null;
			IsletCollection newIslets = new IsletCollection();
			// Farm and save results accumulate here across every pass of the loop.
			BusinessResult resultingIsletFarm = new BusinessResult();
			BusinessResult resultFarm = null;
			string cityId = string.Empty;
			DefaultFilterSettings defaultFilterSettings = null;
			defaultFilterSettings = new DefaultFilterSettings();
			defaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

			try
			{
				//On crée des entités IsletInfo
				for (int index = 0; index < _isletNumber; ++index)
				{
					isletInfo = new Lanlavik.PV.Common.Parcels.Islet.Islet();
					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					isletInfo.Id = Guid.NewGuid();

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					isletInfo.Name = "Îlot n°" + this.CurrentUserId.ToString() + "-" + index.ToString();

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					isletInfo.Code = Convert.ToInt32(CurrentUserId);

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					// No module is passed here, unlike AddIslet.
					FarmTestHelper.GetRandomFarmId(IsletView.FarmIdProperty, isletInfo.FarmId, null);
					if (defaultFilterSettings.FarmIds != null && defaultFilterSettings.FarmIds.Count == 1)
					{
						isletInfo.FarmId = defaultFilterSettings.FarmIds[0];
					}

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					isletInfo.PlanSurface = isletInfo.Surface = decimal.Zero;

					// Gestion des brouillons
					if (defaultFilterSettings.HarvestYearId != Guid.Empty)
					{
						isletInfo.HarvestYearId = defaultFilterSettings.HarvestYearId;
					}

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					isletInfo.Comment = "Îlot créé par service";

					UILoadTestHelper.ApplyThinkTime(_thinkTime);
					if (defaultFilterSettings.FarmIds != null && defaultFilterSettings.FarmIds.Count == 1)
					{
						cityId = ServiceProviderHelper<IInputFarmService>.Instance.LoadFarm(defaultFilterSettings.FarmIds[0], FarmInfoLevels.FarmThirdDescription, out resultFarm).ThirdDescription.PostalAddress.CityId;
						// The farm load result is merged so that its violations block the save
						// below.
						resultingIsletFarm.Merge(resultFarm);
					}

					// Because violations accumulate across passes, once any appear, no later islet
					// in the loop is saved.
					if (!resultingIsletFarm.HasViolations())
					{
						if (!string.IsNullOrEmpty(cityId))
						{
							isletInfo.CityId = cityId;
						}
						else
						{
							isletInfo.CityId = string.Empty;
						}

						//Sauvegarde de l'îlot sur le serveur
						resultingIsletFarm.Merge(ServiceProviderHelper<IInputIsletService>.Instance.AddIslet(isletInfo));
					}
					// Accumulated violations are checked after every pass, including violations
					// already checked on earlier passes.
					UILoadTestHelper.AssertTest(resultingIsletFarm.Violations);
				}
			}
			catch (Exception e)
			{
				// Exceptions, including those raised from the farm lookup chain, make the test
				// inconclusive.
				Assert.Inconclusive("La création de l'îlot a échoué : " + e.Message);
			}
		}

		#endregion Methods
	}
}
