/*
 * Copies an engine Beleg into a BelegDto, including header fields, delivery and invoice addresses,
 * user-defined fields and positions with their storage-place quantities.
 */
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.RealTimeData.DataServices;
using Sagede.OfficeLine.Wawi.BelegEngine;
using System;
using System.Linq;

namespace MiraTra.Sage100.Elroza.BusinessLogic.Mapping
{
    internal static class Mapper
    {
        public static BelegDto BelegToDto(Beleg beleg)
        {
            var dto = new BelegDto();

            // The null check comes after the DTO is created, but nothing has been read from beleg
            // before it.
            if (beleg is null) throw new ArgumentNullException(nameof(beleg));

            dto.A0Konto = beleg.A0Konto;
            dto.Belegart = beleg.Belegart.Bezeichnung;
            dto.Belegdatum = beleg.Belegdatum;
            dto.Belegjahr = beleg.Belegjahr;
            dto.Belegnummer = beleg.Belegnummer;
            dto.Bruttobetrag = beleg.Bruttobetrag;
            dto.Handle = beleg.Handle;
            dto.Kennzeichen = beleg.Kennzeichen;
            dto.Nettobetrag = beleg.Nettobetrag;
            dto.Referenznummer = beleg.Referenznummer;
            dto.Liefertermin = beleg.Liefertermin;
            dto.ZKDBezeichnung = beleg.ZKDBezeichnung;
            // A missing Hauptvorgang gives an empty project number rather than null.
            dto.Projektnummer = beleg.Hauptvorgang?.VKProjektnummer ?? "";
            dto.AnsprechpartnerHandle = beleg.A0AnsprechpartnerHandle;

            dto.A1AdressNummer = beleg.A1AdressNummer;
            dto.A1Anrede = beleg.A1Anrede;
            dto.A1AnsprechpartnerHandle = beleg.A1AnsprechpartnerHandle;
            dto.A1Name1 = beleg.A1Name1;
            dto.A1Ort = beleg.A1Ort;
            dto.A1Postleitzahl = beleg.A1Postleitzahl;
            dto.A1Strasse = beleg.A1Strasse;
            dto.A1Land = beleg.A1Land;
            dto.A1Name2 = beleg.A1Name2;
            dto.A1Zusatz = beleg.A1Zusatz;


            dto.A2Zusatz = beleg.A2Zusatz;
            dto.A2Strasse = beleg.A2Strasse;
            dto.A2Postleitzahl = beleg.A2Postleitzahl;
            dto.A2Ort = beleg.A2Ort;
            dto.A2Name2 = beleg.A2Name2;
            dto.A2Name1 = beleg.A2Name1;
            dto.A2Land = beleg.A2Land;
            dto.A2Anrede = beleg.A2Anrede;
            // The invoice contact is read back by converting the string A2Ansprechpartner, where
            // Create stores it for sales documents. EKRechnungVonAnsprechpartnerHandle is not read
            // here, and A2Konto comes from VKRechnungsempfaenger.
            dto.A2AnsprechpartnerHandle = Sagede.Core.Tools.ConversionHelper.ToInt32(beleg.A2Ansprechpartner);
            dto.A2Konto = beleg.VKRechnungsempfaenger;
            dto.Lieferbedingung = beleg.Lieferbedingung;
            dto.Referenzzeichen = beleg.Referenzzeichen;
            dto.ReferenzBelegHandle = beleg.VKBelegHandleVorverkaufsbeleg;
            dto.UserProperties = beleg.UserProperties;

            // A null Positionen leaves dto.Positionen null. Otherwise each position becomes a
            // BelegPositionDto with AuspraegungsHandle as a string, and each Lagerplatz entry
            // becomes a PlatzId and Menge pair.
            dto.Positionen = beleg.Positionen?.Select(p => new BelegPositionDto()
            {
                Bezeichnung = p.Bezeichnung1,
                Artikelnummer = p.Artikelnummer,
                AuspraegungsHandle = p.AuspraegungsHandle.ToString(),
                Einzelpreis = p.Einzelpreis,
                Gesamtpreis = p.Gesamtpreis,
                Handle = p.Handle,
                Lager = p.Lagerplatz.Select(l => new BelegPositionLagerDto()
                {
                    PlatzId = l.PlatzHandle,
                    Menge = l.Menge
                }).ToList(),
                Liefertermin = p.Liefertermin,
                Memo = p.Memo,
                Mengeneinheit = p.Mengeneinheit,
                Menge = p.Menge,
                Rabatt = p.Rabatt,
                UserProperties = p.UserProperties
            }).ToList();

            return dto;
        }
    }
}
