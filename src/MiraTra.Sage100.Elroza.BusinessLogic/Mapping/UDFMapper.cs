/*
 * Copies custom field values from an incoming set onto a Sage set. It logs both sets first, then
 * logs each value it overrides.
 */
using MiraTra.Sage100.Elroza.Core;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Engine;
using System;
using TraceLog = MiraTra.Sage100.Elroza.Core.TraceLog;

namespace MiraTra.Sage100.Elroza.BusinessLogic.Mapping
{
    internal static class UDFMapper
    {
        public static void ApplyUserDefinedFields(string loginfo, UserDefinedFieldCollection fromUserProperties, UserDefinedFieldCollection toUserProperties)
        {
            foreach (UserDefinedField sageUDFeld in toUserProperties)
            {
                TraceLog.LogVerbose($"{loginfo} - Sage - Feld: {sageUDFeld.Name} / Wert: {sageUDFeld.Value}");
            }
            foreach (UserDefinedField apiUDFeld in fromUserProperties)
            {
                TraceLog.LogVerbose($"{loginfo} - API - Feld: {apiUDFeld.Name} / Wert: {apiUDFeld.Value}");
            }

            // Only fields that also exist in the target are touched. Incoming fields that are
            // null, or whose value as text equals their default value, are skipped. So nothing
            // here clears a target value or resets it to a default, and fields found only in the
            // target keep their values.
            foreach (UserDefinedField apiUDFeld in fromUserProperties)
            {
                if (toUserProperties.Contains(apiUDFeld.Name))
                {
                    if (apiUDFeld.Value != null)
                    {
                        if (ConversionHelper.ToString(apiUDFeld.Value) != apiUDFeld.DefaultValue)
                        {
                            toUserProperties[apiUDFeld.Name].Value = apiUDFeld.Value;
                            TraceLog.LogVerbose($"{loginfo} - Override - Feld: {apiUDFeld.Name} / Wert: {apiUDFeld.Value}");
                        }
                    }
                }
            }
        }
    }
}
