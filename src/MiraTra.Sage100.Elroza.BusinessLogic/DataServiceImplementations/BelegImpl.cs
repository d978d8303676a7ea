/*
 * Creates and saves a Sage sales or purchase document from a BelegDto, then returns the saved
 * document mapped back to a DTO. Create fills the engine Beleg in a fixed order: initialization
 * and account, reference document, payment terms, header fields, project, delivery and invoice
 * addresses, positions, recalculation, user-defined fields, validation and save. Each required
 * engine step that returns false ends the call through ExceptionHelper, which throws a
 * BadRequestException built from beleg.Errors. Optional settings such as a delivery address, an
 * invoice account or a project are skipped without error when the engine rejects them.
 */
using MiraTra.Sage100.Elroza.BusinessLogic.Helper;
using MiraTra.Sage100.Elroza.BusinessLogic.Mapping;
using MiraTra.Sage100.Elroza.Core;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.DataAccess;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;
using System;
using System.Linq;

namespace MiraTra.Sage100.Elroza.BusinessLogic.DataServiceImplementations
{
    public class BelegImpl
    {
        public BelegDto Create(Mandant mandant, BelegDto dto, Erfassungsart erfassungsart)
        {
            // The using block disposes the engine document both after a successful save and when
            // an exception is thrown; the Erfassungsart chooses sales or purchase handling in the
            // address and contact branches below.
            using (var beleg = new Beleg(mandant, erfassungsart, true))
            {
                // The year passed is that of the accounting period containing today, which can
                // differ from the calendar year. Initialization and SetKonto must both succeed
                // before anything else, and either failure throws.
                if (!beleg.Initialize(dto.Kennzeichen, DateTime.Today, (short)mandant.PeriodenManager.Perioden.Date2Periode(DateTime.Today).Jahr))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                if (!beleg.SetKonto(dto.A0Konto))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                // A reference document is linked only when its handle is positive and it exists
                // for this Erfassungsart; otherwise the handle is ignored without error. Linking
                // also puts the new document into the referenced document's Vorgang.
                if (dto.ReferenzBelegHandle > 0)
                {
                    if (LookUps.BelegExists(mandant, dto.ReferenzBelegHandle, erfassungsart))
                    {
                        beleg.VKBelegHandleVorverkaufsbeleg = dto.ReferenzBelegHandle;
                        beleg.SetVorgangsHandle(LookUps.BelegVorgangsId(mandant, dto.ReferenzBelegHandle, erfassungsart));
                    }
                }

                beleg.ReadStandardTexte();

                SetZahlungsKond(mandant, dto, beleg);

                beleg.Bearbeiter = mandant.Benutzer.Name;

                beleg.Referenznummer = dto.Referenznummer;
                beleg.Referenzzeichen = dto.Referenzzeichen;

                // DateTime.MinValue means no delivery date was sent, so the document keeps its
                // current value; a blank Lieferbedingung is likewise left untouched.
                if (dto.Liefertermin != DateTime.MinValue)
                    beleg.Liefertermin = dto.Liefertermin;

                if (!string.IsNullOrWhiteSpace(dto.Lieferbedingung))
                    beleg.Lieferbedingung = dto.Lieferbedingung;

                SetProjekt(dto, beleg);

                // The main contact is taken only if it belongs to the A0 account; an unknown
                // handle is dropped silently.
                if (dto.AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromKonto(mandant, dto.A0Konto, dto.AnsprechpartnerHandle))
                    beleg.A0AnsprechpartnerHandle = dto.AnsprechpartnerHandle;

                // The delivery address branches exclude each other. In a sales document the
                // address number must belong to the A0 account. If it does not, control falls
                // through, skips the purchase branch and uses the free-text address when A1Name1
                // is filled. If SetLieferadresse returns false, no address or contact is set and
                // no error is raised.
                if (dto.A1AdressNummer > 0 && erfassungsart == Erfassungsart.VerkaufsBeleg && LookUps.IsLieferanschriftFromKonto(mandant, dto.A0Konto, dto.A1AdressNummer))
                {
                    if (beleg.SetLieferadresse(dto.A1AdressNummer))
                    {
                        beleg.A1AdressNummer = dto.A1AdressNummer;

                        if (dto.A1AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromKonto(mandant, dto.A0Konto, dto.A1AnsprechpartnerHandle))
                        {
                            beleg.A1AnsprechpartnerHandle = dto.A1AnsprechpartnerHandle;
                        }
                    }
                }
                else if (dto.A1AdressNummer > 0 && erfassungsart == Erfassungsart.EinkaufsBeleg)
                {
                    // Purchase documents skip the account check for the address number, and the
                    // delivery contact is checked against that address instead of against the A0
                    // account.
                    if (beleg.SetLieferadresse(dto.A1AdressNummer))
                    {
                        beleg.A1AdressNummer = dto.A1AdressNummer;

                        if (dto.A1AnsprechpartnerHandle > 0 && LookUps.IsAnsprechpartnerFromAdresse(mandant, dto.A1AdressNummer, dto.A1AnsprechpartnerHandle))
                        {
                            beleg.A1AnsprechpartnerHandle = dto.A1AnsprechpartnerHandle;
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(dto.A1Name1))
                {
                    // This free-text delivery address applies only when no address number was
                    // applied; its contact handle is set without any lookup.
                    beleg.A1Anrede = dto.A1Anrede;
                    beleg.A1Name1 = dto.A1Name1;
                    beleg.A1Name2 = dto.A1Name2;
                    beleg.A1Land = dto.A1Land;
                    beleg.A1Postleitzahl = dto.A1Postleitzahl;
                    beleg.A1Zusatz = dto.A1Zusatz;
                    beleg.A1Ort = dto.A1Ort;
                    beleg.A1Strasse = dto.A1Strasse;

                    if (dto.A1AnsprechpartnerHandle > 0) beleg.A1AnsprechpartnerHandle = dto.A1AnsprechpartnerHandle;
                }

                // The free-text invoice address is copied only after the engine accepts A2Konto
                // and A2Name1 is filled. A rejected account change skips this whole block without
                // error.
                if (!string.IsNullOrWhiteSpace(dto.A2Konto))
                {
                    if (beleg.SetAbweichendesRechnungsKonto(dto.A2Konto, true))
                    {
                        if (!string.IsNullOrWhiteSpace(dto.A2Name1))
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
                            {
                                // Sales documents store the invoice contact as a string in
                                // A2Ansprechpartner, and purchase documents store it in
                                // EKRechnungVonAnsprechpartnerHandle.
                                if (erfassungsart == Erfassungsart.VerkaufsBeleg)
                                    beleg.A2Ansprechpartner = dto.A2AnsprechpartnerHandle.ToString();
                                else if (erfassungsart == Erfassungsart.EinkaufsBeleg)
                                    beleg.EKRechnungVonAnsprechpartnerHandle = dto.A2AnsprechpartnerHandle;
                            }
                        }
                    }
                }

                foreach (var pos in dto.Positionen)
                    ApiPositionToSagePositionFactory.GetStrategy(pos.Positionstyp).Transform(mandant, beleg, pos);

                // Renumber and Calculate run after all positions are added, so numbering and
                // totals cover every position before validation.
                beleg.Renumber();
                beleg.Calculate(true);

                UDFMapper.ApplyUserDefinedFields("Beleg", dto.UserProperties, beleg.UserProperties);

                // Validate runs before Save, so rule violations come back as a bad request with
                // the engine's messages.
                if (!beleg.Validate())
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                if (!beleg.Save(true))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);

                // The mapping reads the document after Save, so the DTO reflects the stored state,
                // including Handle and Belegnummer.
                return Mapper.BelegToDto(beleg);
            }
        }

        /// <summary>
        /// All target and source fields are logged first. A source value is then copied only when
        /// the target has a field of that name, the value is non-null, and its string form differs
        /// from the source field's DefaultValue. A field still at its default leaves the target
        /// unchanged.
        /// </summary>
        private void ApplyUserDefinedFields(string loginfo, UserDefinedFieldCollection fromUserProperties, UserDefinedFieldCollection toUserProperties)
        {
            foreach (UserDefinedField item in toUserProperties)
            {
                TraceLog.LogVerbose($"{ loginfo } - Sage - Feld: { item.Name } / Wert: { item.Value }");
            }

            foreach (UserDefinedField item in fromUserProperties)
            {
                TraceLog.LogVerbose($"{ loginfo } - API - Feld: { item.Name } / Wert: { item.Value }");
            }

            foreach (UserDefinedField up in fromUserProperties)
            {
                if (toUserProperties.Contains(up.Name))
                {
                    if (up.Value != null && ConversionHelper.ToString(up.Value) != up.DefaultValue)
                    {
                        toUserProperties[up.Name].Value = up.Value;

                        TraceLog.LogVerbose($"{ loginfo } - Override - Feld: { up.Name } / Wert: { up.Value }");
                    }
                }
            }
        }

        /// <summary>
        /// The boolean returned by SetProjekt goes into VKHatProjektUpdate and is not checked, so
        /// an unknown project does not fail the call; purchase documents never get a project.
        /// </summary>
        private void SetProjekt(BelegDto dto, Beleg beleg)
        {
            if (beleg.Erfassungsart == Erfassungsart.VerkaufsBeleg && !string.IsNullOrWhiteSpace(dto.Projektnummer))
            {
                beleg.VKHatProjektUpdate = beleg.SetProjekt(dto.Projektnummer);
            }
        }

        /// <summary>
        /// A named payment term is tried first; if the engine rejects it, the account's
        /// Kontokorrent term is used, and only a failure of that fallback throws. With a blank name
        /// the account's term is used directly.
        /// </summary>
        private void SetZahlungsKond(Mandant mandant, BelegDto dto, Beleg beleg)
        {
            if (!string.IsNullOrWhiteSpace(dto.ZKDBezeichnung))
            {
                if (!beleg.SetZkd(dto.ZKDBezeichnung))
                {
                    if (!beleg.SetZkd(LookUps.KontokorrentZahlungskond(mandant, dto.A0Konto)))
                        ExceptionHelper.ThrowBadRequestException(beleg.Errors);
                }
            }
            else
            {
                if (!beleg.SetZkd(LookUps.KontokorrentZahlungskond(mandant, dto.A0Konto)))
                    ExceptionHelper.ThrowBadRequestException(beleg.Errors);
            }
        }
    }
}
