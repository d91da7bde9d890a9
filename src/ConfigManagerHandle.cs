/*
 * Builds an in-memory, case-insensitive store of app settings and connection strings for the
 * process. The constructor can first copy the appSettings and connectionStrings sections of the
 * local configuration. Init then pulls entries from the settings center: several RabbitMQ
 * properties, plus one endpoint or value per service in a fixed list. Each of these is written
 * through the Set methods, so it overwrites any local value with the same key. Keys are
 * lower-cased on every read and write, and each value is a tuple whose first item is what the
 * getters return. The constructed instance is also published through a static property for code
 * that has no injected reference.
 */
using Soldera.SettingCenter.Core;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace soldera.largebatchmanage.common
{
    public class ConfigManagerHandle : IConfigRetrieval
    {
        /// <summary>
        /// Holds the most recently constructed instance and is null until a constructor runs. It is
        /// assigned before Init, so code reached during Init already sees this instance.
        /// </summary>
        private static ConfigManagerHandle _configManagerHandle;
        public static ConfigManagerHandle GetConfigManagerHandle { get { return _configManagerHandle; } }

        /// <summary>
        /// Keys are lower-cased connection names. Item1 is the connection string. Item2 is filled
        /// only by the tuple overload of SetConnectionString and is otherwise an empty string.
        /// </summary>
        private ConcurrentDictionary<string, Tuple<string, string>> concurrentConnectionStringDic = new ConcurrentDictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Keys are lower-cased setting names, and Item1 is the value returned by
        /// GetAppSettingString. Item2 is an empty string for every entry, because the tuple
        /// overload of SetAppSettingString discards the caller's Item2 and the string overload
        /// keeps the old one.
        /// </summary>
        private ConcurrentDictionary<string, Tuple<string, string>> appSettingDic = new ConcurrentDictionary<string, Tuple<string, string>>();

        private ISettingCenter settingCenter;
        public ConfigManagerHandle(IConfiguration configuration, ISettingCenter center)
        {

            _configManagerHandle = this;
            this.settingCenter = center;
            this.Appcode = configuration["appSettings:ApplicationCode"];
            // Convert.ToBoolean turns a missing key (null) into false, so local settings are
            // loaded by default. Any text other than true or false, in any letter case, throws a
            // FormatException here and stops construction.
            this.IsLoadLocalDataConfig = Convert.ToBoolean(configuration["appSettings:IsLoadLocalDataConfig"]);
            // Local appSettings and connectionStrings are copied only when IsLoadLocalDataConfig
            // is false. Values from the settings center in Init() are applied afterwards and
            // overwrite matching keys.
            if (!IsLoadLocalDataConfig)
            {
                IEnumerable<IConfigurationSection> appset = configuration.GetSection("appSettings").GetChildren();
                if (appset != null)
                {
                    foreach (IConfigurationSection itemsett in appset)
                    {
                        // The update delegate simply yields the new tuple, so a later entry with
                        // the same lower-cased key wins.
                        appSettingDic.AddOrUpdate(itemsett.Key.ToLower(), new Tuple<string, string>(itemsett.Value, ""), (key, returnvalue) => returnvalue = new Tuple<string, string>(itemsett.Value, ""));
                    }
                }
                IEnumerable<IConfigurationSection> connectionset = configuration.GetSection("connectionStrings").GetChildren();
                if (connectionset != null)
                {
                    foreach (IConfigurationSection itemcon in connectionset)
                    {
                        concurrentConnectionStringDic.AddOrUpdate(itemcon.Key.ToLower(), new Tuple<string, string>(itemcon.Value, ""), (key, returnvalue) => returnvalue = new Tuple<string, string>(itemcon.Value, ""));

                    }
                }
            }

            // Init must run after the local copy so that settings-center values replace local ones
            // with the same lower-cased key.
            Init();
        }

        public enum PlatFormName
        {
            analysistool,
            wordparse_analysisapi,
            wordparse_analysisservice,
            wordparse_commoncapacitysupport,
        }


        /// <summary>
        /// 解析线程数
        /// </summary>
        public int AnalysisThreadCount { get;  set; }
        /// <summary>
        /// 案卷优化线程数
        /// </summary>
        public int CaseOptimizeThreadCount { get;  set; }

        /// <summary>
        /// 配置中心
        /// </summary>
        public string Settingcenter { get;   }

        /// <summary>
        /// 应用编码
        /// </summary>
        public string Appcode { get;   }

        /// <summary>
        /// 是否加载本地配置文件
        /// </summary>
        public bool IsLoadLocalDataConfig { get;  }


        /// <summary>
        /// 将对象转换为Json字符串
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>Json字符串</returns>
        public static string ReturnJsonString(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
        /// <summary>
        /// 将Json字符串转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T ReturnJsonToModel<T>(string obj)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(obj);
        }

        public string GetAppSettingString(string appstrkey)
        {
            // A null key throws a NullReferenceException here. An unknown key returns string.Empty
            // rather than null, so callers cannot tell a missing setting from an empty one.
            appstrkey = appstrkey.ToLower();
            if (appSettingDic.ContainsKey(appstrkey))
            {
                return appSettingDic[appstrkey].Item1;
            }

            return string.Empty;
        }

        public string GetConnectionString(string connectionName)
        {
            // Follows the same rules as GetAppSettingString: the lookup is lower-cased and the
            // result is string.Empty when the name is absent.
            connectionName = connectionName.ToLower();
            if (concurrentConnectionStringDic.ContainsKey(connectionName))
            {
                return concurrentConnectionStringDic[connectionName].Item1;
            }
            return string.Empty;
        }

        public string GetLogPath()
        {
            return baseLogPath;
        }

        public bool SetAppSettingString(string appstrkey, string appstrkeyValue)
        {
            // Only existing keys are changed. An unknown key returns false and adds nothing,
            // unlike the string overload of SetConnectionString.
            appstrkey = appstrkey.ToLower();
            if (appSettingDic.ContainsKey(appstrkey))
            {
                var oldvalue = appSettingDic[appstrkey];
                // TryUpdate replaces the entry only if it still equals the tuple just read, and it
                // keeps that tuple's Item2. The method returns true in either case.
                appSettingDic.TryUpdate(appstrkey, new Tuple<string, string>(appstrkeyValue, oldvalue.Item2), oldvalue);

                return true;
            }
            return false;
        }

        public bool SetConnectionString(string connectionName, string connectionValue)
        {
            // An existing name keeps its Item2 and gets a new Item1. An unknown name is added with
            // an empty Item2, so this overload returns true on both paths.
            if (concurrentConnectionStringDic.ContainsKey(connectionName.ToLower()))
            {
                var oldvalue = concurrentConnectionStringDic[connectionName.ToLower()];
                concurrentConnectionStringDic.TryUpdate(connectionName.ToLower(), new Tuple<string, string>(connectionValue, oldvalue.Item2), oldvalue);
                return true;
            }
            else
            {
                concurrentConnectionStringDic.AddOrUpdate(connectionName.ToLower(), new Tuple<string, string>(connectionValue, ""), (key, returnvalue) => returnvalue = new Tuple<string, string>(connectionValue, ""));
                return true;
            }

        }
        public bool SetConnectionString(string connectionName, Tuple<string, string> connectionValue)
        {
            // Stores the caller's tuple whole, so Item2 is kept. When ConfigRetrieval calls this,
            // Item2 holds the data source.
            concurrentConnectionStringDic.AddOrUpdate(connectionName.ToLower(), connectionValue, (key, returnvalue) => returnvalue = connectionValue);
            return true;
        }
        public bool SetAppSettingString(string appstrkey, Tuple<string, string> appstrkeyValue)
        {
            // Unlike the connection overload, this adds or replaces the entry but keeps only
            // Item1, storing an empty Item2.
            appSettingDic.AddOrUpdate(appstrkey.ToLower(), new Tuple<string, string>(appstrkeyValue.Item1, ""), (key, returnvalue) => returnvalue = new Tuple<string, string>(appstrkeyValue.Item1, ""));

            return true;
        }

        private string baseLogPath = string.Empty;

        public string GetRemoteFileContent(string sysCode, string modelPath, string fileName, string fileType)
        {
            return "";
        }

        public bool UpdateAppSettingInfo(string appstrkey)
        {

            // The switch compares the lower-cased name. The settings center is queried with fixed
            // casing in the first two cases and with the caller's casing in the default case.
            switch (appstrkey.ToLower())
            {
                case "wordparseapi":

                    ApplicationInfoModel applicationInfo = settingCenter.GetApplicationInfo("WordParseAPI", "");
                    if (applicationInfo is null)
                    {
                        break;
                    }
                    // The property name is matched case-insensitively. When it is absent,
                    // FirstOrDefault yields a default pair, the Equals check below catches it, and
                    // nothing is stored.
                    var wordParseAPIApplicationInfo = applicationInfo.Properties.FirstOrDefault(row => { return row.Key.ToLower() == "loglevel"; });
                    if (wordParseAPIApplicationInfo.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                    {
                        break;
                    }
                    // Only Item1 of the property tuple survives, and it is stored under loglevel.
                    SetAppSettingString("loglevel", wordParseAPIApplicationInfo.Value);
                    break;

                case "logstash":

                    ApplicationInfoModel logstashApplication = settingCenter.GetApplicationInfo("Logstash", "");
                    if (logstashApplication is null)
                    {
                        break;
                    }
                    // The indexer throws if the service has no "port" property. Init does not
                    // catch it, so the constructor fails.
                    Tuple<string, string> lsport = logstashApplication.Properties["port"];
                    string lstcpip = "tcp://" + logstashApplication.ServerIp + ":" + lsport.Item1;
                    SetAppSettingString("logstash", new Tuple<string, string>(lstcpip, ""));
                    break;

                default:

                    // The requested name is used only for the lookup. The result is stored under
                    // the service's Code, so a service whose Code differs from its name lands
                    // under that other key. A missing port property throws here, as in the
                    // Logstash case.
                    ApplicationInfoModel otherApplicationInfo = settingCenter.GetApplicationInfo(appstrkey, "");
                    if (otherApplicationInfo != null)
                    {
                        string baseHost = "http://" + otherApplicationInfo.ServerIp + ":" + otherApplicationInfo.Properties["port"].Item1 ;

                        string apicode = otherApplicationInfo.Code;
                        SetAppSettingString(apicode, new Tuple<string, string>(baseHost, ""));

                    }
                    break;
            }
            // Returns true whether or not anything was stored; failures surface only as
            // exceptions.
            return true;
        }

        private void Init()
        {
            ApplicationInfoModel rabbitmqApplication = settingCenter.GetApplicationInfo("RabbitMQ", "");
            if (rabbitmqApplication is not null)
            {
                // These property keys are matched exactly and case-sensitively, unlike the
                // loglevel lookup.
                var CollectionAndAnalysisRabbitMQ = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "CollectionAndAnalysisMQ");
                if (!CollectionAndAnalysisRabbitMQ.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    SetAppSettingString(CollectionAndAnalysisRabbitMQ.Key, CollectionAndAnalysisRabbitMQ.Value);
                }
                var CommonPlatformRabbitMQ = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "CommonPlatform");
                if (!CommonPlatformRabbitMQ.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    SetAppSettingString(CommonPlatformRabbitMQ.Key, CommonPlatformRabbitMQ.Value);
                }
                var CaseInfoVhHost = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "CaseInfoMQ");
                if (!CaseInfoVhHost.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    // The CaseInfoMQ property is stored under a different name, caseinfovhhost.
                    SetAppSettingString("CaseInfoVhHost", CaseInfoVhHost.Value);
                }
                var BatchCommunicateMQ = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "BatchCommunicate");
                if (!BatchCommunicateMQ.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    SetAppSettingString(BatchCommunicateMQ.Key, BatchCommunicateMQ.Value);
                }

            }
            // Services are written in list order, so a later service whose Code lower-cases to the
            // same key as an earlier one overwrites it.
            List<string> nameList = new List<string>() { "WordParseAPI", "Logstash", "SystemAPI", "Soldera.ElementCenterInfoquery", "Soldera.ElementCenterFileStore", "RuleParseServer", "FileManager", "OcrPdf", "LawDataBase", "ArtificialIntelligence", "DataCollection" };

            foreach (var name in nameList)
            {
                // Names are processed in list order. An exception stops the loop and is
                // thrown from the constructor.
                UpdateAppSettingInfo(name);
            }

           
        }
    }
}
