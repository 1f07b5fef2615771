/*
 * Resolves a local code used in formula text into its stored code and value kind, implementing
 * INodeRecognizer for variable nodes, table nodes and criteria. Every lookup goes through
 * GetNodeData, which first consults a per-instance dictionary. Otherwise it queries
 * PV_System.FertiVariable by localized text and domain, and falls back to
 * PV_System.FertiDataCriteria when no variable row exists. Results found in either table are
 * cached for the instance's lifetime; a code found in neither is not cached, so each repeat
 * queries the database again.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Parser;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Fertilizing.Parser
{
    public class FertiNodeRecognizerService : INodeRecognizer
    {
        /// <summary>
        /// Keyed by the exact local code string with the default ordinal comparer, so codes
        /// differing only in case get separate entries and separate queries.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, NodeValueType>> _cacheValueNodeData;

        public FertiNodeRecognizerService()
        {
            _cacheValueNodeData = new Dictionary<string, KeyValuePair<string, NodeValueType>>();
        }

        public bool RecognizeVariableNode(VariableNode variableNode)
        {
            KeyValuePair<string, NodeValueType> nodeData = GetNodeData(variableNode.LocalCode);

            // A code found only as a criterion is cached with UnKnow, so it is rejected here. On
            // success the node's Code and NodeValueType are overwritten.
            if (nodeData.Value == NodeValueType.UnKnow)
                return false;

            variableNode.Code = nodeData.Key;
            variableNode.NodeValueType = nodeData.Value;

            return true;
        }

        /// <summary>
        /// Same rule as RecognizeVariableNode, applied to the TableNode's LocalCode.
        /// </summary>
        public bool RecognizeTableNode(TableNode tableNode)
        {
            KeyValuePair<string, NodeValueType> nodeData = GetNodeData(tableNode.LocalCode);

            if (nodeData.Value == NodeValueType.UnKnow)
                return false;

            tableNode.NodeValueType = nodeData.Value;
            tableNode.Code = nodeData.Key;

            return true;
        }

        public bool RecognizeCriteriaCode(Criteria criteria)
        {
            KeyValuePair<string, NodeValueType> nodeData = GetNodeData(criteria.CriteriaLocalCode);

            // This tests the code rather than the kind, so both criteria entries and variable
            // entries are accepted. Only a code found in neither table, which leaves Key null, or
            // a stored empty Code returns false.
            if (string.IsNullOrEmpty(nodeData.Key))
                return false;

            criteria.CriteriaCode = nodeData.Key;

            return true;
        }

        private KeyValuePair<string, NodeValueType> GetNodeData(string localCode)
        {
            KeyValuePair<string, NodeValueType> nodeData;

            string code = string.Empty;

            // The cache is checked before opening any connection. When the code is absent, the out
            // value is the default pair, and that pair is what gets returned if both queries find
            // nothing.
            if (_cacheValueNodeData.TryGetValue(localCode, out nodeData))
                return nodeData;

            using (Connect connect = new Connect())
            {
                connect.Open();

                // Matches the localized text in IW.ResourceString, linked through
                // LocalCodeResourceId and restricted to the domain parameter; if several rows
                // match, only the first is read.
                const string query =
                                        @"SELECT  FertiVariableKindId,
                                              Code
                                        FROM PV_System.FertiVariable
                                            INNER JOIN IW.ResourceString RS ON RS.ResourceId = PV_System.FertiVariable.LocalCodeResourceId
                                        WHERE RS.Text = @localCode AND
                                              DomainId = @DomainId;";

                bool dataReaderIsEmpty = false;

                using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@localCode", localCode));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        if (sqlDataReader.HasRows)
                        {
                            if (sqlDataReader.Read())
                            {
                                code = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");

                                // FertiVariableKindId is turned into its string form and parsed
                                // into NodeValueType by EnumHelperPV.EnumValueOf.
                                NodeValueType nodeValueType = EnumHelperPV.EnumValueOf<NodeValueType>(sqlDataReader["FertiVariableKindId"].ToString());
                                nodeData = new KeyValuePair<string, NodeValueType>(code, nodeValueType);

                                _cacheValueNodeData.Add(localCode, nodeData);
                            }
                        }
                        else
                        {
                            dataReaderIsEmpty = true;
                        }
                    }
                }

                // The criteria table is queried only when the variable query returned no rows, on
                // the same open connection.
                if (dataReaderIsEmpty)
                {
                    const string sqlQuery = @"SELECT Code
                                            FROM PV_System.FertiDataCriteria
	                                            INNER JOIN IW.ResourceString RS ON RS.ResourceId = PV_System.FertiDataCriteria.LocalCodeResourceId
                                            WHERE RS.Text = @localCode AND
                                                  DomainId = @DomainId;";

                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@localCode", localCode));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            if (sqlDataReader.HasRows)
                            {
                                if (sqlDataReader.Read())
                                {
                                    code = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                                    // Criteria carry no value type, so they are cached with
                                    // UnKnow. That is why the Recognize*Node methods reject them
                                    // while RecognizeCriteriaCode accepts them.
                                    nodeData = new KeyValuePair<string, NodeValueType>(code, NodeValueType.UnKnow);

                                    _cacheValueNodeData.Add(localCode, nodeData);
                                }
                            }
                        }
                    }

                }
            }
            return nodeData;
        }
    }
}
