/*
 * Moves user-defined fields between the flat real-time-data containers and the business objects of
 * documents and positions, and turns a bad-request exception into an error result. A container
 * field is named as prefix plus the user field's name, so "KHKVKBelege_" plus a field "Farbe"
 * gives "KHKVKBelege_Farbe". MapUserFieldsToBo reads such fields into a user-field collection
 * taken from a freshly built document or position. MapUserFieldsToDto writes a collection back
 * out. Derived data services call the Fill methods while mapping a request and the Dto mapping
 * while building the response.
 */
using System;
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared.RealTimeData;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.Shared.RealTimeData.Common;
using Sagede.Shared.RealTimeData.Common.Utilities;
using MiraTra.Sage100.Elroza.Core;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using Sagede.OfficeLine.Wawi.Tools;
using MiraTra.Sage100.Elroza.Core.Exceptions;

namespace MiraTra.Sage100.Elroza.RealTimeData.DataServices
{
    /// <summary>
    /// Base for the data services of this module; it holds no state, so every helper depends only
    /// on its arguments.
    /// </summary>
    public abstract class ElrozaDataService : DataServiceBase
    {
        /// <summary>
        /// Builds a result with status BadRequest whose only message is the exception's message,
        /// then wraps it in the generic result type that the create path returns.
        /// </summary>
        protected DataActionResult<DataContainer> BadRequest(BadRequestException bre)
        {
            DataActionResult result = new DataActionResult()
            {
                Status = DataActionResultStatus.BadRequest,
                Messages = new DataActionResultMessages
                {
                    new DataActionResultMessage
                    {
                        Message = bre.Message
                    }
                }
            };

            return new DataActionResult<DataContainer>(result);
        }

        /// <summary>
        /// Gets the document-level user fields by building a new Beleg only for its user-field
        /// collection and field definitions. It fills that collection from the container and hands
        /// it to the business object.
        /// </summary>
        protected void FillBoUserProperties(Mandant mandant, BelegDto bo, DataContainer dto)
        {
            // Because the Beleg is built with Erfassungsart.VKBeleg, the check below always yields
            // "KHKVKBelege_".
            var beleg = new Beleg(mandant, Erfassungsart.VKBeleg);
             // Prefix je nach Erfassungsart
                string prefix = beleg.Erfassungsart == Erfassungsart.VKBeleg ?
                    "KHKVKBelege_" : "KHKEKBelege_";

            MapUserFieldsToBo(dto, beleg.UserProperties, prefix);

            // The business object receives this same collection instance. Fields absent from the
            // container keep whatever value the new Beleg set up.
            bo.UserProperties = beleg.UserProperties;
        }

        /// <summary>
        /// Same pattern for a position: a new BelegPosition under a new VKBeleg supplies the
        /// position user-field collection, which is read with the "KHKVKBelegePositionen_" prefix.
        /// </summary>
        protected void FillBoPosUserProperties(Mandant mandant, BelegPositionDto bo, DataContainer dto)
        {
            var beleg = new Beleg(mandant, Erfassungsart.VKBeleg);
            var position = new BelegPosition(beleg);
             // Prefix je nach Erfassungsart
                string prefix = beleg.Erfassungsart == Erfassungsart.VKBeleg ?
                    "KHKVKBelegePositionen_" : "KHKEKBelegePositionen_";

            MapUserFieldsToBo(dto, position.UserProperties, prefix);

            bo.UserProperties = position.UserProperties;
        }

        /// <summary>
        /// Only user fields whose prefixed name exists in the container are changed; the rest keep
        /// their current value. A present null or DBNull clears the field to null before any
        /// type-specific conversion runs.
        /// </summary>
        protected void MapUserFieldsToBo(DataContainer dto,
                                         UserDefinedFieldCollection userProperties,
                                         string praefix)
        {
            foreach (UserDefinedField up in userProperties)
            {
                string fieldName = praefix + up.Name;

                if (dto.ContainsField(fieldName))
                {
                    object value = dto[fieldName];

                    if (value == null || Convert.IsDBNull(value))
                    {
                        up.Value = null;
                        continue;
                    }

                    switch (up.Typ)
                    {
                        case UserDefinedFieldType.Boolean:
                            // Booleans are stored as a short, -1 for true and 0 for false.
                            up.Value = Conversion.ToBoolean(value) ? (short)-1 : (short)0;
                            break;
                        case UserDefinedFieldType.DateTime:
                            // DateTime.MinValue counts as no date and is stored as DBNull, unlike
                            // the plain null case above, which stores null.
                            if (Conversion.ToDateTime(value) == DateTime.MinValue)
                            {
                                up.Value = DBNull.Value;

                            }
                            else
                            {
                                up.Value = Conversion.ToNullableDateTime(value);
                            }
                        break;
                        case UserDefinedFieldType.LongInt:
                            // For the numeric and Long types an empty string also means no value
                            // and becomes DBNull. Any other text goes through the converter, e.g.
                            // "42" becomes 42 for LongInt.
                            if (string.IsNullOrEmpty(Convert.ToString(value)))
                                up.Value = DBNull.Value;
                            else
                                up.Value = Conversion.ToInt32(value);
                            break;
                        case UserDefinedFieldType.ShortInt:
                            if (string.IsNullOrEmpty(Convert.ToString(value)))
                                up.Value = DBNull.Value;
                            else
                                up.Value = Conversion.ToInt16(value);
                            break;
                        // Double fields are stored as decimal, not double.
                        case UserDefinedFieldType.Double:
                            if (string.IsNullOrEmpty(Convert.ToString(value)))
                                up.Value = DBNull.Value;
                            else
                                up.Value = Conversion.ToDecimal(value);
                            break;
                        // Long fields keep text: the value is stored as its string form.
                        case UserDefinedFieldType.Long:
                            if (string.IsNullOrEmpty(Convert.ToString(value)))
                                up.Value = DBNull.Value;
                            else
                                up.Value = Conversion.ToString(value);
                            break;
                        // All other types take the container value unchanged.
                        default:
                            up.Value = value;

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverse mapping: every user field is written under prefix plus name, empty ones
        /// included, so the container gets one entry per field. A null collection writes nothing.
        /// </summary>
        protected void MapUserFieldsToDto(DataContainer dto,
                                          UserDefinedFieldCollection userProperties,
                                          string praefix)
        {
            if (userProperties == null)
                return;

            foreach (UserDefinedField up in userProperties)
            {
                string fieldName = praefix + up.Name;

                // A plain null is written as null, whatever the field type.
                if (up.Value == null)
                {
                    dto.Fill(fieldName, null);
                    continue;
                }

                switch (up.Typ)
                {
                    case UserDefinedFieldType.DateTime:
                        // DBNull dates become null; any other value goes through the nullable-date
                        // conversion.
                        if(up.Value == DBNull.Value)
                            dto.Fill(fieldName, null);
                        else
                            dto.Fill(fieldName, Conversion.ToNullableDateTime(up.Value));
                        break;
                    case UserDefinedFieldType.Boolean:
                        // Boolean fields are written as a bool through Conversion.ToBoolean,
                        // whatever form the value is stored in.
                        dto.Fill(fieldName, Conversion.ToBoolean(up.Value));
                        break;
                    default:
                        // DBNull becomes null for LongInt, ShortInt and Double; for every other
                        // type DBNull itself is written. Non-DBNull values pass through
                        // unconverted.
                        if (up.Value == DBNull.Value)
                        {
                            if (up.Typ == UserDefinedFieldType.LongInt ||
                                up.Typ == UserDefinedFieldType.ShortInt ||
                                up.Typ == UserDefinedFieldType.Double)
                            {
                                dto.Fill(fieldName, null);
                            }
                            else
                            {
                                dto.Fill(fieldName, up.Value);
                            }
                        }
                        else
                        {
                            dto.Fill(fieldName, up.Value);
                        }
                        break;
                }
            }
        }
    }
}
