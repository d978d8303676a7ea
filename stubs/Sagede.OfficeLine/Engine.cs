/*
 * STAND-IN for the host's Sagede.OfficeLine.Engine: the tenant (Mandant), its device with the
 * database, the user, the periods and the user-defined fields. Not the host's code; written from
 * the plug-in's calls. PostgreSQL (ELROZA_DB) stands in for the tenant's SQL Server database.
 */
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Wawi.Structs;

namespace Sagede.OfficeLine.Engine
{
    public class Mandant
    {
        /// <summary>Opens tenant <paramref name="id"/>; without a connection string ELROZA_DB or the stand-in's default.</summary>
        public Mandant(short id, string connectionString = null)
        {
            Id = id;
            MainDevice = new MainDevice(connectionString
                ?? Environment.GetEnvironmentVariable("ELROZA_DB")
                ?? "Host=/tmp/elroza-pg;Port=55432;Username=postgres;Database=elroza");
        }

        public short Id { get; }
        public MainDevice MainDevice { get; }
        /// <summary>
        /// The user name in this stub is the operating-system account name, whereas the host gives
        /// the Office Line user logged on to the tenant.
        /// </summary>
        public Benutzer Benutzer { get; } = new Benutzer { Name = Environment.UserName };
        public PeriodenManager PeriodenManager { get; } = new PeriodenManager();
    }

    public class Benutzer
    {
        public string Name { get; internal set; }
    }

    public class PeriodenManager
    {
        public Perioden Perioden { get; } = new Perioden();
    }

    public class Perioden
    {
        /// <summary>The stand-in's fiscal year is the calendar year.</summary>
        public Periode Date2Periode(DateTime datum) => new Periode { Jahr = datum.Year };
    }

    public class MainDevice
    {
        private readonly string connectionString;

        internal MainDevice(string connectionString)
        {
            this.connectionString = connectionString;
            Lookup = new Data.Lookup.Lookup(this);
            GenericConnection = new GenericConnection(this);
            Entities = new Entities(this);
        }

        public Data.Lookup.Lookup Lookup { get; }
        public GenericConnection GenericConnection { get; }
        public Entities Entities { get; }

        internal NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs sql with its values bound as @p0, @p1, ...; every row as column (any case) to value, NULL as null.</summary>
        internal List<Dictionary<string, object>> Query(string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = Open())
            using (var reader = Command(connection, sql, values).ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        internal Dictionary<string, object> QueryRow(string sql, params object[] values) => Query(sql, values).FirstOrDefault();

        /// <summary>The first row's first column; null for no row or NULL.</summary>
        internal object Scalar(string sql, params object[] values)
        {
            using (var connection = Open())
            {
                var value = Command(connection, sql, values).ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        internal void Execute(string sql, params object[] values)
        {
            using (var connection = Open())
                Command(connection, sql, values).ExecuteNonQuery();
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }

    public enum ArtikelMengenart
    {
        BasismengeneinheitBME,
        VerkaufsmengeneinheitVME,
        VerpackungVP,
        LagemengeneinheitLME
    }

    public enum UserDefinedFieldType
    {
        String,
        Boolean,
        DateTime,
        ShortInt,
        LongInt,
        Double,
        Long
    }

    public class UserDefinedField
    {
        public string Name { get; internal set; }
        public UserDefinedFieldType Typ { get; internal set; }
        public string DefaultValue { get; internal set; }
        public object Value { get; set; }
    }

    /// <summary>The user-defined fields of one table, as KHKBenutzerfelder defines them for the tenant.</summary>
    public class UserDefinedFieldCollection : IEnumerable<UserDefinedField>
    {
        private readonly List<UserDefinedField> fields = new List<UserDefinedField>();

        internal static UserDefinedFieldCollection Load(Mandant mandant, string tabelle)
        {
            var collection = new UserDefinedFieldCollection();
            foreach (var row in mandant.MainDevice.Query(
                "SELECT Name, Typ, DefaultValue FROM KHKBenutzerfelder WHERE Mandant = @p0 AND Tabelle = @p1 ORDER BY Name",
                mandant.Id, tabelle))
            {
                collection.fields.Add(new UserDefinedField
                {
                    Name = (string)row["Name"],
                    Typ = (UserDefinedFieldType)Enum.Parse(typeof(UserDefinedFieldType), (string)row["Typ"]),
                    DefaultValue = (string)row["DefaultValue"]
                });
            }
            return collection;
        }

        public bool Contains(string name) => fields.Any(f => f.Name == name);

        public UserDefinedField this[string name] => fields.First(f => f.Name == name);

        public IEnumerator<UserDefinedField> GetEnumerator() => fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Sagede.OfficeLine.Wawi.Structs
{
    public struct Periode
    {
        public int Jahr { get; internal set; }
    }
}
