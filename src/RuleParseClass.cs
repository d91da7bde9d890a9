/*
 * Wraps a rule-extraction engine for the current thread. It fetches rule parameters and regexes,
 * runs extraction over one or several texts, and returns plain lists or the reg bucket of the
 * engine's result dictionary. Each thread lazily gets its own engine with its own FreeSql
 * connection to the common-manage database, so engines are never shared across threads.
 * GetParseDicList adds a normalize-and-retry step around batch extraction. IsMatchKeyWordXML
 * stands alone and tests a text against include and exclude keyword lists read from XML.
 */
using Soldera.AnalysisRuleInfoUnit.Core.InterfaceHandle;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FreeSql;
using System.Xml;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using soldera.largebatchmanage.Model.SolderaCommonManage;

namespace soldera.largebatchmanage.common
{
    public class RuleParseClass
    {
        /// <summary>
        /// Read once when the class initializes. The SolderaCommonManage environment variable wins;
        /// otherwise the built-in connection string is used.
        /// </summary>
        private static readonly string commonManageConn = Environment.GetEnvironmentVariable("SolderaCommonManage") ?? "Data Source=203.0.113.10,1433;User Id=<user>;Password=<password>;Initial Catalog=SolderaCommonManage;Pooling=true;Max Pool Size=500;Min Pool Size=1";

        /// <summary>
        /// ThreadStatic gives each thread its own engine reference, which starts as null.
        /// </summary>
        [ThreadStatic]
        static InterfaceRuleInfoUnit _Ruleobj;
        /// <summary>
        /// The first access on a thread builds the engine, and later accesses reuse it. Every
        /// access resets MQConnectionstring to an empty string, so a value set earlier does not
        /// survive the next call.
        /// </summary>
        static InterfaceRuleInfoUnit Ruleobj
        {
            get
            {
                var tmp = _Ruleobj;
                if (tmp == null)
                {
                    tmp = new RuleInfoUnitInterface();
                    // The FreeSql instance is built once, with the thread's rule unit.
                    tmp.freeSql = new FreeSqlBuilder().UseConnectionString(FreeSql.DataType.SqlServer, commonManageConn).Build();
                }

                _Ruleobj = tmp;
                _Ruleobj.MQConnectionstring = string.Empty;
                return _Ruleobj;
            }
        }
        [ThreadStatic]
        static int _IsExtEnd;
        /// <summary>
        /// Per-thread value in which 0 means unset. The getter turns 0 into -1, so after IsExtEnd =
        /// 0 the next read returns -1, not 0.
        /// </summary>
        public static int IsExtEnd
        {
            get
            {
                if (_IsExtEnd == 0)
                {
                    _IsExtEnd = -1;
                }

                return _IsExtEnd;
            }
            set
            {
                _IsExtEnd = value;
            }
        }

        /// <summary>
        /// 获取解析规则配置计算参数
        /// </summary>
        /// <param name="RuleCode">规则Code</param>
        /// <returns>计算参数列表</returns>
        public static List<RiuParameterList> GetConfigList(string RuleCode)
        {
            // The engine returns the parameters as a JSON array string, which is deserialized into
            // RiuParameterList items.
            return JsonConvert.DeserializeObject<RiuParameterList[]>(Ruleobj.GetRiu_ParameterList(RuleCode)).ToList();
        }

        /// <summary>
        /// 获取解析规则文本列表
        /// </summary>
        /// <param name="RuleCode">解析规则Code</param>
        /// <param name="originalText">原始文本</param>
        /// <param name="RuleParameter">解析规则参数</param>
        /// <param name="times">执行时间</param>
        /// <returns>文本List</returns>
        public static IList<string> GetParseList(string RuleCode, string originalText, string RuleParameter = "", double times = 0)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // Extraction runs on the calling thread's engine, and exceptions propagate
                // unchanged.
                IList<string> datStringList = Ruleobj.GetExtractList(RuleCode, originalText, RuleParameter);
                sw.Stop();
                times = sw.Elapsed.TotalMilliseconds;

                return datStringList;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 批量获取解析规则文本列表
        /// </summary>
        /// <param name="RuleCode">解析规则Code</param>
        /// <param name="originalTextList">原始文本List集合</param>
        /// <param name="RuleParameter">解析规则参数</param>
        /// <param name="times">执行时间</param>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetParseDicList(string RuleCode, List<string> originalTextList, string RuleParameter = "", double times = 0)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
            try
            {
                // The first text goes through get_uft8 before extraction, and the caller's list is
                // changed in place. An empty list throws here and again in the catch block.
                originalTextList[0] = get_uft8(originalTextList[0].Replace("\r", "\r"));

                dictionary = Ruleobj.Dic_GetExtractList(originalTextList, RuleCode, RuleParameter);
                sw.Stop();
                times = sw.Elapsed.TotalMilliseconds;
            }
            catch (Exception ex)
            {
                // Retries after any failure, this time with every carriage return removed from the
                // first text only.
                originalTextList[0] = get_uft8(originalTextList[0].Replace("\r", ""));

                dictionary = Ruleobj.Dic_GetExtractList(originalTextList, RuleCode, RuleParameter);
                sw.Stop();
                times = sw.Elapsed.TotalMilliseconds;
                // If the retry returns an empty result, the first failure's message is thrown as a
                // plain Exception, losing its type and stack trace. A non-empty retry result is
                // returned as a normal result, and an exception from the retry itself propagates.
                if (dictionary.Count == 0)
                {
                    throw new Exception(ex.Message);
                }
            }
            return dictionary;
        }


        /// <summary>
        /// Round-trips the text through UTF-8 with the default replacement fallback. Well-formed
        /// text comes back unchanged, while a lone surrogate becomes U+FFFD instead of throwing.
        /// </summary>
        public static string get_uft8(string unicodeString) {

            UTF8Encoding utf8 = new UTF8Encoding();
            Byte[] encodedBytes = utf8.GetBytes(unicodeString);

            //解码
            String decodedString = utf8.GetString(encodedBytes);
            return decodedString;
        }



        /// <summary>
        /// 获取解析规则文本列表
        /// </summary>
        /// <param name="InfoCode">指定的采集信息项</param>
        /// <param name="originalTextList">原始文本</param>
        /// <param name="RuleParameter">解析规则参数</param>
        /// <returns></returns>
        public static List<string> GetParseRegCodeList(string InfoCode, List<string> originalTextList, string RuleParameter = "")
        {
            List<string> regList = new List<string>();

            // An empty rule code with InfoCode as the fourth argument selects extraction by
            // information item. The reg list is returned as the dictionary holds it, or an empty
            // list if that key is missing.
            Dictionary<string, List<string>> tmp = Ruleobj.Dic_GetExtractList(originalTextList, "", RuleParameter, InfoCode);

            if (tmp.ContainsKey("reg"))
            {
                regList = tmp["reg"];
            }

            return regList;
        }

        /// <summary>
        /// 获取解析规则文本列表
        /// </summary>
        /// <param name="InfoCode">解析规则Code</param>
        /// <param name="originalText">原始文本</param>
        /// <param name="RuleParameter">解析规则参数</param>
        /// <returns></returns>
        public static List<string> GetParseRegCodeList(string InfoCode, string originalText, string RuleParameter = "")
        {
            List<string> regList = new List<string>();
            List<string> originalTextList = new List<string>();
            originalTextList.Add(originalText);

            // Same lookup as the list overload, with the single text wrapped in a one-item list.
            Dictionary<string, List<string>> tmp = Ruleobj.Dic_GetExtractList(originalTextList, "", RuleParameter, InfoCode);

            if (tmp.ContainsKey("reg"))
            {
                regList = tmp["reg"];
            }

            return regList;
        }

        /// <summary>
        /// 获取Reg结果值
        /// </summary>
        /// <param name="InfoCode">解析规则Code</param>
        /// <param name="originalText">原始文本</param>
        /// <param name="RuleParameter">解析规则参数</param>
        /// <returns></returns>
        public static string GetParseRegCodeValue(string InfoCode, string originalText, string RuleParameter = "")
        {
            List<string> regList = new List<string>();
            List<string> originalTextList = new List<string>();
            string returnValue = "";
            originalTextList.Add(originalText);

            Dictionary<string, List<string>> tmp = Ruleobj.Dic_GetExtractList(originalTextList, "", RuleParameter, InfoCode);

            if (tmp.ContainsKey("reg"))
            {
                regList = tmp["reg"];
            }
            // Only the first reg match is kept; no match gives an empty string.
            if (regList.Count > 0)
            {
                returnValue = regList[0];
            }

            return returnValue;
        }

        public static List<string> GerParseReg(string RuleCode)
        {
            return Ruleobj.GetRegexsByRiu_id(RuleCode).ToList();

        }

        /// <summary>
        /// XML规则含关键词
        /// </summary>
        /// <param name="originalText"></param>
        /// <param name="XMLText"></param>
        /// <returns></returns>
        public static bool IsMatchKeyWordXML(string originalText, string XMLText)
        {
            bool returnBool = true;
            // Each element's text becomes a regex alternation, with ASCII and full-width commas
            // both turned into a bar, so a,b，c becomes a|b|c. Other characters keep their regex
            // meaning. An include passes when its pattern matches anywhere in the text, and an
            // exclude passes when it does not match.
            bool MatchOneXML(string mark, string OneXML, string originalTexttemp)
            {
                if (mark == "+")
                {
                    if (Regex.IsMatch(originalTexttemp, OneXML.Replace(',', '|').Replace('，', '|')))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (Regex.IsMatch(originalTexttemp, OneXML.Replace(',', '|').Replace('，', '|')))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched. Malformed XML throws
            // an XmlException out of the method.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(XMLText);

            XmlNodeList x1 = xmlDoc.GetElementsByTagName("include"); //需要添加的内容
            XmlNodeList x2 = xmlDoc.GetElementsByTagName("exclude");//需减去的内容

            // Every include and exclude element must pass. The && stops calling MatchOneXML after
            // the first failure, and XML with neither tag returns true. An element with empty text
            // gives an empty pattern, which matches any text.
            foreach (XmlNode itemX1 in x1)
            {

                returnBool = returnBool && MatchOneXML("+", itemX1.InnerText, originalText);
            }
            foreach (XmlNode itemX2 in x2)
            {
                returnBool = returnBool && MatchOneXML("-", itemX2.InnerText, originalText);
            }
            return returnBool;
        }

        /// <summary>
        /// 规则编码转RIUID
        /// </summary>
        /// <param name="regCode"></param>
        /// <returns></returns>
        public static string RegCodeToRIUID(string regCode)
        {
            return null;
        }

    }

}
