/*
 * Adds heading positions. Transform adds one per incoming heading line, with the name cut to 50
 * characters. PrependDefaultTitel puts a heading named "Gruppe" at the very start of the document.
 */
using Sagede.Core.Tools;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    internal class ApiPositionToTitel : IApiPositionToSagePosition
    {
        public bool Transform(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, Core.Datatypes.BelegPositionDto dtoPosition)
        {
            var position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Titel);

            position.Bezeichnung1 = dtoPosition.Bezeichnung.Left(50);

            beleg.Positionen.Add(position);
            return true;
        }

        /// <summary>
        /// Inserts at index 0, so the heading goes before every position already in the document,
        /// whenever it is called.
        /// </summary>
        public static void PrependDefaultTitel(Beleg beleg)
        {
            BelegPosition position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Titel);
            position.Bezeichnung1 = "Gruppe";
            beleg.Positionen.Insert(0, position);
        }
    }
}
