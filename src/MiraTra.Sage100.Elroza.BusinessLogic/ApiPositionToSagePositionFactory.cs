/*
 * Picks the converter for one incoming position type: headings, article lines, subtotals and text
 * lines each get their own strategy.
 */
using Sagede.OfficeLine.Wawi.Tools;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    public class ApiPositionToSagePositionFactory
    {
        static internal IApiPositionToSagePosition GetStrategy(Positionstyp positionstyp)
        {
            switch (positionstyp)
            {
                case Positionstyp.Titel:
                    return new ApiPositionToTitel();
                case Positionstyp.Artikel:
                    return new ApiPositionToArtikel();
                case Positionstyp.Zwischensumme:
                    return new ApiPositionToZwischensumme();
                case Positionstyp.Text:
                    return new ApiPositionToTexte();
            }
            // Any other position type is converted as an article line, so this method never
            // returns null.
            return new ApiPositionToArtikel();
        }
    }
}
