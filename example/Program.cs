using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using soldera.largebatchmanage.common;
using soldera.largebatchmanage.Model.SolderaCommonManage;
using Soldera.SettingCenter.Core;

namespace soldera.largebatchmanage.common.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string baseDirectory = AppContext.BaseDirectory;
            IConfiguration configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(baseDirectory, "appsettings.json")).Build();
            SettingCenter settingCenter = new SettingCenter(Path.Combine(baseDirectory, "settingcenter.json"));

            // J4 to J7: the configuration, local values first, settings-center values over them.
            ConfigManagerHandle handle = new ConfigManagerHandle(configuration, settingCenter);
            Console.WriteLine("J4 Appcode: " + ConfigManagerHandle.GetConfigManagerHandle.Appcode + ", IsLoadLocalDataConfig: " + handle.IsLoadLocalDataConfig);
            Console.WriteLine("J4 LogLevel (local Info, settings center Warning): " + handle.GetAppSettingString("loglevel"));
            Console.WriteLine("J4 CollectionAndAnalysisMQ: " + handle.GetAppSettingString("CollectionAndAnalysisMQ"));
            handle.SetAppSettingString("LOGLEVEL", "Debug");
            handle.SetConnectionString("Reports", "Data Source=reports.db");
            Console.WriteLine("J5 loglevel: " + handle.GetAppSettingString("LogLevel") + ", Local: " + handle.GetConnectionString("LOCAL") + ", Reports: " + handle.GetConnectionString("reports"));
            handle.UpdateAppSettingInfo("WordParseAPI");
            Console.WriteLine("J6 loglevel refreshed: " + handle.GetAppSettingString("loglevel") + ", logstash: " + handle.GetAppSettingString("logstash") + ", FileManagerApi: " + handle.GetAppSettingString("FileManagerApi"));
            string json = ConfigManagerHandle.ReturnJsonString(new RiuParameterList { Riu_id = "R1", ParameterName = "MaxCount", ParameterValue = "10" });
            Console.WriteLine("J7 " + json + " -> " + ConfigManagerHandle.ReturnJsonToModel<RiuParameterList>(json).ParameterName);

            // J8: the databases and RabbitMQ entries loaded into a handle that is passed in.
            ConfigManagerHandle retrieved = new ConfigManagerHandle(new ConfigurationBuilder().Build(), settingCenter);
            new ConfigRetrieval(retrieved, settingCenter).UpdateAppSettingInfo("Logstash");
            Console.WriteLine("J8 CommonManage: " + retrieved.GetConnectionString("CommonManage") + ", CommonPlatform: " + retrieved.GetConnectionString("CommonPlatform"));

            // J1 to J3: Base64, text and file encryption.
            string base64 = Base64CodeHandle.EnDataBase64("案卷 batch 7");
            Console.WriteLine("J1 " + base64 + " -> " + Base64CodeHandle.DeCodeBase64new(65001, base64) + ", bad input: " + Base64CodeHandle.DeCodeBase64new(65001, "#not base64#"));
            string cipher = FileEncryptDecrypt.EncryptContentToContent("secret text");
            Console.WriteLine("J2 " + cipher + " -> " + FileEncryptDecrypt.GetDecryptContentToContent(cipher));
            string plainFile = Path.GetTempFileName();
            string cipherFile = Path.GetTempFileName();
            File.WriteAllText(plainFile, "secret file");
            FileEncryptDecrypt.EncryptFileToFile(plainFile, cipherFile);
            FileEncryptDecrypt.GetDecryptFilePath(cipherFile, plainFile + ".out");
            Console.WriteLine("J3 " + File.ReadAllText(cipherFile) + " -> " + File.ReadAllText(plainFile + ".out"));

            // J9 to J14: a rules database made from stubs/rules-schema.sql, and the setting that points at it.
            string rulesDatabase = Path.Combine(Path.GetTempPath(), "example-rules-" + Guid.NewGuid().ToString("N") + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + rulesDatabase))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(baseDirectory, "rules-schema.sql"))
                    + "INSERT INTO Riu_Regex VALUES (@rule, @amountItem, @amount), (@rule, @dateItem, @date);"
                    + "INSERT INTO Riu_ParameterList VALUES (@rule, @parameterName, @parameterValue);";
                command.Parameters.AddWithValue("@rule", "Money");
                command.Parameters.AddWithValue("@amountItem", "Amount");
                command.Parameters.AddWithValue("@amount", @"(\d+) yuan");
                command.Parameters.AddWithValue("@dateItem", "Date");
                command.Parameters.AddWithValue("@date", @"\d{4}-\d{2}-\d{2}");
                command.Parameters.AddWithValue("@parameterName", "Currency");
                command.Parameters.AddWithValue("@parameterValue", "CNY");
                command.ExecuteNonQuery();
            }
            Environment.SetEnvironmentVariable("SolderaCommonManage", "Data Source=" + rulesDatabase);
            string text = "Paid 120 yuan on 2026-12-13, and 30 yuan later.";
            RiuParameterList parameter = RuleParseClass.GetConfigList("Money")[0];
            Console.WriteLine("J9 Money parameter: " + parameter.ParameterName + " = " + parameter.ParameterValue);
            Console.WriteLine("J10 " + string.Join(", ", RuleParseClass.GetParseList("Money", text)));
            Console.WriteLine("J11 " + string.Join(", ", RuleParseClass.GetParseDicList("Money", new List<string> { text, "5 yuan" })["reg"]));
            Console.WriteLine("J12 Amount: " + string.Join(", ", RuleParseClass.GetParseRegCodeList("Amount", text)) + ", first Date: " + RuleParseClass.GetParseRegCodeValue("Date", text));
            Console.WriteLine("J13 " + string.Join("  ", RuleParseClass.GerParseReg("Money")));
            Console.WriteLine("J14 " + RuleParseClass.IsMatchKeyWordXML(text, "<rule><include>Paid,Received</include><exclude>refund</exclude></rule>"));
        }
    }
}
