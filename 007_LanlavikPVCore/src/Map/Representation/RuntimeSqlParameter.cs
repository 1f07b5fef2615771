/*
 * Base for types that build SQL parameters from a list of map object ids, holding the Connect and
 * BusinessResult they share.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation;

public abstract class RuntimeSqlParameter
{

    public Connect Connect { get; private set; }

    public BusinessResult Br { get; private set; }

    protected RuntimeSqlParameter(Connect connect, BusinessResult br)
    {
        Connect = connect;
        Br = br;
    }

    public abstract List<SqlParameter> GetParameters(IList<Guid> mapObjectIds);

}
