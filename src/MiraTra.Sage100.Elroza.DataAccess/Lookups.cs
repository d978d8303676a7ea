/*
 * Answers yes/no and single-value questions about the tenant's data, with every query limited to
 * the given Mandant id. Most methods pass field, table and where fragments to the Lookup service,
 * which builds and runs the query. The price lookup instead runs its own parameterized SQL command
 * and reads the first row. Account numbers are quoted with SqlStrings.ToSqlString before they go
 * into a where clause, while integer ids are formatted in directly. The methods share no state and
 * can be called in any order.
 */
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Lookup;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.Tools;
using System.Text;

namespace MiraTra.Sage100.Elroza.DataAccess
{
  public class LookUps
  {
    /// <summary>
    /// Works out which account the contact belongs to and compares it with a0Konto, ignoring case.
    /// </summary>
    public static bool IsAnsprechpartnerFromKonto(Mandant mandant, string a0Konto, int ansprechpartnerNummer)
    {
      // Uses the account linked directly to the contact's address if there is one. Otherwise it
      // takes the address reference up to its first dot: SUBSTRING('12345.2', 0, 6) yields
      // '12345', because position 0 counts toward the length.
      string fields = @"
              CASE
                WHEN KHKKontokorrent.Kto is not null THEN KHKKontokorrent.Kto
                WHEN KHKAdressenverweise.Verweis is not null then SUBSTRING(
                  KHKAdressenverweise.Verweis,
                  0,
                  CHARINDEX ('.', KHKAdressenverweise.Verweis)
                )
                ELSE null
              END";

      string tables = @"
              KHKAnsprechpartner
              left join KHKAdressenverweise ON (
                KHKAdressenverweise.Mandant = KHKAnsprechpartner.Mandant
                AND KHKAdressenverweise.Adresse = KHKAnsprechpartner.Adresse
              )
              left join KHKKontokorrent ON (
                KHKKontokorrent.mandant = KHKAnsprechpartner.Mandant
                AND KHKKontokorrent.Adresse = KHKAnsprechpartner.Adresse
              )";

      string whereCondition = string.Format(
          "KHKAnsprechpartner.Mandant = {0} and Nummer = {1}",
          mandant.Id,
          ansprechpartnerNummer
      );

      string kontoResult = mandant.MainDevice.Lookup.GetString(fields, tables, whereCondition, string.Empty);

      return kontoResult.Equals(a0Konto, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True only when the address is the account's own address, or a category 41 address reference
    /// whose text starts with the account number followed by a dot.
    /// </summary>
    public static bool IsLieferanschriftFromKonto(Mandant mandant, string a0Konto, int a1AdressNummer)
    {
      string fields = "*";
      string tables = @"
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

      // The union is wrapped as the derived table Lieferadressen, so these filters apply to both
      // branches alike.
      string whereCondition = string.Format(
        "Mandant = {0} AND Kto = {1} and Adresse = {2}",
        mandant.Id,
        SqlStrings.ToSqlString(a0Konto),
        a1AdressNummer
      );

      return mandant.MainDevice.Lookup.RowExists(fields, tables, whereCondition);
    }


    public static string KontokorrentZahlungskond(Mandant mandant, string a0Konto)
    {

      return mandant.MainDevice.Lookup.GetString(
            "Zahlungskond",
            "KHKKontokorrent",
            string.Format(
                "Mandant={0} And Kto={1}",
                mandant.Id,
                SqlStrings.ToSqlString(a0Konto)
            )
        );
    }

    /// <summary>
    /// Accepts the unit when it equals the article's base unit or its sales unit, ignoring case;
    /// for example, 'stk' matches a base unit of 'Stk'.
    /// </summary>
    public static bool MengeneinheitIsBasisOderVerkauf(Mandant mandant, string artikelnummer, string mengeneinheit)
    {
      ArtikelItem artikelItem = mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, mandant.Id);

      if (artikelItem.Basismengeneinheit.Equals(mengeneinheit, System.StringComparison.OrdinalIgnoreCase) ||
      artikelItem.Verkaufsmengeneinheit.Equals(mengeneinheit, System.StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }
      return false;
    }


    public static bool BelegExists(Mandant mandant, int belid, Erfassungsart erfassungsart)
    {
      // Sales documents are read from KHKVKBelege; every other Erfassungsart reads KHKEKBelege.
      string belegTabelle = erfassungsart == Erfassungsart.Verkauf ? "KHKVKBelege" : "KHKEKBelege";

      return mandant.MainDevice.Lookup.RowExists(
          "Belid",
          belegTabelle,
          string.Format(
              "Mandant={0} and Belid={1}",
              mandant.Id,
              belid
          )
      );
    }

    /// <summary>
    /// Reads the document's VorID, choosing the table the same way BelegExists does.
    /// </summary>
    public static int BelegVorgangsId(Mandant mandant, int belid, Erfassungsart erfassungsart)
    {

      string belegTabelle = erfassungsart == Erfassungsart.Verkauf ? "KHKVKBelege" : "KHKEKBelege";

      return mandant.MainDevice.Lookup.GetInt32(
          "VorID",
          belegTabelle,
          string.Format(
              "Mandant={0} and Belid={1}",
              mandant.Id,
              belid
          )
      );
    }

    /// <summary>
    /// Compares the address stored on the contact with the expected address number.
    /// </summary>
    public static bool IsAnsprechpartnerFromAdresse(Mandant mandant, int a1AdressNummer, int a1AnsprechpartnerHandle)
    {
      int adresseFromAnsprechpartner = mandant.MainDevice.Lookup.GetInt32(
            "Adresse",
            "KHKAnsprechpartner",
            string.Format(
                "Mandant={0} and Nummer={1}",
                mandant.Id,
                a1AnsprechpartnerHandle
            )
        );

      return adresseFromAnsprechpartner == a1AdressNummer;
    }

    /// <summary>
    /// Returns the unit price of the highest quantity tier not above menge, or null when the
    /// article has no such tier in that price list.
    /// </summary>
    public static decimal? Artikelpreis(Mandant mandant, string artikelnummer, string preisliste, decimal menge)
    {
            // Price lists are matched by Bezeichnung. With tiers at AbMenge 1, 10 and 50 and a
            // menge of 25, the descending order plus TOP 1 picks the tier at 10.
            string sql = @"
                SELECT TOP 1 pla.Einzelpreis
                FROM KHKPreislistenArtikel AS pla 
                INNER JOIN KHKPreislisten AS pl 
                    ON pl.Mandant = pla.Mandant AND pl.ID = pla.ListeID
                WHERE pla.Mandant = @mandant AND
                    pla.Artikelnummer = @artikelnummer and 
                    pl.Bezeichnung = @preisliste and 
                    pla.AbMenge <= @menge
                order by pla.AbMenge desc";

      var command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand(sql);

      // Values are passed as typed parameters, so article and price list names need no quoting.
      command.AppendInParameter("mandant", typeof(System.Int16), mandant.Id);
      command.AppendInParameter("artikelnummer", typeof(System.String), artikelnummer);
      command.AppendInParameter("preisliste", typeof(System.String), preisliste);
      command.AppendInParameter("menge", typeof(System.Decimal), menge);
      using (var reader = command.ExecuteReader())
      {
        // Only the first row is read, and the ordering makes it the best-matching tier.
        if (reader.Read())
        {
          return reader.GetDecimal("Einzelpreis");
        }
      }

      return null;
    }
  }
}
