/*
 * One rule parameter row, as RuleParseClass.GetConfigList returns it: rule id, name and value.
 */
namespace soldera.largebatchmanage.Model.SolderaCommonManage
{
    /// <summary>
    /// 解析规则计算参数
    /// </summary>
    public class RiuParameterList
    {
        public string Riu_id { get; set; }

        public string ParameterName { get; set; }

        public string ParameterValue { get; set; }
    }
}
