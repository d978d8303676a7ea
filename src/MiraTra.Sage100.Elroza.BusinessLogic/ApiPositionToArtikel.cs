/*
 * Builds one article position from an incoming line and adds it to the document only after every
 * step has succeeded. It returns false only when the article itself can't be set. The order of
 * steps matters: article first, then price and quantity, then price refresh, discount and
 * calculation, then unit before base quantity, and only then the framework contract check, which
 * reads the final quantity, unit and delivery date. IsValidRahmenvertrag both checks the contract
 * and, on success, writes the contract price into the position. A valid contract also adds a text
 * position with the contract texts, placed directly before the article position.
 */
using MiraTra.Sage100.Elroza.BusinessLogic.Mapping;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.LagerEngine;
using Sagede.OfficeLine.Wawi.Tools;
using System;
using System.Linq;
using MiraTra.Sage100.Elroza.BusinessLogic.Helper;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.DataAccess;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Wawi.Tools.BelegBasic;
using TraceLog = MiraTra.Sage100.Elroza.Core.TraceLog;

namespace MiraTra.Sage100.Elroza.BusinessLogic
{
    internal class ApiPositionToArtikel : IApiPositionToSagePosition
    {
        public bool Transform(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, BelegPositionDto dtoPosition)
        {
            var position = new BelegPosition(beleg);
            position.Initialize(Positionstyp.Artikel);
            // Artikel muss zwingend gesetzt werden (je nach Mengenart bzw. Ausprägung)
            // Bei Mengenart und Mengeneinheit fängt Sage die Staffelmenge ab, d.h. wenn malwas falsch passt wird 1Stk zurückgegeben
            if (!position.SetArtikel(dtoPosition.Artikelnummer, ConversionHelper.ToInt32(dtoPosition.AuspraegungsHandle)))
            {
                // In diesem Fall wird die Position nicht hinzugefügt!
                TraceLog.LogVerbose($"SetArtikel: {dtoPosition.Artikelnummer} konnte nicht hinzugefügt werden.");
                // The new position is dropped without being added, and the caller sees false.
                return false;
            }

            // Zum Prüfen, siehe unten
            decimal lagermenge = dtoPosition.Lager.Sum(l => l.Menge);
            // Stock rows are only checked when their sum is above zero. Rows of 3 and 2 for a line
            // of 5 pass, while rows of 3 and 3 throw. An empty list sums to 0, which skips both
            // this check and the stock assignment below.
            if (lagermenge > 0 && lagermenge != dtoPosition.Menge)
                ExceptionHelper.ThrowBadRequestException("Die Summer der Lagerpositionen ist ungleich der Gesamtmenge der Position. Gesamtmenge: " + dtoPosition.Menge + " / Lagerpositionen: " + lagermenge);

            // VK-Liste hat vor dem gesendeten EP Vorrang, daher manuelle Eingabe zwingend erforderlich.
            // Ohne manuelle Eingabe würde der EP vom Artikel/VK-Liste überschrieben werden
            if (dtoPosition.Einzelpreis > 0 && position.Einzelpreis != dtoPosition.Einzelpreis)
            {
                // Only a positive incoming price that differs from the one Sage looked up is
                // taken. Flagging it as manual also skips RefreshArtikelpreis below.
                position.Einzelpreis = dtoPosition.Einzelpreis;
                position.IstEinzelpreisManuell = true;
            }

            // A quantity of zero or less keeps the quantity Sage set together with the article.
            if (dtoPosition.Menge > 0 && position.Menge != dtoPosition.Menge)
                position.Menge = dtoPosition.Menge;

            // Wenn der Preis manuell gesetzt wurde, dann aktualisieren wir die Preise
            // auch nicht, denn dies würde wiederum den manuell gesetzten Preis wieder überschrieben werden

            if (!position.IstEinzelpreisManuell)
                position.RefreshArtikelpreis();

            // A discount of zero or less leaves the position's discount as it is.
            if (dtoPosition.Rabatt > 0 && position.Rabatt != dtoPosition.Rabatt)
                position.Rabatt = dtoPosition.Rabatt;

            // Bezeichnung1 möglicherweise übergeben.
            position.Calculate();
            // The name is set after Calculate. Longer names are cut to 50 characters.
            if (!string.IsNullOrWhiteSpace(dtoPosition.Bezeichnung))
                position.Bezeichnung1 = dtoPosition.Bezeichnung.Left(50);

            // Mengeneinheit muss VOR RefreshBasismenge gesetzt werden. Ansonsten wird die Basismenge auf
            // die erste Einheit gesetzt, also z.B. StCa statt ST.
            if (!string.IsNullOrWhiteSpace(dtoPosition.Mengeneinheit)
                && LookUps.MengeneinheitIsBasisOderVerkauf(mandant, dtoPosition.Artikelnummer, dtoPosition.Mengeneinheit))
            {
                // Only reached for a unit that LookUps accepts as a base or sales unit of the
                // article. Any other incoming unit is ignored without an error, and Sage's unit
                // stays.
                var mengenart = ElrozaBelegHelper.GetMengenartForMengeneinheit(mandant, dtoPosition.Artikelnummer, dtoPosition.Mengeneinheit);

                // A unit that passes the lookup but has no quantity type ends the request with a
                // bad-request exception, before the position is added.
                if (!mengenart.HasValue)
                    ExceptionHelper.ThrowBadRequestException("Die Mengeneinheit '" + dtoPosition.Mengeneinheit + "' ist für den Artikel '" + dtoPosition.Artikelnummer + "' nicht gültig.");

                position.Mengeneinheit = dtoPosition.Mengeneinheit;
                position.Mengenart = mengenart.Value;
            }

            // Der übergebene Mengeneinheit würde sonst übernommen werden
            position.RefreshBasismenge(overrideMengeneinheit: true);

            // DateTime.MinValue means no date was sent, so the position's own delivery date stays.
            // That date is what the contract period check compares against.
            if (dtoPosition.Liefertermin != DateTime.MinValue)
                position.Liefertermin = dtoPosition.Liefertermin;

            if (!string.IsNullOrWhiteSpace(dtoPosition.Memo))
                position.Memo = dtoPosition.Memo;

            if (!string.IsNullOrWhiteSpace(dtoPosition.Kostenstelle))
                position.Kostenstelle = dtoPosition.Kostenstelle;

            if (!string.IsNullOrWhiteSpace(dtoPosition.Kostentraeger))
                position.Kostentraeger = dtoPosition.Kostentraeger;

            // The handle is set before validation because IsValidRahmenvertrag reads it from the
            // position. If any check fails, it is reset to 0, so the article is still added, just
            // without a contract.
            if (dtoPosition.RahmenvertragID > 0)
            {
                position.RahmenvertragsHandle = dtoPosition.RahmenvertragID;
                if (IsValidRahmenvertrag(mandant, beleg, position))
                {
                    // The text position is added to the document at once, so it lands before the
                    // article position, which is only added at the end.
                    var ravTextPosition = new BelegPosition(beleg);
                    ravTextPosition.Initialize(Positionstyp.Text);
                    ravTextPosition.GetRavTexte(dtoPosition.RahmenvertragID);
                    beleg.Positionen.Add(ravTextPosition);
                }
                else
                {
                    position.RahmenvertragsHandle = 0;
                }
            }

            // Die Summer der Lagerpositionen MUSS der Gesamtmenge der Position entsprechen
            if (lagermenge > 0)
            {
                // Sage's own stock rows are replaced by one row per incoming stock entry, using
                // the final quantity type of the position.
                position.Lagerplatz.Clear();
                // Sequenz als Schlüssel muss null sein, da Sage dies als neue Lagerpositionen interpretiert
                foreach (BelegPositionLagerDto dtoLager in dtoPosition.Lager)
                {
                    position.Lagerplatz.Add(
                        ElrozaLagerHelper.GetLagerPosition(mandant, dtoLager.PlatzId, position.Artikelnummer, position.AuspraegungsHandle, dtoLager.Menge, position.Mengenart));
                }
            }

            // Incoming custom fields override the position's fields of the same name. The label
            // only tags log lines.
            UDFMapper.ApplyUserDefinedFields($"Pos: {position.Artikelnummer}", dtoPosition.UserProperties, position.UserProperties);

            // Die Position wird erst am Ende hinzugefügt, für den Fall dass eine Exception ausgelöst wird,
            // ansonsten hätte man ein unvollständig gespeicherte Position im Beleg
            beleg.Positionen.Add(position);

            // Reached only after the position is in the document.
            return true;
        }

        /// <summary>
        /// Runs the checks in order, and the first failure logs a verbose reason and returns false.
        /// The checks are: contract document type, contract found, active, same account, same
        /// article, matching unit if the contract names one, not ended, delivery date within the
        /// period, enough open quantity unless overbooking is allowed, and a positive price.
        /// Passing them all sets the contract price as unit price, replacing any price taken
        /// earlier in Transform.
        /// </summary>
        private bool IsValidRahmenvertrag(Sagede.OfficeLine.Engine.Mandant mandant, Beleg beleg, BelegPosition position)
        {
            if (!beleg.IstRavBelegart())
            {
                TraceLog.LogVerbose($"Belegart {beleg.Belegart} ist keine Rahmenvertragsbelegart.");
                return false;
            }

            var rav = Rahmenvertrag.Get(mandant, position.RahmenvertragsHandle);
            if (rav == null)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} konnte nicht gefunden werden.");
                return false;
            }

            if (!rav.Aktiv)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist nicht aktiv.");
                return false;
            }

            if (rav.Kto != beleg.A0Konto)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist nicht gültig für Konto {beleg.A0Konto} (Konto des Rahmenvertrags: {rav.Kto}).");
                return false;
            }

            if (rav.Artikelnummer != position.Artikelnummer)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist nicht gültig für Artikel {position.Artikelnummer} (Artikel des Rahmenvertrags: {rav.Artikelnummer}).");
                return false;
            }

            if (rav.MengeneinheitVKEK != null &&
                rav.MengeneinheitVKEK != position.Mengeneinheit)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist nicht gültig für Mengeneinheit {position.Mengeneinheit} (Mengeneinheit des Rahmenvertrags: {rav.MengeneinheitVKEK}).");
                return false;
            }

            // The contract counts as ended only when this flag equals -1. Null or any other value
            // passes.
            if (rav.IstBeendet.HasValue &&
                rav.IstBeendet.Value == -1)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist beendet.");
                return false;
            }

            // If either bound is missing, the period isn't checked. A delivery date equal to
            // either bound passes, since both comparisons are strict.
            if ((rav.Vertragsbeginn.HasValue && rav.Vertragsende.HasValue) &&
                (position.Liefertermin < rav.Vertragsbeginn.Value || position.Liefertermin > rav.Vertragsende.Value))
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} ist nicht gültig für Liefertermin {position.Liefertermin:d} (Vertragszeitraum: {rav.Vertragsbeginn.Value:d} - {rav.Vertragsende.Value:d}).");
                return false;
            }

            bool ueberbuchbar = (rav.Ueberbuchbar.HasValue && rav.Ueberbuchbar.Value == -1);
            if (!ueberbuchbar)
            {
                // Only reached when overbooking isn't allowed, so false is always passed here.
                // With 8 open and 10 needed the check fails; with 10 open and 10 needed it passes.
                var verfuegbar = position.GetRahmenvertragOffeneMenge(ueberbuchbar);
                if (verfuegbar < position.Menge)
                {
                    TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} hat nicht genügend offene Menge (offen: {verfuegbar}, benötigt: {position.Menge}).");
                    return false;
                }
            }

            // A missing contract price, or one of zero or less, rejects the contract.
            if (!rav.Rahmenpreis.HasValue || rav.Rahmenpreis.Value <= 0)
            {
                TraceLog.LogVerbose($"Rahmenvertrag {position.RahmenvertragsHandle} hat keinen gültigen Preis.");
                return false;
            }
            else
            {
                // The contract price overrides the incoming or list price. IstEinzelpreisManuell
                // keeps whatever value it had.
                position.Einzelpreis = rav.Rahmenpreis.Value;
                return true;
            }
        }
    }
}
