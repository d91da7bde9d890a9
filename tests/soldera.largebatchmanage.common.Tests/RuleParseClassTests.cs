/*
 * Tests RuleParseClass against a SQLite rules database. The static constructor builds it from
 * rules-schema.sql and points the SolderaCommonManage environment variable at it before any test
 * runs. Rule R1 has an amount pattern with one group, a date pattern with none and one parameter.
 * Rule BAD holds a pattern that can't be parsed, which drives the failure path. The tests cover
 * parameters, extraction by rule and by information item, the order of values, reuse of the
 * database client and XML keyword rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using FreeSql;
using Microsoft.Data.Sqlite;
using Soldera.AnalysisRuleInfoUnit.Core.InterfaceHandle;
using soldera.largebatchmanage.common;
using soldera.largebatchmanage.Model.SolderaCommonManage;
using Xunit;

namespace soldera.largebatchmanage.common.Tests
{
    /// <summary>
    /// RuleParseClass reads the setting SolderaCommonManage once, so every test here shares the
    /// one rules database that the static constructor makes.
    /// </summary>
    public class RuleParseClassTests
    {
        /// <summary>
        /// The amount pattern finds "120" and "30" here and the date pattern finds "2026-12-13".
        /// </summary>
        private const string Text = "name: Alice, amount 120 on 2026-12-13, amount 30";

        static RuleParseClassTests()
        {
            // A new file name per run keeps test runs from sharing rules.
            string path = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N") + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                Execute(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rules-schema.sql")));
                Execute(connection, "INSERT INTO Riu_Regex VALUES (@p0, @p1, @p2)", "R1", "Amount", @"amount (\d+)");
                Execute(connection, "INSERT INTO Riu_Regex VALUES (@p0, @p1, @p2)", "R1", "Date", @"\d{4}-\d{2}-\d{2}");
                // "(unclosed" is not a valid regular expression, so matching with it throws
                // RegexParseException.
                Execute(connection, "INSERT INTO Riu_Regex VALUES (@p0, @p1, @p2)", "BAD", "Bad", "(unclosed");
                Execute(connection, "INSERT INTO Riu_ParameterList VALUES (@p0, @p1, @p2)", "R1", "MaxCount", "10");
            }
            // Set only after all rows are written, so the rules are complete when RuleParseClass
            // first reads this setting.
            Environment.SetEnvironmentVariable("SolderaCommonManage", "Data Source=" + path);
        }

        private static void Execute(SqliteConnection connection, string sql, params string[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            command.ExecuteNonQuery();
        }

        [Fact]
        public void GivesTheRuleParameters()
        {
            List<RiuParameterList> parameters = RuleParseClass.GetConfigList("R1");

            Assert.Single(parameters);
            Assert.Equal("MaxCount", parameters[0].ParameterName);
            Assert.Equal("10", parameters[0].ParameterValue);
            Assert.Empty(RuleParseClass.GetConfigList("R2"));
        }

        [Fact]
        public void ExtractsGroupOrWholeMatchOfEachPattern()
        {
            // All matches of the first pattern come before those of the second, in the rules'
            // insertion order.
            Assert.Equal(new[] { "120", "30", "2026-12-13" }, RuleParseClass.GetParseList("R1", Text));
        }

        [Fact]
        public void BuildsTheDatabaseClientOncePerThread()
        {
            // Ruleobj is a private static property, so it is read by reflection; two reads must
            // give the same database client.
            PropertyInfo ruleobj = typeof(RuleParseClass).GetProperty("Ruleobj", BindingFlags.NonPublic | BindingFlags.Static);
            IFreeSql client = ((InterfaceRuleInfoUnit)ruleobj.GetValue(null)).freeSql;

            Assert.Same(client, ((InterfaceRuleInfoUnit)ruleobj.GetValue(null)).freeSql);
        }

        [Fact]
        public void ExtractsFromAListOfTexts()
        {
            Dictionary<string, List<string>> values = RuleParseClass.GetParseDicList("R1", new List<string> { Text, "amount 7" });

            // Values of both texts share the key "reg", the first text's before the second's.
            Assert.Equal(new[] { "120", "30", "2026-12-13", "7" }, values["reg"]);
        }

        [Fact]
        public void RetriesWithoutCarriageReturnsOnFailure()
        {
            List<string> texts = new List<string> { "amount\r 1" };

            Assert.Throws<RegexParseException>(() => RuleParseClass.GetParseDicList("BAD", texts));
            // The call still throws, but the caller's list has been changed in place with "\r"
            // removed.
            Assert.Equal("amount 1", texts[0]);
        }

        [Fact]
        public void ExtractsByInformationItem()
        {
            Assert.Equal(new[] { "120", "30" }, RuleParseClass.GetParseRegCodeList("Amount", Text));
            Assert.Equal(new[] { "120", "30", "5" }, RuleParseClass.GetParseRegCodeList("Amount", new List<string> { Text, "amount 5" }));
            Assert.Equal("2026-12-13", RuleParseClass.GetParseRegCodeValue("Date", Text));
            // No match gives "" rather than null.
            Assert.Equal("", RuleParseClass.GetParseRegCodeValue("Date", "no date here"));
            Assert.Empty(RuleParseClass.GetParseRegCodeList("Unknown", Text));
        }

        [Fact]
        public void GivesTheRuleRegularExpressions()
        {
            Assert.Equal(new[] { @"amount (\d+)", @"\d{4}-\d{2}-\d{2}" }, RuleParseClass.GerParseReg("R1"));
        }

        [Fact]
        public void MatchesKeywordRulesInXml()
        {
            // Each include element needs one of its words, and exclude words may be split by an
            // ASCII or a full-width comma.
            Assert.True(RuleParseClass.IsMatchKeyWordXML(Text, "<rule><include>Bob,Alice</include><include>amount</include><exclude>refund，void</exclude></rule>"));
            Assert.False(RuleParseClass.IsMatchKeyWordXML(Text, "<rule><include>Bob</include><include>amount</include></rule>"));
            Assert.False(RuleParseClass.IsMatchKeyWordXML(Text, "<rule><include>Alice</include><exclude>void,amount</exclude></rule>"));
            // A rule with no include or exclude elements matches any text.
            Assert.True(RuleParseClass.IsMatchKeyWordXML(Text, "<rule/>"));
        }
    }
}
