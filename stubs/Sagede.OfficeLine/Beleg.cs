/*
 * STAND-IN for the host's document engine (Sagede.OfficeLine.Wawi.*): a sales or purchase document
 * (Beleg) with its positions, plainly: it reads accounts, addresses, payment terms, articles, price
 * lists and framework contracts from the tenant database, computes the amounts and saves header and
 * positions. Not the host's code; written from the plug-in's calls. A failing call adds an error to
 * Errors and returns false.
 */
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using Sagede.OfficeLine.Wawi.BelegBasic;
using Sagede.OfficeLine.Wawi.LagerEngine;
using Sagede.OfficeLine.Wawi.Tools;
using Sagede.OfficeLine.Wawi.Tools.BelegBasic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagede.OfficeLine.Wawi.Tools
{
    public enum Erfassungsart
    {
        VerkaufsBeleg,
        Verkauf = VerkaufsBeleg,
        VKBeleg = VerkaufsBeleg,
        EinkaufsBeleg
    }

    public enum Positionstyp
    {
        Artikel,
        Normal = Artikel,
        Text,
        Titel,
        Zwischensumme
    }
}

namespace Sagede.OfficeLine.Wawi.Tools.BelegBasic
{
    public class Vorgang
    {
        public string VKProjektnummer { get; internal set; }
    }
}

namespace Sagede.OfficeLine.Wawi.BelegBasic
{
    public class Belegart
    {
        internal string Kennzeichen { get; set; }
        public string Bezeichnung { get; internal set; }
        internal bool IstRahmenvertrag { get; set; }

        public override string ToString() => Kennzeichen;
    }
}

namespace Sagede.OfficeLine.Wawi.BelegEngine
{
    public class Beleg : IDisposable
    {
        private int vorgangsHandle;
        private int? preisliste;

        /// <param name="ohneDialog">Has no effect in the stand-in.</param>
        public Beleg(Mandant mandant, Erfassungsart erfassungsart, bool ohneDialog = false)
        {
            Mandant = mandant;
            Erfassungsart = erfassungsart;
            UserProperties = UserDefinedFieldCollection.Load(mandant, Tabelle);
        }

        internal Mandant Mandant { get; }
        /// <summary>KHKVKBelege or KHKEKBelege; the positions are in that name plus "Positionen".</summary>
        internal string Tabelle => Erfassungsart == Erfassungsart.EinkaufsBeleg ? "KHKEKBelege" : "KHKVKBelege";
        internal int? Preisliste => preisliste;

        public Erfassungsart Erfassungsart { get; }
        public ApplicationStateInfo Errors { get; } = new ApplicationStateInfo();
        public List<BelegPosition> Positionen { get; } = new List<BelegPosition>();
        public UserDefinedFieldCollection UserProperties { get; }
        public Vorgang Hauptvorgang { get; } = new Vorgang();

        public int Handle { get; private set; }
        public string Kennzeichen { get; private set; }
        public Belegart Belegart { get; private set; }
        public DateTime Belegdatum { get; private set; }
        public int Belegjahr { get; private set; }
        public int Belegnummer { get; private set; }
        public decimal Nettobetrag { get; private set; }
        public decimal Bruttobetrag { get; private set; }
        public string ZKDBezeichnung { get; private set; }
        public string A0Konto { get; private set; }
        public string VKRechnungsempfaenger { get; private set; }
        public int VKBelegHandleVorverkaufsbeleg { get; set; }
        public bool VKHatProjektUpdate { get; set; }
        public string Bearbeiter { get; set; }
        public string Referenznummer { get; set; }
        public string Referenzzeichen { get; set; }
        public DateTime Liefertermin { get; set; }
        public string Lieferbedingung { get; set; }
        public int A0AnsprechpartnerHandle { get; set; }
        public int A1AdressNummer { get; set; }
        public int A1AnsprechpartnerHandle { get; set; }
        public string A1Anrede { get; set; }
        public string A1Name1 { get; set; }
        public string A1Name2 { get; set; }
        public string A1Zusatz { get; set; }
        public string A1Strasse { get; set; }
        public string A1Postleitzahl { get; set; }
        public string A1Ort { get; set; }
        public string A1Land { get; set; }
        public string A2Ansprechpartner { get; set; }
        public int EKRechnungVonAnsprechpartnerHandle { get; set; }
        public string A2Anrede { get; set; }
        public string A2Name1 { get; set; }
        public string A2Name2 { get; set; }
        public string A2Zusatz { get; set; }
        public string A2Strasse { get; set; }
        public string A2Postleitzahl { get; set; }
        public string A2Ort { get; set; }
        public string A2Land { get; set; }

        internal bool Fail(string message)
        {
            Errors.Add(new ApplicationStateInfoItem(0, message, string.Empty, ApplicationStateSeverity.Error));
            return false;
        }

        /// <summary>Takes the document type of this Erfassungsart; the delivery date is the document date.</summary>
        public bool Initialize(string kennzeichen, DateTime datum, short jahr)
        {
            var row = Mandant.MainDevice.QueryRow(
                "SELECT Bezeichnung, IstRahmenvertrag FROM KHKBelegarten WHERE Mandant = @p0 AND Erfassungsart = @p1 AND Kennzeichen = @p2",
                Mandant.Id, Erfassungsart == Erfassungsart.EinkaufsBeleg ? "EK" : "VK", kennzeichen);
            if (row == null)
                return Fail($"Die Belegart '{kennzeichen}' ist unbekannt.");

            Kennzeichen = kennzeichen;
            Belegart = new Belegart { Kennzeichen = kennzeichen, Bezeichnung = (string)row["Bezeichnung"], IstRahmenvertrag = (bool)row["IstRahmenvertrag"] };
            Belegdatum = datum;
            Belegjahr = jahr;
            Liefertermin = datum;
            return true;
        }

        public bool IstRavBelegart() => Belegart != null && Belegart.IstRahmenvertrag;

        /// <param name="mitVorgaben">Has no effect in the stand-in.</param>
        public bool SetKonto(string konto, bool mitVorgaben = true)
        {
            var row = Konto(konto);
            if (row == null)
                return false;

            A0Konto = konto;
            preisliste = (int?)row["Preisliste"];
            A1Anschrift(row);
            return true;
        }

        /// <summary>The address into the A1 fields.</summary>
        public bool SetLieferadresse(int adresse)
        {
            var row = Mandant.MainDevice.QueryRow("SELECT * FROM KHKAdressen WHERE Mandant = @p0 AND Adresse = @p1", Mandant.Id, adresse);
            if (row == null)
                return Fail($"Die Adresse {adresse} ist unbekannt.");

            A1Anschrift(row);
            return true;
        }

        /// <summary>An address row of KHKAdressen into A1AdressNummer and the A1 fields.</summary>
        private void A1Anschrift(Dictionary<string, object> row)
        {
            A1AdressNummer = (int)row["Adresse"];
            A1Anrede = (string)row["Anrede"];
            A1Name1 = (string)row["Name1"];
            A1Name2 = (string)row["Name2"];
            A1Zusatz = (string)row["Zusatz"];
            A1Strasse = (string)row["Strasse"];
            A1Postleitzahl = (string)row["PLZ"];
            A1Ort = (string)row["Ort"];
            A1Land = (string)row["Land"];
        }

        /// <summary>Another account as invoice recipient: VKRechnungsempfaenger and the A2 fields from its address.</summary>
        public bool SetAbweichendesRechnungsKonto(string konto, bool mitAdresse, bool mitVorgaben = false)
        {
            var row = Konto(konto);
            if (row == null)
                return false;

            VKRechnungsempfaenger = konto;
            A2Anrede = (string)row["Anrede"];
            A2Name1 = (string)row["Name1"];
            A2Name2 = (string)row["Name2"];
            A2Zusatz = (string)row["Zusatz"];
            A2Strasse = (string)row["Strasse"];
            A2Postleitzahl = (string)row["PLZ"];
            A2Ort = (string)row["Ort"];
            A2Land = (string)row["Land"];
            return true;
        }

        private Dictionary<string, object> Konto(string konto)
        {
            var row = Mandant.MainDevice.QueryRow(
                "SELECT k.Preisliste, a.* FROM KHKKontokorrent k JOIN KHKAdressen a ON a.Mandant = k.Mandant AND a.Adresse = k.Adresse WHERE k.Mandant = @p0 AND k.Kto = @p1",
                Mandant.Id, konto);
            if (row == null)
                Fail($"Das Konto '{konto}' ist unbekannt.");
            return row;
        }

        /// <summary>The payment term whose code or Bezeichnung is <paramref name="zkd"/>.</summary>
        public bool SetZkd(string zkd)
        {
            object bezeichnung = Mandant.MainDevice.Scalar(
                "SELECT Bezeichnung FROM KHKZahlungskonditionen WHERE Mandant = @p0 AND (Zahlungskond = @p1 OR Bezeichnung = @p1)",
                Mandant.Id, zkd);
            if (bezeichnung == null)
                return Fail($"Die Zahlungskondition '{zkd}' ist unbekannt.");

            ZKDBezeichnung = (string)bezeichnung;
            return true;
        }

        public bool SetProjekt(string projektnummer)
        {
            Hauptvorgang.VKProjektnummer = projektnummer;
            return true;
        }

        public void SetVorgangsHandle(int vorgangsHandle) => this.vorgangsHandle = vorgangsHandle;

        /// <summary>The stand-in has no standard texts.</summary>
        public void ReadStandardTexte(bool ersetzen = false)
        {
        }

        public void Renumber()
        {
            for (int i = 0; i < Positionen.Count; i++)
                Positionen[i].Position = i + 1;
        }

        /// <summary>
        /// Article lines (recalculated first when <paramref name="positionen"/> is set) add up to the
        /// amounts; a subtotal carries the article lines since the previous one less its discount in
        /// percent, and that discount applies to those lines' net and gross alike.
        /// </summary>
        public void Calculate(bool positionen)
        {
            decimal netto = 0, brutto = 0, abschnittNetto = 0, abschnittBrutto = 0;
            foreach (var position in Positionen)
            {
                if (position.Positionstyp == Positionstyp.Artikel)
                {
                    if (positionen)
                        position.Calculate();
                    abschnittNetto += position.Gesamtpreis;
                    abschnittBrutto += position.Gesamtpreis * (1 + position.Steuersatz / 100);
                }
                else if (position.Positionstyp == Positionstyp.Zwischensumme)
                {
                    decimal faktor = 1 - position.Rabatt / 100;
                    position.Gesamtpreis = Math.Round(abschnittNetto * faktor, 2, MidpointRounding.AwayFromZero);
                    netto += abschnittNetto * faktor;
                    brutto += abschnittBrutto * faktor;
                    abschnittNetto = abschnittBrutto = 0;
                }
            }
            Nettobetrag = Math.Round(netto + abschnittNetto, 2, MidpointRounding.AwayFromZero);
            Bruttobetrag = Math.Round(brutto + abschnittBrutto, 2, MidpointRounding.AwayFromZero);
        }

        public bool Validate()
        {
            if (!Positionen.Any(p => p.Positionstyp == Positionstyp.Artikel))
                return Fail("Der Beleg enthält keine Artikelposition.");
            return true;
        }

        /// <summary>Writes header and positions with the next BelID, Belegnummer (per Kennzeichen and year) and BelPosID.</summary>
        public bool Save(bool pruefen)
        {
            var device = Mandant.MainDevice;
            Handle = Convert.ToInt32(device.Scalar($"SELECT COALESCE(MAX(BelID), 0) + 1 FROM {Tabelle} WHERE Mandant = @p0", Mandant.Id));
            Belegnummer = Convert.ToInt32(device.Scalar(
                $"SELECT COALESCE(MAX(Belegnummer), 0) + 1 FROM {Tabelle} WHERE Mandant = @p0 AND Kennzeichen = @p1 AND Belegjahr = @p2",
                Mandant.Id, Kennzeichen, Belegjahr));
            device.Execute(
                $"INSERT INTO {Tabelle} (Mandant, BelID, VorID, Kennzeichen, Belegjahr, Belegnummer, Belegdatum, A0Konto, Referenznummer, Nettobetrag, Bruttobetrag) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                Mandant.Id, Handle, vorgangsHandle > 0 ? vorgangsHandle : Handle, Kennzeichen, Belegjahr, Belegnummer, Belegdatum, A0Konto,
                Referenznummer, Nettobetrag, Bruttobetrag);

            foreach (var position in Positionen)
            {
                position.Handle = Convert.ToInt32(device.Scalar($"SELECT COALESCE(MAX(BelPosID), 0) + 1 FROM {Tabelle}Positionen WHERE Mandant = @p0", Mandant.Id));
                device.Execute(
                    $"INSERT INTO {Tabelle}Positionen (Mandant, BelPosID, BelID, Position, Positionstyp, Artikelnummer, Menge, Einzelpreis, Gesamtpreis, RahmenvertragsHandle, " +
                    "Bezeichnung1, Langtext, Kostenstelle, Kostentraeger) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                    Mandant.Id, position.Handle, Handle, position.Position, position.Positionstyp.ToString(), position.Artikelnummer,
                    position.Menge, position.Einzelpreis, position.Gesamtpreis, position.RahmenvertragsHandle,
                    position.Bezeichnung1, position.Langtext, position.Kostenstelle, position.Kostentraeger);
            }
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class BelegPosition
    {
        private readonly Beleg beleg;
        private ArtikelItem artikel;

        public BelegPosition(Beleg beleg)
        {
            this.beleg = beleg;
            UserProperties = UserDefinedFieldCollection.Load(beleg.Mandant, beleg.Tabelle + "Positionen");
        }

        internal Positionstyp Positionstyp { get; private set; }
        internal int Position { get; set; }
        internal decimal Basismenge { get; private set; }
        internal decimal Steuersatz => artikel == null ? 0 : artikel.Steuersatz;

        public int Handle { get; internal set; }
        public UserDefinedFieldCollection UserProperties { get; }
        public List<LagerPosition> Lagerplatz { get; } = new List<LagerPosition>();
        public string Artikelnummer { get; private set; }
        public int AuspraegungsHandle { get; private set; }
        public string Bezeichnung1 { get; set; }
        public string Langtext { get; set; }
        public decimal Menge { get; set; }
        public string Mengeneinheit { get; set; }
        public ArtikelMengenart Mengenart { get; set; }
        public decimal Einzelpreis { get; set; }
        public bool IstEinzelpreisManuell { get; set; }
        public decimal Rabatt { get; set; }
        public decimal RabattBetrag { get; private set; }
        public decimal Gesamtpreis { get; internal set; }
        public DateTime Liefertermin { get; set; }
        public string Memo { get; set; }
        public string Kostenstelle { get; set; }
        public string Kostentraeger { get; set; }
        public int RahmenvertragsHandle { get; set; }

        public void Initialize(Positionstyp positionstyp)
        {
            Positionstyp = positionstyp;
            Liefertermin = beleg.Liefertermin;
        }

        /// <summary>Article, its name, its sales unit and a quantity of 1, then the price for that quantity.</summary>
        public bool SetArtikel(string artikelnummer, int auspraegungsHandle)
        {
            var item = beleg.Mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, beleg.Mandant.Id);
            if (item == null)
                return beleg.Fail($"Der Artikel '{artikelnummer}' ist unbekannt.");

            artikel = item;
            Artikelnummer = artikelnummer;
            AuspraegungsHandle = auspraegungsHandle;
            Bezeichnung1 = item.Bezeichnung1;
            Mengeneinheit = item.Verkaufsmengeneinheit;
            Mengenart = ArtikelMengenart.VerkaufsmengeneinheitVME;
            Menge = 1;
            RefreshArtikelpreis();
            return true;
        }

        /// <summary>
        /// The tier of the account's price list with the highest AbMenge not above the quantity in sales units,
        /// else the article's Vkpreis; both are per sales unit and are scaled to the position's unit.
        /// </summary>
        public void RefreshArtikelpreis()
        {
            decimal verhaeltnis = artikel.Faktor(Mengenart) / artikel.Faktor(ArtikelMengenart.VerkaufsmengeneinheitVME);
            object preis = beleg.Mandant.MainDevice.Scalar(
                "SELECT Einzelpreis FROM KHKPreislistenArtikel WHERE Mandant = @p0 AND ListeID = @p1 AND Artikelnummer = @p2 AND AbMenge <= @p3 ORDER BY AbMenge DESC LIMIT 1",
                beleg.Mandant.Id, beleg.Preisliste, Artikelnummer, Menge * verhaeltnis);
            Einzelpreis = (preis == null ? artikel.Vkpreis : (decimal)preis) * verhaeltnis;
        }

        public void Calculate()
        {
            RabattBetrag = Math.Round(Menge * Einzelpreis * Rabatt / 100, 2, MidpointRounding.AwayFromZero);
            Gesamtpreis = Math.Round(Menge * Einzelpreis - RabattBetrag, 2, MidpointRounding.AwayFromZero);
        }

        /// <param name="overrideMengeneinheit">Has no effect in the stand-in.</param>
        public void RefreshBasismenge(bool overrideMengeneinheit, short dezimalstellen = 2)
        {
            if (artikel != null)
                Basismenge = Math.Round(Menge * artikel.Faktor(Mengenart), dezimalstellen, MidpointRounding.AwayFromZero);
        }

        /// <summary>The contract's quantity less what saved positions of this kind of document already took from it.</summary>
        public decimal GetRahmenvertragOffeneMenge(bool ueberbuchbar)
        {
            var rahmenvertrag = beleg.Mandant.MainDevice.Entities.Rahmenvertrag.GetItem(RahmenvertragsHandle, beleg.Mandant.Id);
            object gebucht = beleg.Mandant.MainDevice.Scalar(
                $"SELECT COALESCE(SUM(Menge), 0) FROM {beleg.Tabelle}Positionen WHERE Mandant = @p0 AND RahmenvertragsHandle = @p1",
                beleg.Mandant.Id, RahmenvertragsHandle);
            return rahmenvertrag.Menge - (decimal)gebucht;
        }

        public void GetRavTexte(int rahmenvertragsHandle)
        {
            Langtext = beleg.Mandant.MainDevice.Entities.Rahmenvertrag.GetItem(rahmenvertragsHandle, beleg.Mandant.Id)?.Text;
        }
    }
}
