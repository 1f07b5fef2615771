using System;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Converts identifiers (a Guid, and optionally a second Guid or an integer) into the 64-bit
    /// numeric identifier the Spanish administration (SIEX) is given, through <see cref="IdGeneratorDal"/>
    /// (the PV.GenerateId function of the database, on a connection of its own).
    /// </summary>
    public static class IdGenerator
    {
        public static long Convert(Guid guidId1, Guid? guidId2 = null)
        {
            return Generate(guidId1, guidId2, null);
        }

        public static long Convert(Guid guidId1, int? intId)
        {
            return Generate(guidId1, null, intId);
        }

        private static long Generate(Guid guidId1, Guid? guidId2, int? intId)
        {
            using (ConnectBase connect = new Connect())
            {
                connect.Open();
                var dal = new IdGeneratorDal { Connect = connect };
                long id = dal.Convert(guidId1, guidId2, intId);
                if (!dal.BR.IsSuccess)
                {
                    throw new BusinessResultException(dal.BR.GetAllViolationMessages());
                }

                return id;
            }
        }
    }
}
