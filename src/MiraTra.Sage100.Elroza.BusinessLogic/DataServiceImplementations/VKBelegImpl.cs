/*
 * Creates and saves a sales document from a BelegDto, then maps the saved document back to a DTO.
 * Create works in a fixed order: initialize the document for today's period, set the customer
 * account, payment terms, header fields and addresses, then add each position, renumber,
 * recalculate, copy user fields, validate and save. Failures of Initialize, SetKonto, payment
 * terms and Save go through Throw, which logs the error summary and raises BadRequestException,
 * while an article that cannot be set only skips its position. The Beleg sits in a using block, so
 * it is disposed once mapping returns.
 */
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.BelegBasic;
using Sagede.OfficeLine.Wawi.Tools;
using System;
using System.Linq;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Shared;
using Sagede.OfficeLine.Wawi.Structs;
using Sagede.Core.Tools;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.DataAccess;
using MiraTra.Sage100.Elroza.Core;
using MiraTra.Sage100.Elroza.BusinessLogic.Mapping;

namespace MiraTra.Sage100.Elroza.BusinessLogic.DataServiceImplementations
{
    public class VKBelegImpl
    {
        public BelegDto Create(Mandant mandant, BelegDto dto)
        {
            using (var beleg = new Beleg(mandant, Erfassungsart.Verkauf, true))
            {
                // The fiscal year passed in is taken from the period that contains today's date.
                if (!beleg.Initialize(dto.Kennzeichen, DateTime.Today, (short)mandant.PeriodenManager.Perioden.Date2Periode(DateTime.Today).Jahr))
                    Throw(beleg.Errors);

                if (!beleg.SetKonto(dto.A0Konto, false))
                    Throw(beleg.Errors);

                // Only a positive handle links a presale document; zero or negative leaves the
                // link unset.
                if (dto.ReferenzBelegHandle > 0)
                    beleg.VKBelegHandleVorverkaufsbeleg = dto.ReferenzBelegHandle;

                beleg.ReadStandardTexte(true);

                SetZahlungsKond(mandant, dto, beleg);

                beleg.Bearbeiter = mandant.Benutzer.Name;
                beleg.Referenznummer = dto.Referenznummer;
                beleg.Referenzzeichen = dto.Referenzzeichen;
                // DateTime.MinValue counts as "not supplied", so the document keeps its default
                // delivery date.
                if (dto.Liefertermin != DateTime.MinValue)
                    beleg.Liefertermin = dto.Liefertermin;
                SetProjekt(dto, beleg);


                // The contact is taken only if it belongs to A0Konto; otherwise it is dropped
                // without an error.
                if (dto.AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromKonto(mandant, dto.A0Konto, dto.AnsprechpartnerHandle))
                    beleg.A0AnsprechpartnerHandle = dto.AnsprechpartnerHandle;

                // A stored address number that belongs to the account wins; the free-text address
                // is used only when A1Name1 is filled; with neither, no delivery address is set
                // here.
                if (dto.A1AdressNummer > 0 && LookUps.IsLieferanschriftFromKonto(mandant, dto.A0Konto, dto.A1AdressNummer))
                {
                    beleg.SetLieferadresse(dto.A1AdressNummer);
                }
                else if (!String.IsNullOrWhiteSpace(dto.A1Name1))
                {
                    beleg.A1Anrede = dto.A1Anrede;
                    beleg.A1Name1 = dto.A1Name1;
                    beleg.A1Name2 = dto.A1Name2;
                    beleg.A1Land = dto.A1Land;
                    beleg.A1Postleitzahl = dto.A1Postleitzahl;
                    beleg.A1Zusatz = dto.A1Zusatz;
                    beleg.A1Ort = dto.A1Ort;
                    beleg.A1Strasse = dto.A1Strasse;
                    if (dto.A1AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromKonto(mandant, dto.A0Konto, dto.A1AnsprechpartnerHandle))
                        beleg.A1AnsprechpartnerHandle = dto.A1AnsprechpartnerHandle;
                }

                if (!String.IsNullOrWhiteSpace(dto.A2Konto))
                {
                    // If the billing account is rejected, its address fields are ignored and no
                    // error is raised.
                    if (beleg.SetAbweichendesRechnungsKonto(dto.A2Konto, true, true))
                    {
                        if (!String.IsNullOrWhiteSpace(dto.A2Name1))
                        {
                            beleg.A2Anrede = dto.A2Anrede;
                            beleg.A2Name1 = dto.A2Name1;
                            beleg.A2Name2 = dto.A2Name2;
                            beleg.A2Land = dto.A2Land;
                            beleg.A2Postleitzahl = dto.A2Postleitzahl;
                            beleg.A2Zusatz = dto.A2Zusatz;
                            beleg.A2Ort = dto.A2Ort;
                            beleg.A2Strasse = dto.A2Strasse;
                            if (dto.A2AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromKonto(mandant, dto.A2Konto, dto.A2AnsprechpartnerHandle))
                                beleg.A2Ansprechpartner = dto.A2AnsprechpartnerHandle.ToString();
                        }
                    }
                }

                // Positions are added in dto order; a skipped position leaves a gap that Renumber
                // closes later.
                foreach (var pos in dto.Positionen)
                {
                    var p = new BelegPosition(beleg);
                    p.Initialize(Positionstyp.Artikel);

                    // An article that cannot be set is logged at verbose level and skipped, and
                    // the remaining positions still run.
                    if (!p.SetArtikel(pos.Artikelnummer, ConversionHelper.ToInt32(pos.AuspraegungsHandle)))
                    {
                        TraceLog.LogVerbose("SetArtikel: " + pos.Artikelnummer + " konnte nicht hinzugefügt werden.");
                        continue;
                    }

                    // The price is overridden only when it is positive and differs; the manual
                    // flag then stops RefreshArtikelpreis from replacing it.
                    if (pos.Einzelpreis > 0 && p.Einzelpreis != pos.Einzelpreis)
                    {
                        p.Einzelpreis = pos.Einzelpreis;
                        p.IstEinzelpreisManuell = true;

                    }
                    if (pos.Menge > 0 && p.Menge != pos.Menge)
                    {
                        p.Menge = pos.Menge;
                    }

                    // The base quantity is refreshed after the quantity change. For example, a dto
                    // price of 0 keeps the article price, which is then recomputed for the new
                    // quantity.
                    p.RefreshBasismenge(true, 2);
                    if (!p.IstEinzelpreisManuell) {
                        p.RefreshArtikelpreis();
                    }

                    // The discount is applied after the price refresh, so Calculate uses the final
                    // price, quantity and discount.
                    if (pos.Rabatt > 0 && p.Rabatt != pos.Rabatt)
                    {
                        p.Rabatt = pos.Rabatt;
                    }

                    p.Calculate();

                    if (!String.IsNullOrWhiteSpace(pos.Bezeichnung)) //es wird die Bezeichnung mit der aus der Position überschrieben
                        p.Bezeichnung1 = pos.Bezeichnung.Left(50);// verhindern wir einen Fehlerwenn die Länge des Strings die Zeichenlänge des Artikelfelds überschreitet

                    // The unit is accepted only if it is the article's base or sales unit.
                    if (!String.IsNullOrWhiteSpace(pos.Mengeneinheit) && LookUps.MengeneinheitIsBasisOderVerkauf(mandant, pos.Artikelnummer, pos.Mengeneinheit))
                        p.Mengeneinheit = pos.Mengeneinheit;

                    if (pos.Liefertermin != DateTime.MinValue)
                        p.Liefertermin = pos.Liefertermin;

                    if (!String.IsNullOrWhiteSpace(pos.Memo))
                        p.Memo = pos.Memo;

                    ApplyUserDefinedFields(pos.UserProperties, p.UserProperties);

                    beleg.Positionen.Add(p);
                }
                // Renumbering and calculation run once, after all positions are added, so the
                // totals include every position.
                beleg.Renumber();
                beleg.Calculate(true);

                ApplyUserDefinedFields(dto.UserProperties, beleg.UserProperties);

                // The result of Validate is not checked; only the result of Save decides whether
                // to throw.
                beleg.Validate();

                if (!beleg.Save(false))
                    Throw(beleg.Errors);

                return Mapper.BelegToDto(beleg);
            }
        }

        /// <summary>
        /// Copies values only for names that exist in the target; null values are skipped so the
        /// target keeps its own value, and extra source fields are ignored.
        /// </summary>
        private static void ApplyUserDefinedFields(UserDefinedFieldCollection fromUserProperties, UserDefinedFieldCollection toUserProperties)
        {
            foreach (var field in fromUserProperties)
            {
                if (toUserProperties.Contains(field.Name))
                {
                    if (field.Value != null)
                    {
                        toUserProperties[field.Name].Value = field.Value;
                    }
                }
            }
        }
        private static void SetProjekt(BelegDto dto, Beleg beleg)
        {
            if (!String.IsNullOrWhiteSpace(dto.Projektnummer))
            {
                // VKHatProjektUpdate records whether SetProjekt succeeded; a blank project number
                // leaves both untouched.
                beleg.VKHatProjektUpdate = beleg.SetProjekt(dto.Projektnummer);
            }
        }

        /// <summary>
        /// The named payment terms are tried first; if they are rejected, the account's default
        /// terms are used; if those fail too, it throws. With no name given, it goes straight to
        /// the account default.
        /// </summary>
        private void SetZahlungsKond(Mandant mandant, BelegDto dto, Beleg beleg)
        {
            if (!String.IsNullOrWhiteSpace(dto.ZKDBezeichnung))
            {
                if (!beleg.SetZkd(dto.ZKDBezeichnung)) // Vorgang wird zugeordnet, wenn nicht prüfen ob ZKD von Haus aus gültig und auzordnen.
                {
                    if (!beleg.SetZkd(LookUps.KontokorrentZahlungskond(mandant, dto.A0Konto)))
                        Throw(beleg.Errors);
                }
            }
            else
            {
                if (!beleg.SetZkd(LookUps.KontokorrentZahlungskond(mandant, dto.A0Konto)))
                    Throw(beleg.Errors);
            }
        }

        private void Throw(ApplicationStateInfo errors)
        {
            // The same summary text is logged and used as the exception message.
            var msg = errors.GetDescriptionSummary();
            MiraTra.Sage100.Elroza.Core.TraceLog.LogException(msg);
            throw new Core.Exceptions.BadRequestException(msg);

        }

    }

}
