/*
 * Turns engine errors or a single message into a logged BadRequestException.
 */
using MiraTra.Sage100.Elroza.Core;
using MiraTra.Sage100.Elroza.Core.Exceptions;
using Sagede.OfficeLine.Shared;

namespace MiraTra.Sage100.Elroza.BusinessLogic.Helper
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// <see cref="BadRequestException"/>
        /// </summary>
        /// <param name="errorMessage"></param>
        internal static void ThrowBadRequestException(string errorMessage)
        {
            // A plain message is wrapped as one Error item with code 0 and an empty second text,
            // so both overloads share one logging and throwing path.
            ApplicationStateInfo applicationStatusInfo = new ApplicationStateInfo();
            applicationStatusInfo.Add(new ApplicationStateInfoItem(0, errorMessage, string.Empty, ApplicationStateSeverity.Error));
            ThrowBadRequestException(applicationStatusInfo);
        }

        /// <summary>
        /// <see cref="BadRequestException"/>
        /// </summary>
        /// <param name="errors"></param>
        internal static void ThrowBadRequestException(ApplicationStateInfo errors)
        {
            // The combined description summary is logged before it is thrown. Neither overload
            // ever returns normally, so code after a call is reached only when the call was not
            // made.
            var summaries = errors.GetDescriptionSummary();

            TraceLog.LogException(summaries);

            throw new BadRequestException(summaries);
        }
    }
}
