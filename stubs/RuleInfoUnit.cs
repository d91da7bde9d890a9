// Stand-in for Soldera.AnalysisRuleInfoUnit.Core, the rule unit that extracts text by the rules
// kept in the rules database (stubs/rules-schema.sql), which no registry serves. Its rules are
// regular expressions and take no parameters.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using FreeSql;
using Newtonsoft.Json;

namespace Soldera.AnalysisRuleInfoUnit.Core.InterfaceHandle
{
    public interface InterfaceRuleInfoUnit
    {
        IFreeSql freeSql { get; set; }

        string MQConnectionstring { get; set; }

        IEnumerable<string> GetRegexsByRiu_id(string riuId);

        IList<string> GetExtractList(string riuId, string originalText, string ruleParameter);

        Dictionary<string, List<string>> Dic_GetExtractList(List<string> originalTextList, string riuId, string ruleParameter, string infoCode = "");

        string GetRiu_ParameterList(string riuId);
    }

    public class RuleInfoUnitInterface : InterfaceRuleInfoUnit
    {
        public IFreeSql freeSql { get; set; }

        public string MQConnectionstring { get; set; }

        public IEnumerable<string> GetRegexsByRiu_id(string riuId)
        {
            return Query("SELECT Regex FROM Riu_Regex WHERE Riu_id = @value ORDER BY rowid", riuId).Select(row => row[0]);
        }

        public IList<string> GetExtractList(string riuId, string originalText, string ruleParameter)
        {
            return Extract(GetRegexsByRiu_id(riuId), originalText);
        }

        /// <summary>
        /// Where riuId is "", the rules are the rows whose InfoCode is infoCode. All values come
        /// under the key "reg"; where nothing matched, the dictionary is empty.
        /// </summary>
        public Dictionary<string, List<string>> Dic_GetExtractList(List<string> originalTextList, string riuId, string ruleParameter, string infoCode = "")
        {
            List<string> regexs = (riuId == "" ? Query("SELECT Regex FROM Riu_Regex WHERE InfoCode = @value ORDER BY rowid", infoCode).Select(row => row[0]) : GetRegexsByRiu_id(riuId)).ToList();
            List<string> values = originalTextList.SelectMany(text => Extract(regexs, text)).ToList();
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            if (values.Count > 0)
            {
                result.Add("reg", values);
            }
            return result;
        }

        public string GetRiu_ParameterList(string riuId)
        {
            var parameters = Query("SELECT Riu_id, ParameterName, ParameterValue FROM Riu_ParameterList WHERE Riu_id = @value ORDER BY rowid", riuId)
                .Select(row => new { Riu_id = row[0], ParameterName = row[1], ParameterValue = row[2] });
            return JsonConvert.SerializeObject(parameters);
        }

        /// <summary>
        /// Every match of each pattern in order: its first group where the pattern has one, else
        /// the whole match.
        /// </summary>
        private static List<string> Extract(IEnumerable<string> regexs, string originalText)
        {
            List<string> values = new List<string>();
            foreach (string regex in regexs)
            {
                foreach (Match match in Regex.Matches(originalText, regex))
                {
                    values.Add(match.Groups.Count > 1 ? match.Groups[1].Value : match.Value);
                }
            }
            return values;
        }

        private List<string[]> Query(string sql, string value)
        {
            List<string[]> rows = new List<string[]>();
            using (DbConnection connection = freeSql.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@value";
                parameter.Value = value;
                command.Parameters.Add(parameter);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.GetString(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
