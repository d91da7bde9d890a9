/*
 * Runs a console walk-through of the common library. It builds a ConfigManagerHandle from
 * appsettings.json and settingcenter.json, reads and changes settings through it, and loads a
 * second, empty handle through ConfigRetrieval. It then round-trips text and files through
 * Base64CodeHandle and FileEncryptDecrypt. Last, it writes a temporary SQLite rules database and
 * runs each RuleParseClass call on it. The SolderaCommonManage environment variable is set only
 * after that database exists and before the first RuleParseClass call, the only link between the
 * two.
 */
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
            // AppContext.BaseDirectory is the folder of the built program, so both JSON files and
            // rules-schema.sql must be copied beside the binaries; the working directory doesn't
            // matter.
            string baseDirectory = AppContext.BaseDirectory;
            // AddJsonFile without optional: true makes Build throw when appsettings.json is
            // missing.
            IConfiguration configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(baseDirectory, "appsettings.json")).Build();
            SettingCenter settingCenter = new SettingCenter(Path.Combine(baseDirectory, "settingcenter.json"));

            // The configuration, local values first, settings-center values over them.
            ConfigManagerHandle handle = new ConfigManagerHandle(configuration, settingCenter);
            // Appcode is read through the static GetConfigManagerHandle, which ConfigTests expect
            // to return the handle the constructor just built.
            Console.WriteLine("Appcode: " + ConfigManagerHandle.GetConfigManagerHandle.Appcode + ", IsLoadLocalDataConfig: " + handle.IsLoadLocalDataConfig);
            // A lower-case key works because the handle matches names in any case, as ConfigTests
            // show with "mode" and "Mode".
            Console.WriteLine("LogLevel (local Info, settings center Warning): " + handle.GetAppSettingString("loglevel"));
            Console.WriteLine("CollectionAndAnalysisMQ: " + handle.GetAppSettingString("CollectionAndAnalysisMQ"));
            // The key already exists, so the plain-string setter replaces its value; ConfigTests
            // show that this overload returns false and adds nothing for a key that is absent.
            handle.SetAppSettingString("LOGLEVEL", "Debug");
            // A new connection name is added here, and it can be read back under any case, such as
            // "reports".
            handle.SetConnectionString("Reports", "Data Source=reports.db");
            Console.WriteLine("Set loglevel: " + handle.GetAppSettingString("LogLevel") + ", Local: " + handle.GetConnectionString("LOCAL") + ", Reports: " + handle.GetConnectionString("reports"));
            // Re-reads WordParseAPI's properties from the settings center over the current values,
            // so the "Debug" set above can be replaced by the center's LogLevel.
            handle.UpdateAppSettingInfo("WordParseAPI");
            Console.WriteLine("Refreshed loglevel: " + handle.GetAppSettingString("loglevel") + ", logstash: " + handle.GetAppSettingString("logstash") + ", FileManagerApi: " + handle.GetAppSettingString("FileManagerApi"));
            // Properties serialize in declaration order, and null values are written rather than
            // left out.
            string json = ConfigManagerHandle.ReturnJsonString(new RiuParameterList { Riu_id = "R1", ParameterName = "MaxCount", ParameterValue = "10" });
            Console.WriteLine("JSON: " + json + " -> " + ConfigManagerHandle.ReturnJsonToModel<RiuParameterList>(json).ParameterName);

            // The databases and RabbitMQ entries loaded into a handle that is passed in.
            ConfigManagerHandle retrieved = new ConfigManagerHandle(new ConfigurationBuilder().Build(), settingCenter);
            // The constructor writes the settings center's databases and RabbitMQ entries into the
            // handle passed in. The call after it then refreshes the Logstash entry in that same
            // handle.
            new ConfigRetrieval(retrieved, settingCenter).UpdateAppSettingInfo("Logstash");
            // Databases are stored as connection strings named by their InitialCatalog, not by
            // their settings-center name, as RetrievalLoadsIntoTheHandlePassedIn shows.
            Console.WriteLine("Retrieved CommonManage: " + retrieved.GetConnectionString("CommonManage") + ", CommonPlatform: " + retrieved.GetConnectionString("CommonPlatform"));

            // Base64, text and file encryption.
            string base64 = Base64CodeHandle.EnDataBase64("案卷 batch 7");
            // Input that isn't Base64 comes back unchanged instead of throwing, so a bad value
            // can't be told apart from plain text by the result alone.
            Console.WriteLine("Base64: " + base64 + " -> " + Base64CodeHandle.DeCodeBase64new(65001, base64) + ", bad input: " + Base64CodeHandle.DeCodeBase64new(65001, "#not base64#"));
            string cipher = FileEncryptDecrypt.EncryptContentToContent("secret text");
            Console.WriteLine("Encrypted text: " + cipher + " -> " + FileEncryptDecrypt.GetDecryptContentToContent(cipher));
            // GetTempFileName creates an empty file and returns its path.
            string plainFile = Path.GetTempFileName();
            string cipherFile = Path.GetTempFileName();
            File.WriteAllText(plainFile, "secret file");
            // The encrypted file holds text, so File.ReadAllText below can print it.
            FileEncryptDecrypt.EncryptFileToFile(plainFile, cipherFile);
            FileEncryptDecrypt.GetDecryptFilePath(cipherFile, plainFile + ".out");
            Console.WriteLine("Encrypted file: " + File.ReadAllText(cipherFile) + " -> " + File.ReadAllText(plainFile + ".out"));

            // A rules database made from stubs/rules-schema.sql, and the setting that points at it.
            string rulesDatabase = Path.Combine(Path.GetTempPath(), "example-rules-" + Guid.NewGuid().ToString("N") + ".db");
            // The using block closes this connection before RuleParseClass opens its own.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + rulesDatabase))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // The schema script and both inserts run as one command. VALUES are positional:
                // rule id, information item, pattern for Riu_Regex, and rule id, name, value for
                // Riu_ParameterList.
                command.CommandText = File.ReadAllText(Path.Combine(baseDirectory, "rules-schema.sql"))
                    + "INSERT INTO Riu_Regex VALUES (@rule, @amountItem, @amount), (@rule, @dateItem, @date);"
                    + "INSERT INTO Riu_ParameterList VALUES (@rule, @parameterName, @parameterValue);";
                command.Parameters.AddWithValue("@rule", "Money");
                command.Parameters.AddWithValue("@amountItem", "Amount");
                // This pattern has one group, so extraction yields only the number ("120"), while
                // the date pattern has none and yields the whole match.
                command.Parameters.AddWithValue("@amount", @"(\d+) yuan");
                command.Parameters.AddWithValue("@dateItem", "Date");
                command.Parameters.AddWithValue("@date", @"\d{4}-\d{2}-\d{2}");
                command.Parameters.AddWithValue("@parameterName", "Currency");
                command.Parameters.AddWithValue("@parameterValue", "CNY");
                command.ExecuteNonQuery();
            }
            Environment.SetEnvironmentVariable("SolderaCommonManage", "Data Source=" + rulesDatabase);
            string text = "Paid 120 yuan on 2026-12-13, and 30 yuan later.";
            // Indexing [0] needs at least one parameter row; rule Money has exactly one, Currency
            // = CNY.
            RiuParameterList parameter = RuleParseClass.GetConfigList("Money")[0];
            Console.WriteLine("Money parameter: " + parameter.ParameterName + " = " + parameter.ParameterValue);
            // Patterns run in the order their rows were inserted, each over the whole text: the
            // amount pattern gives 120 and 30, then the date pattern gives 2026-12-13.
            Console.WriteLine("GetParseList: " + string.Join(", ", RuleParseClass.GetParseList("Money", text)));
            // Values from every text go under the single key "reg": 120, 30 and 2026-12-13 from
            // the first text, then 5 from "5 yuan".
            Console.WriteLine("GetParseDicList: " + string.Join(", ", RuleParseClass.GetParseDicList("Money", new List<string> { text, "5 yuan" })["reg"]));
            // These calls pick patterns by information item rather than by rule.
            // GetParseRegCodeValue gives only the first match ("2026-12-13") or "" when none.
            Console.WriteLine("GetParseRegCodeList Amount: " + string.Join(", ", RuleParseClass.GetParseRegCodeList("Amount", text)) + ", first Date: " + RuleParseClass.GetParseRegCodeValue("Date", text));
            Console.WriteLine("GerParseReg: " + string.Join("  ", RuleParseClass.GerParseReg("Money")));
            // Each include element needs at least one of its comma-separated words in the text,
            // and no exclude word may appear: "Paid" is present and "refund" is not, so this gives
            // true.
            Console.WriteLine("IsMatchKeyWordXML: " + RuleParseClass.IsMatchKeyWordXML(text, "<rule><include>Paid,Received</include><exclude>refund</exclude></rule>"));
        }
    }
}
