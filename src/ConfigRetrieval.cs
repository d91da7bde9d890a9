/*
 * Pushes settings-center values into an IConfigRetrieval store as soon as it is constructed. Init
 * first fetches database configs for a fixed pair of names, then two RabbitMQ properties, then one
 * entry per service in a fixed list. The per-service step, UpdateAppSettingInfo, repeats
 * ConfigManagerHandle's rules but writes through the injected store. Compared with
 * ConfigManagerHandle.Init, it adds the database connections and stores CommonPlatform as a
 * connection string. It also skips CaseInfoMQ and BatchCommunicate and leaves DataCollection out
 * of the service list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Soldera.SettingCenter.Core;

namespace soldera.largebatchmanage.common
{
    public class ConfigRetrieval
    {
         
          
        private ISettingCenter settingCenter;
        public IConfigRetrieval ConfigManagerHandle { get; }
        /// <summary>
        /// Each name is looked up with GetDbConfigInfo. The connection is stored under the
        /// InitialCatalog that comes back, not under the name in this array.
        /// </summary>
        private readonly string[] databaselist = new[] { "Soldera_JudgeDocSystem","SolderaCommonManage" };
        public ConfigRetrieval(IConfigRetrieval configManagerHandle , ISettingCenter _settingCenter)
        {
           
            settingCenter = _settingCenter;
            this.ConfigManagerHandle = configManagerHandle;
            // Init runs inside the constructor, so the store and the settings center must be
            // non-null, and any lookup exception aborts construction.
            Init();
        }


        public bool UpdateAppSettingInfo(string appstrkey)
        {

            switch (appstrkey.ToLower())
            {
                case "wordparseapi":

                    ApplicationInfoModel applicationInfo = settingCenter.GetApplicationInfo("WordParseAPI", "");
                    if (applicationInfo is null)
                    {
                        break;
                    }
                    var wordParseAPIApplicationInfo = applicationInfo.Properties.FirstOrDefault(row => { return row.Key.ToLower() == "loglevel"; });
                    if (wordParseAPIApplicationInfo.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                    {
                        break;
                    }
                    this.ConfigManagerHandle.SetAppSettingString("loglevel", wordParseAPIApplicationInfo.Value);
                    break;

                case "logstash":

                    ApplicationInfoModel logstashApplication = settingCenter.GetApplicationInfo("Logstash", "");
                    if (logstashApplication is null)
                    {
                        break;
                    }
                    Tuple<string, string> lsport = logstashApplication.Properties["port"];
                    string lstcpip = "tcp://" + logstashApplication.ServerIp + ":" + lsport.Item1;
                    this.ConfigManagerHandle.SetAppSettingString("logstash", new Tuple<string, string>(lstcpip, ""));
                    break;

                default:

                    ApplicationInfoModel otherApplicationInfo = settingCenter.GetApplicationInfo(appstrkey, "");
                    if (otherApplicationInfo != null)
                    {
                        string baseHost = "http://" + otherApplicationInfo.ServerIp + ":" + otherApplicationInfo.Properties["port"].Item1;

                        string apicode = otherApplicationInfo.Code; 
                                                                     
                        this.ConfigManagerHandle.SetAppSettingString(apicode, new Tuple<string, string>(baseHost, ""));

                    }
                    break;
            }
            return true;
        }

        private void Init()
        {
            foreach (var item in databaselist)
            {
                DbInfoModel dbInfoModel = settingCenter.GetDbConfigInfo(item);
                if (dbInfoModel != null)
                {
                    // The tuple overload is used, so DataSource survives as Item2 next to the
                    // connection string in Item1.
                    this.ConfigManagerHandle.SetConnectionString(dbInfoModel.InitialCatalog, new Tuple<string, string>(dbInfoModel.ConnectStr, dbInfoModel.DataSource));
                }

            }

            ApplicationInfoModel rabbitmqApplication = settingCenter.GetApplicationInfo("RabbitMQ", "");
            if (rabbitmqApplication is not null)
            {
                var CollectionAndAnalysisRabbitMQ = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "CollectionAndAnalysisMQ");
                if (!CollectionAndAnalysisRabbitMQ.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    this.ConfigManagerHandle.SetAppSettingString(CollectionAndAnalysisRabbitMQ.Key, CollectionAndAnalysisRabbitMQ.Value);
                }
                var CommonPlatformRabbitMQ = rabbitmqApplication.Properties.FirstOrDefault(mo => mo.Key == "CommonPlatform");
                if (!CommonPlatformRabbitMQ.Equals(default(KeyValuePair<string, Tuple<string, string>>)))
                {
                    // CommonPlatform goes into the connection-string store here, keyed by the
                    // property name.
                    this.ConfigManagerHandle.SetConnectionString(CommonPlatformRabbitMQ.Key, CommonPlatformRabbitMQ.Value);
                }
            }
            List<string> nameList = new List<string>() { "WordParseAPI", "Logstash", "SystemAPI", "Soldera.ElementCenterInfoquery", "Soldera.ElementCenterFileStore", "RuleParseServer", "FileManager", "OcrPdf", "LawDataBase", "ArtificialIntelligence" };

            foreach (var name in nameList)
            {
                // The return values are ignored. An exception for any name stops the loop and the
                // constructor.
                UpdateAppSettingInfo(name);
            }
           

        }
    }
} 
