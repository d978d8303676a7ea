/*
 * STAND-IN for the host's core helpers (Sagede.Core.*, Sagede.OfficeLine.Shared): conversions, SQL
 * quoting, string helpers, logging to standard error and the error list (ApplicationStateInfo).
 * Not the host's code; written from the plug-in's calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sagede.Core.Tools
{
    public static class ConversionHelper
    {
        public static int ToInt32(object value)
            => value == null || value is DBNull || value as string == string.Empty ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static string ToString(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
    }

    public static class SqlStrings
    {
        /// <summary>The text as a T-SQL literal: in quotes, each ' doubled; null gives NULL.</summary>
        public static string ToSqlString(this string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
    }

    public static class StringExtensions
    {
        public static string Left(this string value, int length) => value == null || value.Length <= length ? value : value.Substring(0, length);
    }
}

namespace Sagede.Core.Logging
{
    public interface ILogger
    {
        void Verbose(string message);
        void Error(string message);
    }

    public static class LogManager
    {
        public static ILogger GetLogger(string area, string name) => new StandardErrorLogger(name);

        private class StandardErrorLogger : ILogger
        {
            private readonly string name;

            public StandardErrorLogger(string name) => this.name = name;

            public void Verbose(string message) => Console.Error.WriteLine($"[Verbose] {name}: {message}");

            public void Error(string message) => Console.Error.WriteLine($"[Error] {name}: {message}");
        }
    }
}

namespace Sagede.OfficeLine.Shared
{
    public enum ApplicationStateSeverity
    {
        Error
    }

    public class ApplicationStateInfoItem
    {
        public ApplicationStateInfoItem(int nummer, string description, string quelle, ApplicationStateSeverity severity)
            => Description = description;

        internal string Description { get; }
    }

    public class ApplicationStateInfo
    {
        private readonly List<ApplicationStateInfoItem> items = new List<ApplicationStateInfoItem>();

        public void Add(ApplicationStateInfoItem item) => items.Add(item);

        /// <summary>The descriptions, one a line.</summary>
        public string GetDescriptionSummary() => string.Join(Environment.NewLine, items.Select(i => i.Description));
    }
}
