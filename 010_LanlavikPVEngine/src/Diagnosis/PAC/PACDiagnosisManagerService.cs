/*
 * Entry points for the PAC diagnosis of plots and islets. Each one settles the ids to check, runs
 * either a geometry diagnosis or a data diagnosis, and merges the outcome into the caller's
 * BusinessResult. When the filter names no ids, they are loaded from the database for the filter's
 * farms and harvest year within the current domain. Geometry diagnoses run a Map.Diagnostician
 * inside a data access session. ViolationBrSerializer then turns the violations it collects into
 * errors on plot and islet references, caching one reference per id while it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Common.Tools;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Engine.Diagnosis.PAC.Map;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Progiciel.Data;
using System.ServiceModel;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Engine.Diagnosis.PAC
{
	public class PACDiagnosisManagerService
	{

		#region LoadIds

		List<Guid> LoadPlotIds(DiagnosisFilter filter)
		{
			// Stays null when the filter lacks farm ids or a harvest year, and callers treat that
			// like no ids. Once the query runs, the result is a list, possibly empty.
			List<Guid> plotIds = null;

			if (filter.FarmIds != null && filter.HarvestYearId != Guid.Empty)
			{
				using (Connect connect = new Connect())
				{
					connect.Open();

					string cmdFind = @"SELECT 
                                            PV.Plot.Id                                          
                                    FROM
                                            PV.Plot
                                            INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id                                            
                                            INNER JOIN PV_System.PVPlotKind ON PV.Plot.PVPlotKindId = PV_System.PVPlotKind.Id
                                    WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
                                            AND
                                            PV.HarvestYear.Id = @HarvestYearId
                                            AND
                                            PV_System.PVPlotKind.Id = @PVPlotKindId
                                            ;";

					using (var com = connect.CreateSqlCommand(cmdFind))
					{
						com.Parameters.Clear();

						// The domain parameter limits the search to the current domain. The farm
						// ids go in as a table parameter matched with IN, and only plots of kind 1
						// are kept.
						com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
						com.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
						com.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", 1));

						using (var dataReader = com.ExecuteReader())
						{
							plotIds = new List<Guid>();
							while (dataReader.Read())
							{
								plotIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
							}
						}
					}
				}
			}

			return plotIds;
		}

		List<Guid> LoadIsletIds(DiagnosisFilter filter)
		{
			// Same contract as LoadPlotIds: null without farm ids or a harvest year. Here the
			// islet kind is fixed to 1 in the SQL text rather than passed as a parameter.
			List<Guid> isletIds = null;

			if (filter.FarmIds != null && filter.HarvestYearId != Guid.Empty)
			{
				using (Connect connect = new Connect())
				{
					connect.Open();

					string cmdFind = @"SELECT 
                                                    PV.Islet.Id                                          
                                                FROM
                                                    PV.Islet
                                                INNER JOIN PV_System.PVIsletKind ON PV.Islet.PVIsletKindId = PV_System.PVIsletKind.Id
                                                WHERE
                                                    PV.Islet.DomainId = @DomainId
                                                    AND
                                                    PV.Islet.FarmId IN (SELECT Id FROM @FarmIds)
                                                    AND
                                                    PV.Islet.HarvestYearId = @HarvestYearId
                                                    AND
                                                    PV_System.PVIsletKind.Id = 1
                                                ;";

					using (var com = connect.CreateSqlCommand(cmdFind))
					{
						com.Parameters.Clear();

						com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						com.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
						com.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));

						using (var dataReader = com.ExecuteReader())
						{
							isletIds = new List<Guid>();
							while (dataReader.Read())
							{
								isletIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
							}
						}
					}
				}
			}

			return isletIds;
		}

		#endregion

		public static void Farms(DiagnosisKind pacDiagnoses, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
		{
			// Delegates the whole farm diagnosis and copies its outcome into the caller's result.
			var br = new FarmPACDiagnosisService().FarmPACDiagnosis(pacDiagnoses, diagnosisFilter);

			businessResult.Merge(br);
		}

		/// <summary>
		/// G16 G18
		/// </summary>
		public void PlotDiagnosis(DiagnosisKind pacDiagnoses,
		                          DiagnosisFilter diagnosisFilter,
		                          BusinessResult businessResult)
		{
			// Ids given in the filter win; the database is queried only when they are null or
			// empty.
			var plotIds = diagnosisFilter.PlotIds;

			if (plotIds.IsNull() || plotIds.IsEmpty())
			{
				plotIds = LoadPlotIds(diagnosisFilter);
			}

			// The filter is overwritten only with a non-empty list, so callers see the loaded ids
			// in diagnosisFilter afterwards. Nothing runs when no ids are found.
			if (plotIds != null && plotIds.Count > 0)
			{
				diagnosisFilter.PlotIds = plotIds;
			}

			if (diagnosisFilter.PlotIds.IsNotNullOrEmpty())
			{
				// Only the two kinds tested here do any work; any other DiagnosisKind leaves
				// businessResult unchanged.
				if (pacDiagnoses == DiagnosisKind.PlotsGeometry)
				{
					PlotsGeometry(diagnosisFilter.PlotIds, DiagnosisManagerServiceBase.GetDiagnoses(pacDiagnoses, null).Value, businessResult);
				}

				if (pacDiagnoses == DiagnosisKind.PlotOtherData)
				{
					var br = new PlotDataPACDiagnosisService().PlotDataPACDiagnosis(pacDiagnoses, diagnosisFilter);

					businessResult.Merge(br);
				}

			}
		}

		static void PlotsGeometry(IList<Guid> plotIds,  IEnumerable<Lanlavik.PV.Engine.Entities.Diagnosis> diagnosis, BusinessResult br)
		{
			var worker = new Map.Diagnostician();

			// The worker uses the session's connection and reports into the same BusinessResult
			// the session was created with.
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
			{
				worker.Connect = session.Connection as Connect;
				worker.Br = br;

				// G16 and G18 are always checked, followed by the codes of the diagnoses
				// configured for PlotsGeometry.
				worker.Plots(new[] { "G16", "G18" }.Concat(diagnosis.Select(item => item.Code)), plotIds);
				
				// session.Complete is called only when br.IsSuccess. The violations are still
				// written in either case, while the session is still open.
				if (br.IsSuccess)
				{
					session.Complete();
				}

				ViolationBrSerializer.Write(worker.Violations, br);
			}
		}

		/// <summary>
		/// G17 
		/// </summary>     
		public void IsletDiagnosis(DiagnosisKind pacDiagnoses, DiagnosisFilter diagnosisFilter, BusinessResult businessResult)
		{
			// Follows the same steps as PlotDiagnosis, using IsletIds and LoadIsletIds.
			var isletIds = diagnosisFilter.IsletIds;

			if (isletIds.IsNull() || isletIds.IsEmpty())
			{
				isletIds = LoadIsletIds(diagnosisFilter);
			}

			if (isletIds.IsNotNullOrEmpty())
			{
				diagnosisFilter.IsletIds = isletIds;
			}

			if (diagnosisFilter.IsletIds.IsNotNullOrEmpty())
			{
				if (pacDiagnoses == DiagnosisKind.IsletsGeometry)
				{
					IsletsGeometry(diagnosisFilter.IsletIds, DiagnosisManagerServiceBase.GetDiagnoses(pacDiagnoses, null).Value, businessResult);
				}

				if (pacDiagnoses == DiagnosisKind.IsletOtherData)
				{
					var br = new IsletDataPACDiagnosisService().IsletDataPACDiagnosis(pacDiagnoses, diagnosisFilter);

					businessResult.Merge(br);
				}

			}
		}

		static void IsletsGeometry(IList<Guid> isletIds, IEnumerable<Lanlavik.PV.Engine.Entities.Diagnosis> diagnosis, BusinessResult br)
		{
			var worker = new Map.Diagnostician();

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
			{
				worker.Connect = session.Connection as Connect;
				worker.Br = br;

				// G17 is always checked first, ahead of the codes of the diagnoses configured for
				// IsletsGeometry.
				worker.Islets("G17".Yield().Concat(diagnosis.Select(item => item.Code)), isletIds);

				if (br.IsSuccess)
				{
					session.Complete();
				}

				ViolationBrSerializer.Write(worker.Violations, br);
			}
		}
	}

	/// <summary>
	/// Serializes the <see cref="Violation"/> objects to a <see cref="BusinessResult"/> object.
	/// </summary>
	public class ViolationBrSerializer
	{
		/// <summary>
		/// Caches from plot or islet id to its EntityRef in Br, so several violations on one entity
		/// reuse a single reference. Begin and End both empty these caches.
		/// </summary>
		readonly Dictionary<Guid, EntityRef> _plots;
		readonly Dictionary<Guid, EntityRef> _islets;
		/// <summary>
		/// Must be set before any Write(Violation), since GetPlot and GetIslet read Br.EntitiesRef.
		/// </summary>
		public BusinessResult Br { get; set; }

		/// <summary>
		/// Ctor.
		/// </summary>
		public ViolationBrSerializer()
		{
			_plots = new Dictionary<Guid, EntityRef>();
			_islets = new Dictionary<Guid, EntityRef>();
		}

		/// <summary>
		/// Writes a collection of objects <see cref="Violation"/> to a <see cref="BusinessResult"/> object.
		/// </summary>
		/// <param name="violations">The collection of <see cref="Violation"/> objects.</param>
		/// <param name="br">The <see cref="BusinessResult"/> object to fill in.</param>
		public static void Write(IEnumerable<Violation> violations, BusinessResult br)
		{
			// A fresh serializer is made for each call, so caches never carry over between
			// BusinessResult objects.
			var handler = new ViolationBrSerializer
			              	{
			              		Br = br
			              	};

			handler.Begin();

			foreach (var violation in violations)
			{
				handler.Write(violation);
			}

			handler.End();
		}

		public void Begin()
		{
			_plots.Clear();
			_islets.Clear();
		}
		public void End()
		{
			_plots.Clear();
			_islets.Clear();
		}

		public void Write(Violation v)
		{
			// The violation's Accept picks the visitor method for its own kind. The dispatcher is
			// built with one islet serializer and one plot serializer, and both write through this
			// instance and its caches.
			v.Accept(new ViolationDispatcher(
					 	new IsletSerializer(this),
					 	new PlotSerializer(this)
					 	));
		}

		EntityRef GetPlot(Guid plotId)
		{
			EntityRef plotRef;
			if ( _plots.TryGetValue(plotId, out plotRef))
			{
				return plotRef;
			}

			// A plot carrying only the id is used as the key into Br.EntitiesRef. The result is
			// cached, so later violations for the same id skip this lookup until the caches are
			// cleared.
			var plot = new Lanlavik.PV.Common.Parcels.Plot.Plot
			           	{
			           		Id = plotId
			           	};
			plotRef = Br.EntitiesRef[plot];
			
			_plots.Add(plotId, plotRef);

			return plotRef;
		}

		EntityRef GetIslet(Guid isletId)
		{
			EntityRef isletRef;
			if (_islets.TryGetValue(isletId, out isletRef))
			{
				return isletRef;
			}

			// Same caching as GetPlot, with a separate dictionary so a plot and an islet sharing
			// an id cannot collide.
			var islet = new Lanlavik.PV.Common.Parcels.Islet.Islet
			            	{
			            		Id = isletId
			            	};
			isletRef = Br.EntitiesRef[islet];
			
			_islets.Add(isletId, isletRef);

			return isletRef;
		}

		/// <summary>
		/// Turns each islet violation into an error of kind IsletGeometryError on the islet's
		/// reference; only the message key differs between violation kinds.
		/// </summary>
		class IsletSerializer : IsletViolationVisitor
		{
			readonly ViolationBrSerializer _owner;

			public IsletSerializer(ViolationBrSerializer owner)
			{
				_owner = owner;
			}

			public override void Robustness(IsletRobustnessViolation v)
			{
				_owner.GetIslet(v.IsletId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.IsletGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.IsletRobustnessViolation");
			}
			public override void Overlap(IsletOverlapViolation v)
			{
				_owner.GetIslet(v.IsletId).Violations.Add(
					 Data.BusinessErrorKindsPV.PACDiagnosis.IsletGeometryError,
					 BusinessViolationLevel.Error,
					 "Engine.Diagnosis.Pac.Message.IsletOverlapViolation");
			}
			public override void Uncompleted(IsletUncompletedViolation v)
			{
				var isletRef = _owner.GetIslet(v.IsletId);

				isletRef.Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.IsletGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.IsletUncompletedViolation");
				// An uncompleted islet is recorded twice: once on the islet reference and once on
				// its Surface property reference.
				isletRef.PropertiesRef["Surface"].Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.IsletGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.IsletUncompletedViolation");
			}
		}


		/// <summary>
		/// Every plot violation becomes an error of kind PlotGeometryError on the plot's reference,
		/// told apart only by its message key. Nothing is attached to a property.
		/// </summary>
		class PlotSerializer : PlotViolationVisitor
		{
			readonly ViolationBrSerializer _owner;

			public PlotSerializer(ViolationBrSerializer owner)
			{
				_owner = owner;
			}

			public override void Robustness(PlotRobustnessViolation v)
			{
				_owner.GetPlot(v.PlotId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.FieldRobustnessViolation");
			}
			public override void IsletRobustness(PlotIsletRobustnessViolation v)
			{
				_owner.GetPlot(v.PlotId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.FieldIsletRobustnessViolation");
			}
			public override void Overlap(PlotOverlapViolation v)
			{
				_owner.GetPlot(v.PlotId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.FieldOverlapViolation");
			}
			public override void Outside(OutsidePlotViolation v)
			{
				_owner.GetPlot(v.PlotId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.OutsideFieldViolation");
			}
			public override void PartiallyOutside(PartiallyOutsidePlotViolation v)
			{
				_owner.GetPlot(v.PlotId).Violations.Add(
					Data.BusinessErrorKindsPV.PACDiagnosis.PlotGeometryError,
					BusinessViolationLevel.Error,
					"Engine.Diagnosis.Pac.Message.PartiallyOutsideFieldViolation");
			}
		}
	}
}
