// Stand-in for Soldera.SettingCenter.Core, the settings center client, which no registry serves,
// and for its server. It serves applications and databases by name from a JSON file of the form
// { "Applications": { name: ApplicationInfoModel }, "Databases": { name: DbInfoModel } }.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Soldera.SettingCenter.Core
{
    public interface ISettingCenter
    {
        ApplicationInfoModel GetApplicationInfo(string applicationName, string version);

        DbInfoModel GetDbConfigInfo(string databaseName);
    }

    public class ApplicationInfoModel
    {
        public string Code { get; set; }

        public string ServerIp { get; set; }

        public Dictionary<string, Tuple<string, string>> Properties { get; set; }
    }

    public class DbInfoModel
    {
        public string InitialCatalog { get; set; }

        public string ConnectStr { get; set; }

        public string DataSource { get; set; }
    }

    public class SettingCenter : ISettingCenter
    {
        private class ServedSettings
        {
            public Dictionary<string, ApplicationInfoModel> Applications { get; set; } = new Dictionary<string, ApplicationInfoModel>();

            public Dictionary<string, DbInfoModel> Databases { get; set; } = new Dictionary<string, DbInfoModel>();
        }

        private readonly ServedSettings served;

        public SettingCenter(string settingsFilePath)
        {
            served = JsonConvert.DeserializeObject<ServedSettings>(File.ReadAllText(settingsFilePath));
        }

        /// <summary>
        /// The version is accepted and not used. A name the file doesn't hold gives null.
        /// </summary>
        public ApplicationInfoModel GetApplicationInfo(string applicationName, string version)
        {
            ApplicationInfoModel application;
            return served.Applications.TryGetValue(applicationName, out application) ? application : null;
        }

        public DbInfoModel GetDbConfigInfo(string databaseName)
        {
            DbInfoModel database;
            return served.Databases.TryGetValue(databaseName, out database) ? database : null;
        }
    }
}
