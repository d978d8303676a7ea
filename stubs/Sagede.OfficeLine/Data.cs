/*
 * STAND-IN for the host's data layer (Sagede.OfficeLine.Data.*): the Lookup service, the generic SQL
 * command and the entity readers for articles and framework contracts. Not the host's code; written
 * from the plug-in's calls. It runs on PostgreSQL; stubs/db/schema.sql holds the T-SQL helpers that
 * let the plug-in's given SQL run as written.
 */
using Npgsql;
using Sagede.OfficeLine.Engine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sagede.OfficeLine.Data.Lookup
{
    /// <summary>Runs SELECT fields FROM tables WHERE where exactly as given and reads the first row.</summary>
    public class Lookup
    {
        private readonly MainDevice device;

        internal Lookup(MainDevice device) => this.device = device;

        public string GetString(string fields, string tables, string where, string defaultValue = null)
        {
            object value = device.Scalar(Select(fields, tables, where));
            return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string fields, string tables, string where)
        {
            object value = device.Scalar(Select(fields, tables, where));
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public bool RowExists(string fields, string tables, string where) => device.Query(Select(fields, tables, where)).Count > 0;

        private static string Select(string fields, string tables, string where) => $"SELECT {fields} FROM {tables} WHERE {where}";
    }
}

namespace Sagede.OfficeLine.Data
{
    public class GenericConnection
    {
        private readonly MainDevice device;

        internal GenericConnection(MainDevice device) => this.device = device;

        public GenericCommand CreateSqlStringCommand(string sql) => new GenericCommand(device, sql);
    }

    /// <summary>A T-SQL command: @name parameters are bound as they are; SELECT TOP n becomes ... LIMIT n.</summary>
    public class GenericCommand
    {
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
        private readonly MainDevice device;
        private readonly string sql;
        private readonly List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();

        internal GenericCommand(MainDevice device, string sql)
        {
            this.device = device;
            var top = Top.Match(sql);
            this.sql = top.Success ? "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
        }

        public void AppendInParameter(string name, Type type, object value)
            => parameters.Add(new NpgsqlParameter(name, value == null ? DBNull.Value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture)));

        public GenericDataReader ExecuteReader()
        {
            var connection = device.Open();
            var command = new NpgsqlCommand(sql, connection);
            command.Parameters.AddRange(parameters.ToArray());
            return new GenericDataReader(command.ExecuteReader(CommandBehavior.CloseConnection));
        }
    }

    public class GenericDataReader : IDisposable
    {
        private readonly NpgsqlDataReader reader;

        internal GenericDataReader(NpgsqlDataReader reader) => this.reader = reader;

        public bool Read() => reader.Read();

        public decimal GetDecimal(string column) => reader.GetDecimal(reader.GetOrdinal(column));

        public void Dispose() => reader.Dispose();
    }
}

namespace Sagede.OfficeLine.Data.Entities.Main
{
    public class Entities
    {
        internal Entities(MainDevice device)
        {
            Artikel = new ArtikelEntity(device);
            Rahmenvertrag = new RahmenvertragEntity(device);
        }

        public ArtikelEntity Artikel { get; }
        public RahmenvertragEntity Rahmenvertrag { get; }
    }

    public class ArtikelEntity
    {
        private readonly MainDevice device;

        internal ArtikelEntity(MainDevice device) => this.device = device;

        /// <summary>The article of KHKArtikel, or null.</summary>
        public ArtikelItem GetItem(string artikelnummer, short mandant)
        {
            var row = device.QueryRow("SELECT * FROM KHKArtikel WHERE Mandant = @p0 AND Artikelnummer = @p1", mandant, artikelnummer);
            return row == null ? null : new ArtikelItem(row);
        }
    }

    public class ArtikelItem
    {
        internal ArtikelItem(Dictionary<string, object> row)
        {
            Bezeichnung1 = (string)row["Bezeichnung1"];
            Basismengeneinheit = (string)row["Basismengeneinheit"];
            Verkaufsmengeneinheit = (string)row["Verkaufsmengeneinheit"];
            VerpackungseinheitVK = (string)row["VerpackungseinheitVK"];
            Lagermengeneinheit = (string)row["Lagermengeneinheit"];
            MengenumrechnungVkEk2Basis = (decimal)row["MengenumrechnungVkEk2Basis"];
            MengenumrechnungVP2VkEk = (decimal)row["MengenumrechnungVP2VkEk"];
            MengenumrechnungLager2Basis = (decimal)row["MengenumrechnungLager2Basis"];
            DezimalstellenBME = (short)row["DezimalstellenBME"];
            DezimalstellenVkEk = (short)row["DezimalstellenVkEk"];
            DezimalstellenLME = (short)row["DezimalstellenLME"];
            Vkpreis = (decimal)row["Vkpreis"];
            Steuersatz = (decimal)row["Steuersatz"];
        }

        public string Basismengeneinheit { get; }
        public string Verkaufsmengeneinheit { get; }
        public string VerpackungseinheitVK { get; }
        public string Lagermengeneinheit { get; }
        internal string Bezeichnung1 { get; }
        internal decimal MengenumrechnungVkEk2Basis { get; }
        internal decimal MengenumrechnungVP2VkEk { get; }
        internal decimal MengenumrechnungLager2Basis { get; }
        internal short DezimalstellenBME { get; }
        internal short DezimalstellenVkEk { get; }
        internal short DezimalstellenLME { get; }
        internal decimal Vkpreis { get; }
        internal decimal Steuersatz { get; }

        /// <summary>Base units in one unit of the given kind.</summary>
        internal decimal Faktor(ArtikelMengenart mengenart)
        {
            switch (mengenart)
            {
                case ArtikelMengenart.VerkaufsmengeneinheitVME: return MengenumrechnungVkEk2Basis;
                case ArtikelMengenart.VerpackungVP: return MengenumrechnungVP2VkEk * MengenumrechnungVkEk2Basis;
                case ArtikelMengenart.LagemengeneinheitLME: return MengenumrechnungLager2Basis;
                default: return 1;
            }
        }
    }

    public class RahmenvertragEntity
    {
        private readonly MainDevice device;

        internal RahmenvertragEntity(MainDevice device) => this.device = device;

        /// <summary>The framework contract of KHKRahmenvertraege, or null.</summary>
        public RahmenvertragItem GetItem(int handle, short mandant)
        {
            var row = device.QueryRow("SELECT * FROM KHKRahmenvertraege WHERE Mandant = @p0 AND ID = @p1", mandant, handle);
            return row == null ? null : new RahmenvertragItem(row);
        }
    }

    public class RahmenvertragItem
    {
        internal RahmenvertragItem(Dictionary<string, object> row)
        {
            Kto = (string)row["Kto"];
            Artikelnummer = (string)row["Artikelnummer"];
            MengeneinheitVKEK = (string)row["MengeneinheitVKEK"];
            Aktiv = (bool)row["Aktiv"];
            IstBeendet = (short?)row["IstBeendet"];
            Ueberbuchbar = (short?)row["Ueberbuchbar"];
            Vertragsbeginn = (DateTime?)row["Vertragsbeginn"];
            Vertragsende = (DateTime?)row["Vertragsende"];
            Rahmenpreis = (decimal?)row["Rahmenpreis"];
            Menge = (decimal)row["Menge"];
            Text = (string)row["Text"];
        }

        public string Kto { get; }
        public string Artikelnummer { get; }
        public string MengeneinheitVKEK { get; }
        public bool Aktiv { get; }
        public short? IstBeendet { get; }
        public short? Ueberbuchbar { get; }
        public DateTime? Vertragsbeginn { get; }
        public DateTime? Vertragsende { get; }
        public decimal? Rahmenpreis { get; }
        internal decimal Menge { get; }
        internal string Text { get; }
    }
}

namespace Sagede.Core.Data
{
    public class DataObjectBase
    {
    }
}
