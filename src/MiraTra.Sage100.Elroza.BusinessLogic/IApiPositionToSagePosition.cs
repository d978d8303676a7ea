/*
 * Contract for one position converter: it appends to the document and returns whether its position
 * was added.
 */
using MiraTra.Sage100.Elroza.Core.Datatypes;
using Sagede.OfficeLine.Wawi.BelegEngine;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    internal interface IApiPositionToSagePosition
    {
        bool Transform(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, BelegPositionDto dtoPosition);
    }
}
