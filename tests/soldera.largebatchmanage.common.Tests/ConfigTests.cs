/*
 * Tests ConfigManagerHandle and ConfigRetrieval against a settings center read from a temporary
 * JSON file and an in-memory local configuration. Each test builds a fresh handle, and the
 * constructor makes that handle the one the static GetConfigManagerHandle returns. App,
 * Applications, Center and Local supply the four applications and one database the loaders read.
 * The asserts fix the lookup rules: names match in any case, a missing name gives "", and
 * settings-center values override local ones. A served application that lacks an expected property
 * throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using soldera.largebatchmanage.common;
using soldera.largebatchmanage.Model.SolderaCommonManage;
using Soldera.SettingCenter.Core;
using Xunit;

namespace soldera.largebatchmanage.common.Tests
{
    /// <summary>
    /// One class, so that tests of the static GetConfigManagerHandle never run side by side.
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// Takes keysAndValues two at a time as name and value, so App("Logstash", "port", "5044")
        /// gives Properties["port"] = ("5044", "second"). An odd count throws
        /// IndexOutOfRangeException on the last name. Every Item2 is "second", so the asserts show
        /// the loaders read Item1.
        /// </summary>
        private static ApplicationInfoModel App(string code, params string[] keysAndValues)
        {
            ApplicationInfoModel application = new ApplicationInfoModel { Code = code, ServerIp = "127.0.0.1", Properties = new Dictionary<string, Tuple<string, string>>() };
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                application.Properties.Add(keysAndValues[i], new Tuple<string, string>(keysAndValues[i + 1], "second"));
            }
            return application;
        }

        /// <summary>
        /// SystemAPI is served with the Code "SystemApiCode", unlike its dictionary name, and
        /// "SystemApiCode" is the setting name the tests read.
        /// </summary>
        private static Dictionary<string, ApplicationInfoModel> Applications()
        {
            return new Dictionary<string, ApplicationInfoModel>
            {
                ["RabbitMQ"] = App("RabbitMQ", "CollectionAndAnalysisMQ", "amqp://collect", "CommonPlatform", "amqp://common", "CaseInfoMQ", "amqp://case", "BatchCommunicate", "amqp://batch"),
                ["WordParseAPI"] = App("WordParseAPI", "LogLevel", "Debug"),
                ["Logstash"] = App("Logstash", "port", "5044"),
                ["SystemAPI"] = App("SystemApiCode", "port", "8080"),
            };
        }

        /// <summary>
        /// Serves one database, under the name SolderaCommonManage, whose InitialCatalog
        /// CommonManageDb is the name its connection string is stored under.
        /// </summary>
        private static SettingCenter Center(Dictionary<string, ApplicationInfoModel> applications)
        {
            string path = Path.GetTempFileName();
            DbInfoModel database = new DbInfoModel { InitialCatalog = "CommonManageDb", ConnectStr = "Data Source=rules.db", DataSource = "rules.db" };
            File.WriteAllText(path, JsonConvert.SerializeObject(new { Applications = applications, Databases = new { SolderaCommonManage = database } }));
            return new SettingCenter(path);
        }

        /// <summary>
        /// Values go in as strings because an in-memory configuration holds only strings, so the
        /// flag is passed as "true" or "false".
        /// </summary>
        private static IConfiguration Local(string isLoadLocalDataConfig)
        {
            return new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["appSettings:ApplicationCode"] = "App1",
                ["appSettings:IsLoadLocalDataConfig"] = isLoadLocalDataConfig,
                ["appSettings:Mode"] = "local",
                ["appSettings:LogLevel"] = "Info",
                ["connectionStrings:Main"] = "Data Source=main.db",
            }).Build();
        }

        [Fact]
        public void LoadsLocalThenSettingCenterValues()
        {
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("false"), Center(Applications()));

            Assert.Same(handle, ConfigManagerHandle.GetConfigManagerHandle);
            Assert.Equal("App1", handle.Appcode);
            Assert.False(handle.IsLoadLocalDataConfig);
            Assert.Equal("local", handle.GetAppSettingString("mode"));
            Assert.Equal("Data Source=main.db", handle.GetConnectionString("main"));
            // The local LogLevel "Info" is overridden by WordParseAPI's "Debug".
            Assert.Equal("Debug", handle.GetAppSettingString("LogLevel"));
            Assert.Equal("amqp://common", handle.GetAppSettingString("CommonPlatform"));
            // The setting CaseInfoVhHost carries RabbitMQ's CaseInfoMQ value, so a setting name
            // need not equal its property name.
            Assert.Equal("amqp://case", handle.GetAppSettingString("CaseInfoVhHost"));
            Assert.Equal("tcp://127.0.0.1:5044", handle.GetAppSettingString("logstash"));
            Assert.Equal("http://127.0.0.1:8080", handle.GetAppSettingString("SystemApiCode"));
        }

        [Fact]
        public void LeavesLocalSettingsOutWhenIsLoadLocalDataConfig()
        {
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("true"), Center(Applications()));

            Assert.True(handle.IsLoadLocalDataConfig);
            // With the flag true, local appSettings and connection strings are not loaded, yet
            // settings-center values still are.
            Assert.Equal("", handle.GetAppSettingString("Mode"));
            Assert.Equal("", handle.GetConnectionString("Main"));
            Assert.Equal("amqp://collect", handle.GetAppSettingString("CollectionAndAnalysisMQ"));
        }

        [Fact]
        public void SetsSettingsAndConnectionStringsInAnyCase()
        {
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("false"), Center(Applications()));

            Assert.True(handle.SetAppSettingString("MODE", "changed"));
            Assert.Equal("changed", handle.GetAppSettingString("Mode"));
            // The plain-string overload only changes an existing key. The Tuple overload below
            // adds a key that doesn't exist yet.
            Assert.False(handle.SetAppSettingString("Absent", "value"));
            Assert.Equal("", handle.GetAppSettingString("absent"));
            Assert.True(handle.SetAppSettingString("Added", new Tuple<string, string>("new", "")));
            Assert.Equal("new", handle.GetAppSettingString("ADDED"));

            // SetConnectionString adds or replaces under either overload, and each call here
            // returns true.
            Assert.True(handle.SetConnectionString("MAIN", "Data Source=other.db"));
            Assert.True(handle.SetConnectionString("Second", "Data Source=second.db"));
            Assert.True(handle.SetConnectionString("Third", new Tuple<string, string>("Data Source=third.db", "third.db")));
            Assert.Equal("Data Source=other.db", handle.GetConnectionString("main"));
            Assert.Equal("Data Source=second.db", handle.GetConnectionString("SECOND"));
            Assert.Equal("Data Source=third.db", handle.GetConnectionString("third"));
        }

        [Fact]
        public void RefreshesOneServiceFromSettingCenter()
        {
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("false"), Center(Applications()));
            handle.SetAppSettingString("loglevel", "stale");
            handle.SetAppSettingString("logstash", "stale");
            handle.SetAppSettingString("SystemApiCode", "stale");

            // The upper-case name still finds WordParseAPI, and each refresh overwrites the
            // "stale" values set above.
            handle.UpdateAppSettingInfo("WORDPARSEAPI");
            handle.UpdateAppSettingInfo("Logstash");
            handle.UpdateAppSettingInfo("SystemAPI");

            Assert.Equal("Debug", handle.GetAppSettingString("loglevel"));
            Assert.Equal("tcp://127.0.0.1:5044", handle.GetAppSettingString("logstash"));
            Assert.Equal("http://127.0.0.1:8080", handle.GetAppSettingString("SystemApiCode"));
        }

        [Fact]
        public void ASettingCenterErrorIsThrownByBothLoaders()
        {
            Dictionary<string, ApplicationInfoModel> applications = Applications();
            // Logstash without a "port" property is what makes both loaders throw.
            applications["Logstash"] = App("Logstash");
            // An empty settings center builds without error, so a missing application is tolerated
            // while a missing property is not.
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("false"), Center(new Dictionary<string, ApplicationInfoModel>()));

            Assert.Throws<KeyNotFoundException>(() => new ConfigManagerHandle(Local("false"), Center(applications)));
            Assert.Throws<KeyNotFoundException>(() => new ConfigRetrieval(handle, Center(applications)));
        }

        [Fact]
        public void ObjectRoundTripsThroughJson()
        {
            RiuParameterList parameter = new RiuParameterList { Riu_id = "R1", ParameterName = "MaxCount" };

            string json = ConfigManagerHandle.ReturnJsonString(parameter);

            // Null properties are kept in the JSON, and the order follows the class declaration.
            Assert.Equal("{\"Riu_id\":\"R1\",\"ParameterName\":\"MaxCount\",\"ParameterValue\":null}", json);
            Assert.Equal("MaxCount", ConfigManagerHandle.ReturnJsonToModel<RiuParameterList>(json).ParameterName);
        }

        [Fact]
        public void RetrievalLoadsIntoTheHandlePassedIn()
        {
            // A true flag and an empty settings center leave the handle empty, so every value
            // asserted below comes from ConfigRetrieval.
            ConfigManagerHandle handle = new ConfigManagerHandle(Local("true"), Center(new Dictionary<string, ApplicationInfoModel>()));
            ConfigRetrieval retrieval = new ConfigRetrieval(handle, Center(Applications()));

            Assert.Equal("Data Source=rules.db", handle.GetConnectionString("CommonManageDb"));
            Assert.Equal("", handle.GetConnectionString("SolderaCommonManage"));
            // RabbitMQ's CommonPlatform is stored as a connection string and not as a setting,
            // while CollectionAndAnalysisMQ is stored as a setting.
            Assert.Equal("amqp://common", handle.GetConnectionString("CommonPlatform"));
            Assert.Equal("", handle.GetAppSettingString("CommonPlatform"));
            Assert.Equal("amqp://collect", handle.GetAppSettingString("CollectionAndAnalysisMQ"));
            Assert.Equal("http://127.0.0.1:8080", handle.GetAppSettingString("SystemApiCode"));

            handle.SetAppSettingString("loglevel", "stale");
            // The refresh through the retrieval object writes into the handle it was given.
            retrieval.UpdateAppSettingInfo("WordParseAPI");
            Assert.Equal("Debug", handle.GetAppSettingString("loglevel"));
        }
    }
}
