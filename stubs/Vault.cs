// Stand-in for the vault server, which can't be had here: each data store is the SQLite file
// <DataStoreName>.db in the folder that the VAULT_DATA setting names; its tables are the vault's
// tables, its views the vault's queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using BlueCieloECM.InnoCielo.Meridian.Scripting;

namespace BlueCieloECM.InnoCielo.Meridian.Client
{
    public class BCVaultLink
    {
        public string MachineName { get; set; }
        public string DataStoreName { get; set; }

        public BCRepository CreateVault()
        {
            if (MachineName != Environment.MachineName)
            {
                throw new ArgumentException("This vault server serves " + Environment.MachineName + " only.");
            }

            var conn = new SqliteConnection("FailIfMissing=True;Data Source=" + Path.Combine(Environment.GetEnvironmentVariable("VAULT_DATA"), DataStoreName + ".db"));

            conn.Open();

            return new BCRepository { Connection = conn };
        }
    }

    public class BCRepository : IDisposable
    {
        public SqliteConnection Connection;

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}

namespace BlueCieloECM.InnoCielo.Meridian.Scripting
{
    public class BCServiceProvider : IDisposable
    {
        public readonly Client.BCRepository Repository;

        public BCServiceProvider(Client.BCRepository repository)
        {
            Repository = repository;
        }

        public void Dispose()
        {
        }
    }

    public class BCSMetadata : IDisposable
    {
        public BCSMetadata(BCServiceProvider serviceProvider)
        {
            Vault = new BCSVault { Connection = serviceProvider.Repository.Connection };
        }

        public BCSVault Vault { get; }

        public void Dispose()
        {
        }
    }

    public class BCSVault : IDisposable
    {
        public SqliteConnection Connection;

        public BCSTable Table(string name)
        {
            return new BCSTable { Vault = this, Name = Find(name, "table") };
        }

        public BCSQuery Query(string name)
        {
            return new BCSQuery { Vault = this, Name = Find(name, "view") };
        }

        public void ExecSQL(string source, string sql, object[] parameters)
        {
            Command(sql, parameters ?? new object[0]).ExecuteNonQuery();
        }

        public void Dispose()
        {
        }

        internal SqliteCommand Command(string sql, IEnumerable<object> parameters)
        {
            var cmd = new SqliteCommand(sql, Connection);

            foreach (var oValue in parameters)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = oValue });
            }

            return cmd;
        }

        string Find(string name, string type)
        {
            if (Command("SELECT name FROM sqlite_master WHERE type = ? AND name = ?", new object[] { type, name }).ExecuteScalar() == null)
            {
                throw new ArgumentException("No " + type + " " + name + " in the vault.");
            }

            return name;
        }
    }

    public class BCSQuery
    {
        public BCSVault Vault;
        public string Name { get; set; }

        public Array GetValues(string[] fields, string[] conditionFields, string[] conditionValues, bool descending, string[] orderFields, out Array fieldNames)
        {
            using (var reader = Vault.Command("SELECT * FROM " + Quote(Name), new object[0]).ExecuteReader())
            {
                var vRows = new List<object[]>();

                while (reader.Read())
                {
                    var vRow = new object[reader.FieldCount];

                    reader.GetValues(vRow);
                    vRows.Add(vRow);
                }

                var vNames = new string[1, reader.FieldCount];
                var vValues = new object[reader.FieldCount, vRows.Count];

                for (var i = 0; i < reader.FieldCount; i++)
                {
                    vNames[0, i] = reader.GetName(i);

                    for (var j = 0; j < vRows.Count; j++)
                    {
                        vValues[i, j] = vRows[j][i];
                    }
                }

                fieldNames = vNames;

                return vValues;
            }
        }

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }

    public class BCSTable : BCSQuery
    {
        public void DeleteValues(string[] fields, IEnumerable<object> values)
        {
            Vault.Command("DELETE FROM " + Quote(Name) + " WHERE " + string.Join(" AND ", fields.Select(f => Quote(f) + " = ?")), values).ExecuteNonQuery();
        }

        public void AddValues(string[] fields, IEnumerable<object> values)
        {
            Vault.Command("INSERT INTO " + Quote(Name) + " (" + string.Join(", ", fields.Select(Quote)) + ") VALUES (" + string.Join(", ", fields.Select(f => "?")) + ")", values).ExecuteNonQuery();
        }
    }
}
