/*
 * Builds a stock position for one storage place and converts a quantity entered in any of the
 * article's units into the stock unit (LME). GetLagerPosition loads the article and variant into a
 * LagerassistentHandler and lets it read stock details into the new position. It then sets the
 * entered Mengenart on the handler's MengenUmrechnung and passes that object to the conversion.
 * The conversion walks the unit chain one Transform call per step, using the factors and decimal
 * places held in MengenUmrechnung.
 */
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.LagerbewegungProxyEngine;
using Sagede.OfficeLine.Wawi.LagerEngine;

namespace MiraTra.Sage100.Elroza.BusinessLogic.Helper
{
    // positionsweise
    class ElrozaLagerHelper
    {
        /// <summary>
        /// ermittelt zu einer Belegposition die Lagerposition für den angegebenen Platz
        /// und rechnet die erfasste Menge anhand der Mengenart in die Lagermenge um.
        /// </summary>
        /// <param name="mandant">mandant</param>
        /// <param name="platzId">ausgewählter Platz</param>
        /// <param name="artikelnummer">der im Beleg gewählte Artikel</param>
        /// <param name="auspraegungId">ausgewählte Ausprägung zum Artikel</param>
        /// <param name="menge">die eingegebene Menge</param>
        /// <param name="mengenart">die Mengenart der erfassten Menge</param>
        /// <returns></returns>
        internal static LagerPosition GetLagerPosition(Mandant mandant, int platzId, string artikelnummer, int auspraegungId, decimal menge, ArtikelMengenart mengenart)
        {         

            // Only the place handle is set here; the position object is then handed to
            // ReadLagerDetails.
            var lp = new LagerPosition() { PlatzHandle = platzId };

            var handler = new LagerassistentHandler(mandant);
            // The handler gets the article and variant before it reads stock details and before
            // its MengenUmrechnung is used.
            handler.InitArtikelData(artikelnummer, auspraegungId);
            handler.ReadLagerDetails(lp);
            // MengeArt has to be set before the conversion, which switches on it; any value the
            // handler held is overwritten.
            handler.MengenUmrechnung.MengeArt = mengenart;
            lp.Menge = CalcMengeErfassungToLagerMenge(menge, handler.MengenUmrechnung);
            // MengeBasis gets the converted stock-unit amount as well, not a separately computed
            // base-unit amount.
            lp.MengeBasis = lp.Menge;

            return lp;
        }

        /// <summary>
        /// taken from Sagede.OfficeLine.Wawi.LagerbewegungProxyEngine.LagerassistentHandler
        /// liefert: LageereinheitenmengenBerechnung
        /// </summary>
        /// <param name="mengeErfassung"></param>
        /// <param name="mengenUmrechnung"></param>
        /// <returns></returns>
        private static decimal CalcMengeErfassungToLagerMenge(decimal mengeErfassung, MengenUmrechnung mengenUmrechnung)
        {
            // Every branch ends in the stock unit: LME is returned unchanged, BME needs one
            // Lager2Basis step, VME two steps and VP three. Each step passes the Dezimalstellen
            // value named after the unit it converts into.
            switch (mengenUmrechnung.MengeArt)
            {
                case ArtikelMengenart.LagemengeneinheitLME:
                    return mengeErfassung;
                case ArtikelMengenart.BasismengeneinheitBME:
                    return Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeErfassung,
                                                          mengenUmrechnung.MengenumrechnungLager2Basis,
                                                          false,
                                                          mengenUmrechnung.DezimalstellenLME,
                                                          (short)2);
                // The sales unit goes to the base unit with MengenumrechnungVkEk2Basis and
                // DezimalstellenBME, then to the stock unit with the same call as the BME branch.
                case ArtikelMengenart.VerkaufsmengeneinheitVME:

                    decimal mengeVerkauf = Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeErfassung,
                                                                          mengenUmrechnung.MengenumrechnungVkEk2Basis,
                                                                          true,
                                                                          mengenUmrechnung.DezimalstellenBME,
                                                                          (short)0);

                    return Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeVerkauf,
                                                          mengenUmrechnung.MengenumrechnungLager2Basis,
                                                          false,
                                                          mengenUmrechnung.DezimalstellenLME,
                                                          (short)2);
                // Packaging first passes through the VkEk unit, so it needs the extra step in
                // CalcVerkaufsMengeToLagerMenge.
                case ArtikelMengenart.VerpackungVP:
                    return CalcVerkaufsMengeToLagerMenge(mengeErfassung, mengenUmrechnung);
                // Any other Mengenart is returned without conversion.
                default:
                    return mengeErfassung;
            }

        }

        /// <summary>
        /// bereinigte Kopie der Methodik für die interne Lagerverwaltung ob VP
        /// </summary>
        /// <param name="mengeVerkauf"></param>
        /// <param name="mengenUmrechnung"></param>
        /// <returns></returns>
        private static decimal CalcVerkaufsMengeToLagerMenge(decimal mengeVerkauf, MengenUmrechnung mengenUmrechnung)
        {
            // Packaging goes to the VkEk unit, VkEk to the base unit, and base to the stock unit.
            // The last step repeats the BME and VME branches, so every converting route ends with
            // the same rounding to DezimalstellenLME.
            decimal mengeVkEk = Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeVerkauf,
                                                              mengenUmrechnung.MengenumrechnungVP2VkEk,
                                                              true,
                                                              mengenUmrechnung.DezimalstellenVkEk,
                                                              (short)0);
            decimal mengeBasis = Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeVkEk,
                                                              mengenUmrechnung.MengenumrechnungVkEk2Basis,
                                                              true,
                                                              mengenUmrechnung.DezimalstellenBME,
                                                              (short)0);
            return Sagede.OfficeLine.Shared.ArtikelMengen.Transform(mengeBasis,
                                                          mengenUmrechnung.MengenumrechnungLager2Basis,
                                                          false,
                                                          mengenUmrechnung.DezimalstellenLME,
                                                          (short)2);
        }

    }
}
