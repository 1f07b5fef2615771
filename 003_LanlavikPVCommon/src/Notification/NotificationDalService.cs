using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Notification
{
    /// <summary>
    /// The devices' push notification ids (Firebase ids), kept per farm group in PV.FirebaseId (a table the first commit
    /// names nowhere: its name and columns are chosen here), and the push of a notification to them.
    /// </summary>
    public static class NotificationDalService
    {
        /// <summary>
        /// The notifications handed to <see cref="Send"/>. Firebase Cloud Messaging is an outside service no package
        /// here serves: the push is a plain stand-in that keeps each message (device id and its Firebase notification)
        /// and delivers nothing, so no id is reported as failed.
        /// </summary>
        public static List<KeyValuePair<string, Firebase.Notification>> SentNotifications { get; } = new List<KeyValuePair<string, Firebase.Notification>>();

        /// <summary>Keeps a device's id for a farm group, for the client that gave it (the client is updated when the id is kept already).</summary>
        public static void SaveFirebaseId(string firebaseId, string clientId, Guid farmGroupId, ConnectBase connect = null, BusinessResult br = null)
        {
            ParameterHelper.CheckNullParameter(firebaseId, "firebaseId");
            br = br ?? new BusinessResult();
            const string query = @"
IF EXISTS (SELECT 1 FROM PV.FirebaseId WHERE DomainId = @DomainId AND FarmGroupId = @FarmGroupId AND FirebaseId = @FirebaseId)
    UPDATE PV.FirebaseId SET ClientId = @ClientId
    WHERE DomainId = @DomainId AND FarmGroupId = @FarmGroupId AND FirebaseId = @FirebaseId;
ELSE
    INSERT INTO PV.FirebaseId (DomainId, FarmGroupId, FirebaseId, ClientId)
    VALUES (@DomainId, @FarmGroupId, @FirebaseId, @ClientId);";
            SqlQueryService.ExecuteNonQuery(query, connect, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId),
                SqlQueryService.CreateStringParameter("@FirebaseId", firebaseId),
                SqlQueryService.CreateStringParameter("@ClientId", clientId, true));
        }

        /// <summary>Forgets a device's id for a farm group.</summary>
        public static void DeleteFirebaseId(string firebaseId, Guid farmGroupId, ConnectBase connect, BusinessResult br)
        {
            const string query = @"DELETE FROM PV.FirebaseId WHERE DomainId = @DomainId AND FarmGroupId = @FarmGroupId AND FirebaseId = @FirebaseId;";
            SqlQueryService.ExecuteNonQuery(query, connect, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId),
                SqlQueryService.CreateStringParameter("@FirebaseId", firebaseId));
        }

        /// <summary>Forgets the devices' ids of farm groups (the farm groups being deleted).</summary>
        public static void DeleteFirebaseIds(List<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            if (farmGroupIds == null || farmGroupIds.Count == 0)
            {
                return;
            }
            const string query = @"DELETE FROM PV.FirebaseId WHERE DomainId = @DomainId AND FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";
            SqlQueryService.ExecuteNonQuery(query, connect, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
        }

        /// <summary>Forgets device ids whatever their farm group (the ids a push could not reach).</summary>
        public static void DeleteFirebaseIds(List<string> firebaseIds, ConnectBase connect, BusinessResult br)
        {
            if (firebaseIds == null || firebaseIds.Count == 0)
            {
                return;
            }
            const string query = @"DELETE FROM PV.FirebaseId WHERE DomainId = @DomainId AND FirebaseId IN (SELECT Code FROM @FirebaseIds);";
            SqlQueryService.ExecuteNonQuery(query, connect, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateStringTableParameter("@FirebaseIds", firebaseIds));
        }

        /// <summary>The ids of the devices following farm groups, each once.</summary>
        public static List<string> LoadFirebaseIds(List<Guid> farmGroupIds, ConnectBase connect, BusinessResult br)
        {
            if (farmGroupIds == null || farmGroupIds.Count == 0)
            {
                return new List<string>();
            }
            const string query = @"SELECT DISTINCT FirebaseId FROM PV.FirebaseId WHERE DomainId = @DomainId AND FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";
            return SqlQueryService.ExecuteReader<string>(query, "FirebaseId", connect, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
        }

        /// <summary>
        /// Pushes a notification (title and message) to devices for a domain; gives the ids that could not be reached.
        /// </summary>
        public static Task<List<string>> Send(string domainId, List<string> firebaseIds, string title, string message, NotificationKinds notificationKind)
        {
            lock (SentNotifications)
            {
                foreach (string firebaseId in firebaseIds)
                {
                    SentNotifications.Add(new KeyValuePair<string, Firebase.Notification>(firebaseId, new Firebase.Notification(title, message)));
                }
            }
            return System.Threading.Tasks.Task.FromResult(new List<string>());
        }
    }
}
