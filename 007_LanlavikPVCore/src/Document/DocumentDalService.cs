/*
 * Stores platform document metadata and issues signed JWTs for document access. GetOrCreateAccount
 * maps a client id in the current domain to a grouping id, and the public GenerateToken puts that
 * id, the client id and the user's login into claims. The private overloads read the issuer and
 * signing key from the key vault and sign the token with HMAC-SHA256. Save upserts a batch of
 * documents through one table-valued parameter inside a data-access session.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Document;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Data = Lanlavik.Data;

namespace Lanlavik.PV.Core.Document
{
    public static class DocumentDalService
    {
        public static Guid GetOrCreateAccount(string clientId, Data.ConnectBase connect, Data.BusinessResult br)
        {
            string sqlQuery = @"
DECLARE @Res as uniqueidentifier;
SELECT @Res = PDA.GroupingId FROM PV.PlateformDocumentAccount PDA
WHERE PDA.DomainId=@DomainId AND PDA.ClientId=@ClientId;
IF @@ROWCOUNT = 0
BEGIN
    SELECT @Res = NEWID();
    INSERT INTO PV.PlateformDocumentAccount(Id, DomainId, ClientId, GroupingId)
    VALUES(NEWID(), @DomainId, @ClientId, @Res);
END;
SELECT @Res As GroupingId;";

            return SqlQueryService.ExecuteReader<Guid>(sqlQuery, "GroupingId", connect, br,
                SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()),
                SqlQueryService.CreateDomainIdParameter("@DomainId"),
                SqlQueryService.CreateStringParameter("@ClientId", clientId, false))[0];
        }

        /// <summary>
        /// Méthode permettant de sauvegarder en base de données les informations du document passé en paramètre
        /// </summary>
        /// <param name="br">contient les erreurs lors de la sauvegarde</param>
        /// <param name="documents">document à sauvegarder</param>
        public static void Save(IEnumerable<Common.Document.Document> documents, Data.ConnectBase connect, Data.BusinessResult br)
        {
            // An empty batch returns before any session or table is created.
            if (!documents.Any()) return;

            // Rows match on Id within the current domain: new ids are inserted, while matched rows
            // get Name, dates and Size overwritten, so PlateformId is set only on insert.
            const string sqlScript = @"
MERGE INTO PV.PlateformDocument AS DEST
USING @PlateformDocumentTable SRC
ON (DEST.Id = SRC.Id AND DEST.DomainId = @DomainId)  
WHEN NOT MATCHED THEN
	INSERT (Id, DomainId, PlateformId, Name, UtcDate, Size, LastModificationUtcDate)
	VALUES (SRC.Id, @DomainId, SRC.PlateformId, SRC.Name, SRC.UtcDate, SRC.Size, SRC.LastModificationUtcDate)
WHEN MATCHED THEN
    UPDATE SET DEST.Name = SRC.Name, DEST.UtcDate = SRC.UtcDate, DEST.Size = SRC.Size, DEST.LastModificationUtcDate = SRC.LastModificationUtcDate;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            using (DataTable table = PlateformDocumentTable.Create())
            {
                // Copies the documents, tagged with the current domain id, into the table sent as
                // the table-valued parameter.
                PlateformDocumentTable.Insert(
                    table,
                    SqlQueryService.GetCurrentDomainId(),
                    documents
                );


                using (var cmd = session.CreateSqlCommand(sqlScript))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlateformDocumentTable", "PV.PlateformDocumentTableType", table));
                    cmd.ExecuteNonQuery();
                }

                // The session is completed only when br holds no error; otherwise it is disposed
                // without Complete.
                if (br.IsSuccess)
                    session.Complete();
            }

        }

        /// <summary>
        /// Resolves the grouping id and login with a fresh BusinessResult and a null connection,
        /// then signs the three claims with the default 30-minute lifetime.
        /// </summary>
        public static string GenerateToken(string clientId, Guid userId)
        {
            const string asJwtClaimKinds_role = "Login";
            const string asJwtClaimKinds_userKey = "GroupingId";
            const string asJwtClaimKinds_clientName = "ClientId";

            var br = new Data.BusinessResult();
            var groupingId = GetOrCreateAccount(clientId, null, br);
            var login = ThirdDalService.GetLogin(userId, null, br);



            return GenerateToken(new List<Claim>()
            {
                new Claim(asJwtClaimKinds_clientName, clientId),
                new Claim(asJwtClaimKinds_userKey, groupingId.ToString()),
                new Claim(asJwtClaimKinds_role, login)
            });
        }

        private static string GenerateToken(IEnumerable<Claim> contextClaims, int expireMinutes = 30)
        {
            var issuer = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.DOCUMENT_ISSUER_URL);
            // The key string from the vault becomes the signing key bytes through ASCII encoding.
            return GenerateToken(Encoding.ASCII.GetBytes(KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.DOCUMENT_SYMETRIC_KEY)), issuer, contextClaims, expireMinutes);
        }

        private static string GenerateToken(byte[] symmetricKey, string issuer, IEnumerable<Claim> contextClaims, int expireMinutes = 30)
        {
            var signinCredentials = new Microsoft.IdentityModel.Tokens.SigningCredentials(
                    new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(symmetricKey),
                    Microsoft.IdentityModel.Tokens.SecurityAlgorithms.HmacSha256Signature
            );


            var identity = new ClaimsIdentity("Custom");

            identity.AddClaims(contextClaims);


            // Expiry counts from the current UTC time: a token issued at 10:00 UTC with the
            // default 30 minutes expires at 10:30 UTC.
            var issuedAt = DateTime.UtcNow;
            var expireAt = issuedAt.AddMinutes(Convert.ToInt32(expireMinutes));



            var tokenDescriptor = new Microsoft.IdentityModel.Tokens.SecurityTokenDescriptor
            {
                Issuer = issuer,
                Expires = expireAt,
                SigningCredentials = signinCredentials,
                Subject = identity
            };


            var tokenHandler = new JwtSecurityTokenHandler();
            // WriteToken serializes the JWT to the compact header.payload.signature string
            // returned to the caller.
            var plainToken = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(plainToken);
        }
    }
}
