/*
 * Adds one integer column to a row stream by counting seed-treatment actions per support. For each
 * source row it reads the support Guid, runs IsSeedTreatmentLoader in its own data access session
 * and sums a flag column into the destination slot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess.Loaders.Actions;

namespace Lanlavik.PV.Engine.DataAccess.Adders;

internal sealed class AddSeedTreatmentActionsCount : ColumnsAdder
{
	private string srcSupportIdColName;

	private BusinessResult br;

	private ConnectBase connect;

	private int _supportIdColIndex;

	public AddSeedTreatmentActionsCount(string srcSupportIdColName, BusinessResult br, ConnectBase connect)
	{
		this.srcSupportIdColName = srcSupportIdColName;
		this.br = br;
		this.connect = connect;
		_supportIdColIndex = -1;
	}

	public override IEnumerable<DataReaderColumn> GetColumnsDescription()
	{
		yield return new DataReaderColumn("PARC_NBRE_INTERV_SEMENCES_TRAITEES", typeof(int));
	}

	public override void NextRow(IDataReader src, object[] dst, int dstIndex)
	{
		// The ordinal is looked up on the first row and cached; -1, set in the constructor, marks
		// it as not yet resolved.
		if (_supportIdColIndex < 0)
		{
			_supportIdColIndex = src.GetOrdinal(srcSupportIdColName);
		}
		Guid guid = src.GetGuid(_supportIdColIndex);
		using DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br);
		IsSeedTreatmentLoader isSeedTreatmentLoader = new IsSeedTreatmentLoader(br, dataAccessSession.Connection, guid);
		DataTable dataTable = isSeedTreatmentLoader.Execute();
		// On failure the session is not completed and dst[dstIndex] is left unchanged.
		if (br.IsSuccess)
		{
			dataAccessSession.Complete();
			int num = 0;
			// A loader result with no rows writes 0.
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				DataRow row = dataTable.Rows[i];
				num += (int)row["PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"];
			}
			dst[dstIndex] = num;
		}
	}
}
