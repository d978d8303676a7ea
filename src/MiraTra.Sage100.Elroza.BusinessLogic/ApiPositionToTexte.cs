/*
 * Turns an incoming text line into a text position at the end of the document. Its long text is
 * the whole description, not cut to 50 characters like headings, and the method always returns
 * true.
 */
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    internal class ApiPositionToTexte : IApiPositionToSagePosition
    {
        public bool Transform(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, Core.Datatypes.BelegPositionDto dtoPosition)
        {
            var position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Text);
            position.Langtext = dtoPosition.Bezeichnung;
            beleg.Positionen.Add(position);
            return true;
        }
    }
}
