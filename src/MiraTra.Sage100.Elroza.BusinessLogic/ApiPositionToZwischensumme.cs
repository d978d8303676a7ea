/*
 * Appends subtotal positions at the end of the document. Transform takes the incoming name, cut to
 * 50 characters, and the discount as sent. AppendDefaultZwischensumme adds one named
 * "Zwischensumme" with no discount.
 */
using Sagede.Core.Tools;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    internal class ApiPositionToZwischensumme : IApiPositionToSagePosition
    {
        public bool Transform(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, Core.Datatypes.BelegPositionDto dtoPosition)
        {
            var position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Zwischensumme);

            position.Bezeichnung1 = dtoPosition.Bezeichnung.Left(50);
            // Unlike on article lines, the discount is taken even when it is zero.
            position.Rabatt = dtoPosition.Rabatt;
            beleg.Positionen.Add(position);
            return true;
        }

        public static void AppendDefaultZwischensumme(Beleg beleg)
        {
            BelegPosition position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Zwischensumme);
            position.Bezeichnung1 = "Zwischensumme";
            position.Rabatt = 0;
            beleg.Positionen.Add(position);
        }
    }
}
