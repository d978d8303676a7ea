/*
 * Builds a fresh PostgreSQL database for each instance and fills it in three steps: the schema and
 * sample scripts found under stubs/db, then the contract rows below. The constructor first drops
 * and recreates elroza_test through the server's postgres maintenance database, then uses the new
 * connection string for the loading step, for Mandant and for every Scalar call.
 */
using Npgsql;
using Sagede.OfficeLine.Engine;
using System;
using System.IO;

namespace MiraTra.Sage100.Elroza.Tests
{
    /// <summary>A fresh database elroza_test from stubs/db (schema, sample tenant) and the tests' own contracts.</summary>
    public sealed class Tenant
    {
        /// <summary>
        /// Contracts 2 to 5 of tenant 1 differ from one another in a single column each: the
        /// account, IstBeendet -1, Menge 1 or a NULL Rahmenpreis.
        /// </summary>
        private const string OwnRows = @"
INSERT INTO KHKRahmenvertraege (Mandant, ID, Kto, Artikelnummer, MengeneinheitVKEK, Aktiv, IstBeendet, Ueberbuchbar,
  Vertragsbeginn, Vertragsende, Rahmenpreis, Menge, Text) VALUES
  (1, 2, 'D10001', 'B200', 'Rol', true, 0, 0, '2026-01-01', '2030-12-31', 55, 100, 'anderes Konto'),
  (1, 3, 'D10000', 'B200', 'Rol', true, -1, 0, '2026-01-01', '2030-12-31', 55, 100, 'beendet'),
  (1, 4, 'D10000', 'B200', 'Rol', true, 0, 0, '2026-01-01', '2030-12-31', 55, 1, 'zu wenig offen'),
  (1, 5, 'D10000', 'B200', 'Rol', true, 0, 0, '2026-01-01', '2030-12-31', NULL, 100, 'ohne Preis');";

        private readonly string connectionString;

        public Tenant()
        {
            var builder = new NpgsqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable("ELROZA_DB") ?? "Host=/tmp/elroza-pg;Port=55432;Username=postgres;Database=elroza");
            builder.Database = "postgres";
            // WITH (FORCE) ends any session still connected to elroza_test, so the drop cannot be
            // blocked by one.
            Execute(builder.ToString(), "DROP DATABASE IF EXISTS elroza_test WITH (FORCE)");
            Execute(builder.ToString(), "CREATE DATABASE elroza_test");
            builder.Database = "elroza_test";
            connectionString = builder.ToString();

            var db = AppContext.BaseDirectory;
            // Walks up from the build output directory. If no ancestor holds stubs/db,
            // GetDirectoryName returns null at the root and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(db, "stubs", "db")))
                db = Path.GetDirectoryName(db);
            db = Path.Combine(db, "stubs", "db");
            // Schema comes first because the sample and own rows insert into its tables.
            Execute(connectionString, File.ReadAllText(Path.Combine(db, "schema.sql")) + File.ReadAllText(Path.Combine(db, "sample.sql")) + OwnRows);
            Mandant = new Mandant(1, connectionString);
        }

        public Mandant Mandant { get; }

        public object Scalar(string sql, params object[] values)
        {
            // Each call opens its own connection. Values bind as p0, p1 and so on in order, and
            // ExecuteScalar returns the first column of the first row.
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command.ExecuteScalar();
        }

        private static void Execute(string connectionString, string sql)
        {
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            new NpgsqlCommand(sql, connection).ExecuteNonQuery();
        }
    }
}
