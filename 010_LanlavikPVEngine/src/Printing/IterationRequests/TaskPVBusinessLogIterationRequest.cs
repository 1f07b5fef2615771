/*
 * Supplies the business log entries of one task log to a report iteration, as a parent-child tree
 * in reading order. NeedIterationData takes the task log id from the nearest
 * TaskPVLogIterationRequest ancestor, runs the recursive query from TaskPVBusinessLogRequest with
 * that id and the domain, and hands the reader to the report. InitCycleWithParameters sets no
 * cycle and no data context.
 */
using System;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Intération listant les logs métiers d'une tâche PV
    /// </summary>
    public class TaskPVBusinessLogIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;
        public static string StaticName
        {
            get
            {
                return "Rapport_metier_de_tache";
            }
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Stays Guid.Empty when there is no parent task log iteration, and the query still
            // runs with that value.
            var id = Guid.Empty;

            if (e.Iteration.Name == Name)
            {
                var connect = InitConnection();
                try
                {
                    var parentTask = GetParentIterationInTree(TaskPVLogIterationRequest.StaticName, e.Iteration);
                    if (parentTask != null)
                    {
                        // The RAPPORTDETACHE_IDT column of the parent record holds the task log id
                        // matched by @TaskPVLogId.
                        id = (Guid)parentTask.CurrentDataRecord["RAPPORTDETACHE_IDT"];
                    }

                    var sql = TaskPVBusinessLogRequest();
                    var command = connect.CreateSqlCommand(sql);
                    command.Parameters.Clear();
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@TaskPVLogId", id));
                    // Allows the query up to 600 seconds instead of the default command timeout.
                    command.CommandTimeout = 600;
                    var readers = command.ExecuteReader(InitCommandBehavior());
                    e.DataSource = ToCommonDataReader(readers, true);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            // Returns true whether or not this request handled the iteration.
            return true;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
        }

        private static string TaskPVBusinessLogRequest()
        {
            // The entries are copied into a table variable, the lowest InfoLevel becomes the root
            // level, and a recursive CTE attaches each child to a row already in the tree.
            // COMPTEUR is a sort key of zero-padded four-digit parts. A root with InfoLevel 1
            // ranked third by OrderLog and Id gives 0001.0003, and its child with InfoLevel 2,
            // OrderLog 5, ranked first, gives 0001.0003.0002.0005.0001, so sorting by the string
            // lists each child after its parent. Entries not reachable from a root are not
            // returned.
            return @"
DECLARE @vTableBusinessLog TABLE (
Id uniqueidentifier NOT NULL PRIMARY KEY,
Name nvarchar(2000) NULL,
TaskPVLogId uniqueidentifier NOT NULL,
OrderLog int null,
InfoLevel int null,
ParentId uniqueidentifier NULL,
DomainId int not null
);

INSERT INTO @vTableBusinessLog SELECT
         B.Id ,
         B.Name,
         B.TaskPVLogId,
         B.OrderLog,
         B.InfoLevel,
         B.ParentId,
         B.DomainId
		 FROM
    PV.TaskPVBusinessLog B
    INNER JOIN PV.TaskPVLog T  ON T.Id = B.TaskPVLogId
WHERE
    T.Id = @TaskPVLogId
    AND
    T.DomainId = @DomainId
ORDER BY B.InfoLevel, B.OrderLog;

DECLARE @MinInfoLevel int;
SET @MinInfoLevel = (SELECT MIN(T.InfoLevel) FROM @vTableBusinessLog AS T);;
	
WITH TaskTree
AS
(
    -- On récupère les données du 1er niveau
    SELECT
         T.Id ,
         T.Name			AS RAPPORTDETACHE_METIER_NOM,
         T.TaskPVLogId	AS RAPPORTDETACHE_METIER_IDTRAPPORTDETACHE,
         T.OrderLog		AS RAPPORTDETACHE_METIER_ORDRE_NIVEAU_INFO,
         T.InfoLevel		AS RAPPORTDETACHE_METIER_NIVEAU_INFO,
         T.ParentId,
         T.DomainId,
         cast((RIGHT('0000' + (CAST(T.InfoLevel as varchar(100))),4) + '.' + RIGHT('0000' + (cast((rank() over (order by T.OrderLog, T.Id)) as varchar(100))),4)) as varchar(100)) AS COMPTEUR
    FROM @vTableBusinessLog AS T
    WHERE
        T.InfoLevel = @MinInfoLevel

    UNION ALL
	
        -- On récupère les données avec un parentId du 1er niveau
        SELECT	
            Child.Id,
            Child.Name,
            Child.TaskPVLogId,
            Child.OrderLog,
            Child.InfoLevel,
            Child.ParentId,
            Child.DomainId,
            cast((COMPTEUR + '.' +    RIGHT('0000' + (CAST(Child.InfoLevel as varchar(100))), 4) + '.' + RIGHT('0000' + (CAST(Child.OrderLog as varchar(100))), 4) + '.' + RIGHT('0000' + (cast((rank() over (order by Child.Id)) as varchar(100))), 4)) as varchar(100)) AS COMPTEUR
        FROM
            @vTableBusinessLog AS Child  
            INNER JOIN TaskTree AS TT ON Child.ParentId = TT.Id AND Child.TaskPVLogId = TT.RAPPORTDETACHE_METIER_IDTRAPPORTDETACHE                                 
    )

    SELECT  *
    FROM TaskTree
    ORDER by COMPTEUR ";
        }
    }
}
