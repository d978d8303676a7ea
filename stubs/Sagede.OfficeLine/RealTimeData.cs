/*
 * STAND-IN for the host's RealTimeData types (Sagede.Shared.RealTimeData.Common,
 * Sagede.OfficeLine.Shared.RealTimeData): the data service base class that the host creates and
 * calls, request and result containers (named fields and named child sets) and the conversions.
 * Not the host's code; written from the plug-in's calls. Fields and Children are there for the host
 * runner (stubs/RealTimeDataHost), which prints a container.
 */
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.RealTimeData.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sagede.Shared.RealTimeData.Common
{
    public class DataContainer
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        private readonly Dictionary<string, DataContainerSet> children = new Dictionary<string, DataContainerSet>();

        public IEnumerable<KeyValuePair<string, object>> Fields => fields;
        public IEnumerable<KeyValuePair<string, DataContainerSet>> Children => children;

        public object this[string name] => fields[name];

        public bool ContainsField(string name) => fields.ContainsKey(name);

        public void Fill(string name, object value) => fields[name] = value;

        public DataContainerSet GetChild(string name) => children.TryGetValue(name, out var set) ? set : null;

        public void SetChild(DataContainerSet set, string name) => children[name] = set;
    }

    public class Row : DataContainer
    {
    }

    public class DataContainerSet : List<DataContainer>
    {
    }

    public class RowSet : DataContainerSet
    {
    }

    public class DataActionRequest
    {
    }

    public class DataActionRequest<T> : DataActionRequest
    {
        public T Data { get; set; }
    }

    public enum DataActionResultStatus
    {
        Succeeded,
        BadRequest,
        Forbidden
    }

    public class DataActionResultMessage
    {
        public string Message { get; set; }
    }

    public class DataActionResultMessages : List<DataActionResultMessage>
    {
    }

    public class DataActionResult
    {
        public DataActionResultStatus Status { get; set; }
        public DataActionResultMessages Messages { get; set; } = new DataActionResultMessages();

        public static DataActionResult<T> Succeeded<T>(T data)
            => new DataActionResult<T>(new DataActionResult { Status = DataActionResultStatus.Succeeded }) { Data = data };

        public static DataActionResult<T> Forbidden<T>(T data, string message)
            => new DataActionResult<T>(new DataActionResult
            {
                Status = DataActionResultStatus.Forbidden,
                Messages = new DataActionResultMessages { new DataActionResultMessage { Message = message } }
            }) { Data = data };
    }

    public class DataActionResult<T> : DataActionResult
    {
        public DataActionResult(DataActionResult result)
        {
            Status = result.Status;
            Messages = result.Messages;
        }

        public T Data { get; set; }
    }

    public class DataServiceExecuteRequest
    {
    }

    public class DataServiceExecuteResponse
    {
        public Exception Error { get; private set; }

        public static DataServiceExecuteResponse ErrorResponse(Exception error) => new DataServiceExecuteResponse { Error = error };
    }
}

namespace Sagede.Shared.RealTimeData.Common.Utilities
{
    /// <summary>Conversions of container values; null (and DBNull) gives the type's empty value.</summary>
    public static class Conversion
    {
        public static string ToString(object value) => value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        public static short ToInt16(object value) => Empty(value) ? (short)0 : Convert.ToInt16(value, CultureInfo.InvariantCulture);

        public static int ToInt32(object value) => Empty(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public static decimal ToDecimal(object value) => Empty(value) ? 0 : Convert.ToDecimal(value, CultureInfo.InvariantCulture);

        public static bool ToBoolean(object value)
            => !Empty(value) && (value is string text ? bool.Parse(text) : Convert.ToBoolean(value, CultureInfo.InvariantCulture));

        public static DateTime ToDateTime(object value) => Empty(value) ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);

        /// <summary>Null for DateTime.MinValue.</summary>
        public static DateTime? ToNullableDateTime(object value)
        {
            DateTime datum = ToDateTime(value);
            return datum == DateTime.MinValue ? (DateTime?)null : datum;
        }

        private static bool Empty(object value) => value == null || value is DBNull || value as string == string.Empty;
    }
}

namespace Sagede.OfficeLine.Shared.RealTimeData
{
    /// <summary>A data service as the host creates it: it sets Mandant, then calls one action.</summary>
    public abstract class DataServiceBase
    {
        public Mandant Mandant { get; set; }

        public abstract void PrepareMetadata(DataObjectBase rawMetadata);
        public abstract DataActionResult<DataContainer> GetTemplate(DataActionRequest request);
        public abstract DataActionResult<DataContainer> GetItem(DataActionRequest request);
        public abstract DataActionResult<DataContainerSet> GetList(DataActionRequest request);
        public abstract DataActionResult<DataContainer> Create(DataActionRequest<DataContainer> request);
        public abstract DataActionResult<DataContainer> Update(DataActionRequest<DataContainer> request);
        public abstract DataActionResult Delete(DataActionRequest request);
        public abstract DataServiceExecuteResponse Execute(DataServiceExecuteRequest request);
    }
}
