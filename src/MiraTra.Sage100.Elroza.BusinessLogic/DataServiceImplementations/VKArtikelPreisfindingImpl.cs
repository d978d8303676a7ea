/*
 * Computes a sales price for one customer, article, variant, quantity and unit by building a
 * temporary sales document with a single position and letting the engine price it. The document is
 * never saved; it is disposed after SetResult hands back unit price, discount amount, discount
 * rate and total.
 */
using MiraTra.Sage100.Elroza.BusinessLogic.Helper;
using MiraTra.Sage100.Elroza.RealTimeData.DataServices;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.BelegBasic;
using Sagede.OfficeLine.Wawi.BelegEngine;
using System;

namespace MiraTra.Sage100.Elroza.BusinessLogic.DataServiceImplementations
{
    public class VKArtikelPreisfindingImpl
    {
        public void Execute(Mandant mandant, strVKArtikelPreisfinding bo)
        {
            using (var beleg = new Beleg(mandant, Sagede.OfficeLine.Wawi.Tools.Erfassungsart.VerkaufsBeleg, true))
            {
                if (!beleg.Initialize("VLL", DateTime.Today, (short)mandant.PeriodenManager.Perioden.Date2Periode(DateTime.Today).Jahr))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                if (!beleg.SetKonto(bo.Kundennummer))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                var position = new BelegPosition(beleg);
                position.Initialize(Sagede.OfficeLine.Wawi.Tools.Positionstyp.Normal);
                if (!position.SetArtikel(bo.Artikelnummer, bo.AuspraegungId))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                position.Menge = bo.Menge;
                position.Mengeneinheit = bo.Mengeneinheit;

                // The unit must match one of the article's units. ThrowBadRequestException always
                // throws, so mengenart.Value below is reached only when a value exists.
                var mengenart = ElrozaBelegHelper.GetMengenartForMengeneinheit(mandant, bo.Artikelnummer, bo.Mengeneinheit);
                if (!mengenart.HasValue)
                    ExceptionHelper.ThrowBadRequestException("Die Mengeneinheit '" + bo.Mengeneinheit + "' ist für den Artikel '" + bo.Artikelnummer + "' nicht gültig.");

                position.Mengenart = mengenart.Value;
                // Quantity, unit and Mengenart are all set before the base quantity is refreshed,
                // and the price lookup and Calculate follow in that order.
                position.RefreshBasismenge(true, 2);

                position.RefreshArtikelpreis();
                position.Calculate();

                bo.SetResult(position.Einzelpreis, position.RabattBetrag, position.Rabatt, position.Gesamtpreis);
            }
        }
    }
}
