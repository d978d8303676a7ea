using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Wawi.Tools;
using System;
using System.Text;

namespace MiraTra.Sage100.Elroza.DataAccess
{
    public static class Artikel
    {
        public static ArtikelItem Get(Mandant mandant, string artikelnummer)
        {
            return mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, mandant.Id);
        }
    }

    public class LookUps
    {
        public static bool IsAnsprechpartnerFromKonto(Mandant mandant, string a0Konto, int ansprechpartnerNummer)
        {
            string field = @"
              CASE
                WHEN KHKKontokorrent.Kto is not null THEN KHKKontokorrent.Kto
                WHEN KHKAdressenverweise.Verweis is not null then SUBSTRING(
                  KHKAdressenverweise.Verweis,
                  0,
                  CHARINDEX ('.', KHKAdressenverweise.Verweis)
                )
                ELSE null
              END";
            string view = @"
              KHKAnsprechpartner
              left join KHKAdressenverweise ON (
                KHKAdressenverweise.Mandant = KHKAnsprechpartner.Mandant
                AND KHKAdressenverweise.Adresse = KHKAnsprechpartner.Adresse
              )
              left join KHKKontokorrent ON (
                KHKKontokorrent.mandant = KHKAnsprechpartner.Mandant
                AND KHKKontokorrent.Adresse = KHKAnsprechpartner.Adresse
              )";
            string filter = $"KHKAnsprechpartner.Mandant = {mandant.Id} and Nummer = {ansprechpartnerNummer}";
            string liefKontoID = mandant.MainDevice.Lookup.GetString(field, view, filter, String.Empty);
            return liefKontoID.Equals(a0Konto, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsLieferanschriftFromKonto(Mandant mandant, string a0Konto, int a1AdressNummer)
        {
            string field = "*";
            string view = @"
  (
    (
      SELECT
        KHKKontokorrent.Mandant,
        KHKKontokorrent.Kto,
        KHKAdressen.Adresse,
        KHKAdressen.Matchcode
      FROM
        KHKKontokorrent
        INNER JOIN KHKAdressen ON KHKKontokorrent.Adresse = KHKAdressen.Adresse
        AND KHKKontokorrent.Mandant = KHKAdressen.Mandant
    )
    UNION
    (
      SELECT
        KHKKontokorrent.Mandant,
        KHKKontokorrent.Kto,
        KHKAdressen.Adresse,
        KHKAdressen.Matchcode
      FROM
        KHKKontokorrent
        INNER JOIN KHKAdressenverweise ON KHKKontokorrent.Mandant = KHKAdressenverweise.Mandant
        AND KHKKontokorrent.Kto + '.' = LEFT(
          KHKAdressenverweise.Verweis,
          LEN(KHKKontokorrent.Kto) + 1
        )
        INNER JOIN KHKAdressen ON KHKAdressenverweise.Adresse = KHKAdressen.Adresse
        AND KHKAdressenverweise.Mandant = KHKAdressen.Mandant
      WHERE
        KHKAdressenverweise.Kategorie = 41
    )
  ) AS Lieferadressen";
            string filter = $"Mandant = {mandant.Id} AND Kto = {a0Konto.ToSqlString()} and Adresse = {a1AdressNummer}";
            bool exists = mandant.MainDevice.Lookup.RowExists(field, view, filter);
            return exists;
        }

        public static string KontokorrentZahlungskond(Mandant mandant, string a0Konto)
        {
            return mandant.MainDevice.Lookup.GetString("Zahlungskond",
                "KHKKontokorrent",
                $"Mandant={mandant.Id} And Kto={a0Konto.ToSqlString()}");
        }

        public static bool MengeneinheitIsBasisOderVerkauf(Mandant mandant, string artikelnummer, string mengeneinheit)
        {
            var artikel = mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, mandant.Id);
            return artikel.Basismengeneinheit.Equals(mengeneinheit, StringComparison.OrdinalIgnoreCase)
                || artikel.Verkaufsmengeneinheit.Equals(mengeneinheit, StringComparison.OrdinalIgnoreCase);
        }

        public static bool BelegExists(Mandant mandant, int belid, Erfassungsart erfassungsart)
        {
            string table = erfassungsart == Erfassungsart.Verkauf ? "KHKVKBelege" : "KHKEKBelege";
            return mandant.MainDevice.Lookup.RowExists("Belid", table, $"Mandant={mandant.Id} and Belid={belid}");
        }

        public static int BelegVorgangsId(Mandant mandant, int belid, Erfassungsart erfassungsart)
        {
            string table = erfassungsart == Erfassungsart.Verkauf ? "KHKVKBelege" : "KHKEKBelege";
            return mandant.MainDevice.Lookup.GetInt32("VorID", table, $"Mandant={mandant.Id} and Belid={belid}");
        }

        public static bool IsAnsprechpartnerFromAdresse(Mandant mandant, int a1AdressNummer, int a1AnsprechpartnerHandle)
        {
            int adresseOfAnsprechpartner = mandant.MainDevice.Lookup.GetInt32("Adresse", "KHKAnsprechpartner", $"Mandant={mandant.Id} and Nummer={a1AnsprechpartnerHandle}");
            return adresseOfAnsprechpartner == a1AdressNummer;
        }
    }
}
