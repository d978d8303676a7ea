/*
 * Runs the sales-document data service VKBeleg and the helpers behind it against the sample
 * tenant, then reads the stored rows back through the fixture's Scalar to check what was saved.
 * Requests are built as the host would send them, with Fields, Rows and Auftrag: a header
 * container with Kennzeichen VVA and account D10000 by default, and a Positionen child set of
 * rows. Create goes through a new VKBeleg with only Mandant set, as the host does. Checks on
 * stored rows read only the rows of the document just created, found by the Handle in the answer.
 */
using MiraTra.Sage100.Elroza.BusinessLogic.DataServiceImplementations;
using MiraTra.Sage100.Elroza.BusinessLogic.Helper;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.Core.Exceptions;
using MiraTra.Sage100.Elroza.DataAccess;
using MiraTra.Sage100.Elroza.RealTimeData.DataServices;
using Sagede.OfficeLine.Wawi.Tools;
using Sagede.Shared.RealTimeData.Common;
using System;
using System.Linq;
using Xunit;

namespace MiraTra.Sage100.Elroza.Tests
{
    /// <summary>The plug-in's jobs as the host calls them, then the rules they rest on, on the sample tenant.</summary>
    public class ElrozaTests : IClassFixture<Tenant>
    {
        private readonly Tenant tenant;

        public ElrozaTests(Tenant tenant) => this.tenant = tenant;

        [Fact]
        public void CreateSavesSalesDocumentAndAnswersWithIt()
        {
            // Twenty-five of A100 split over two stock places, 15 + 10, which matches the
            // quantity. The KHKVKBelegePositionen_ field must come back unchanged on the first
            // position, as checked at the end.
            var schrauben = Fields(("Artikelnummer", "A100"), ("Menge", 25m), ("KHKVKBelegePositionen_Charge", "CH-7"));
            schrauben.SetChild(Rows(Fields(("PlatzId", 1), ("Menge", 15m)), Fields(("PlatzId", 2), ("Menge", 10m))), "Lager");
            var request = Auftrag(schrauben, Fields(("Artikelnummer", "B200"), ("Menge", 3m)));
            request.Fill("KHKVKBelege_Dringend", true);
            request.Fill("AnsprechpartnerHandle", 1);

            var result = Create(request);

            Assert.Equal(DataActionResultStatus.Succeeded, result.Status);
            // The answer's Belegnummer must be the one stored in the header row.
            Assert.Equal(result.Data["Belegnummer"], Kopf("Belegnummer", result));
            Assert.Equal(190.00m, Kopf("Nettobetrag", result)); // 25 x 0.40 (tier from 10) + 3 x 60.00
            // 226.10 is 190.00 plus 36.10, that is 19 %; the contact handle sent in the request is
            // echoed back.
            Assert.Equal((190.00m, 226.10m, 1), (result.Data["Nettobetrag"], result.Data["Bruttobetrag"], result.Data["AnsprechpartnerHandle"]));
            var positionen = Positionen(result);
            Assert.Equal(new object[] { 10.00m, 180.00m }, positionen.Select(p => p["Gesamtpreis"]));
            // The stock rows come back on the position in the order they were sent.
            Assert.Equal(new object[] { 15m, 10m }, positionen[0].GetChild("Lager").Select(l => l["Menge"]));
            Assert.Equal((true, "CH-7"), (result.Data["KHKVKBelege_Dringend"], positionen[0]["KHKVKBelegePositionen_Charge"]));
        }

        [Fact]
        public void CreateAnswersBadRequestForUnknownAccount()
        {
            // D99999 is not an account of the sample tenant; the single message must name it.
            var result = Create(Auftrag("D99999", Fields(("Artikelnummer", "A100"))));

            Assert.Equal(DataActionResultStatus.BadRequest, result.Status);
            Assert.Contains("D99999", Assert.Single(result.Messages).Message);
        }

        [Fact]
        public void OtherActionsAreForbidden()
        {
            // Every action but Create answers Forbidden. Execute has no status, so it reports
            // through the Error of its response, whose message is "Forbidden".
            var service = new VKBeleg { Mandant = tenant.Mandant };
            var request = new DataActionRequest();

            Assert.All(
                new DataActionResult[] { service.GetTemplate(request), service.GetItem(request), service.GetList(request), service.Update(new DataActionRequest<DataContainer>()), service.Delete(request) },
                r => Assert.Equal(DataActionResultStatus.Forbidden, r.Status));
            Assert.Equal("Forbidden", service.Execute(new DataServiceExecuteRequest()).Error.Message);
        }

        [Fact]
        public void TitleTextAndSubtotalArriveInOrder()
        {
            // A title, one article, a subtotal with 10 % discount and a text, in that order.
            var result = Create(Auftrag(
                Fields(("Positionstyp", "Titel"), ("Bezeichnung", "Befestigung")),
                Fields(("Artikelnummer", "A100"), ("Menge", 10m)),
                Fields(("Positionstyp", "Zwischensumme"), ("Bezeichnung", "Summe Befestigung"), ("Rabatt", 10m)),
                Fields(("Positionstyp", "Text"), ("Bezeichnung", "Lieferung frei Haus"))));

            Assert.Equal("Titel,Artikel,Zwischensumme,Text", Positionstypen(result));
            // The text position's Bezeichnung is null in the answer, yet its text is stored: the
            // last check reads it from Langtext.
            Assert.Equal(new object[] { "Befestigung", "Holzschraube 4x40", "Summe Befestigung", null }, Positionen(result).Select(p => p["Bezeichnung"]));
            Assert.Equal(3.60m, result.Data["Nettobetrag"]); // 10 x 0.40 less 10 %
            Assert.Equal("Befestigung,Holzschraube 4x40,Summe Befestigung,Lieferung frei Haus", Gespeichert("COALESCE(Langtext, Bezeichnung1)", result));
        }

        [Fact]
        public void FrameworkContractSetsItsPriceAndAddsItsTextBeforeTheLine()
        {
            // Contract 1 belongs to D10000, and 2027-05-01 lies in its period. The cost centre is
            // stored on the position.
            var result = Create(Auftrag(Fields(("Artikelnummer", "B200"), ("Menge", 2m), ("RahmenvertragID", 1), ("Liefertermin", "2027-05-01"), ("Kostenstelle", "KST-40"))));

            // The contract's text is saved as a separate Text position placed before the article
            // line.
            Assert.Equal("Text,Artikel", Positionstypen(result));
            // The contract price 55.00 replaces the article's 60.00, which the dropped-contract
            // cases keep.
            Assert.Equal(55.00m, Positionen(result)[1]["Einzelpreis"]);
            Assert.Equal(1, tenant.Scalar("SELECT RahmenvertragsHandle FROM KHKVKBelegePositionen WHERE Mandant = 1 AND BelID = @p0 AND Positionstyp = 'Artikel'", result.Data["Handle"]));
            // Per position, Langtext and Kostenstelle joined by '/', positions by ','. The text
            // line has the contract text and no cost centre; the article has no Langtext and
            // KST-40.
            Assert.Equal("Rahmenvertrag RV-1: Kupferkabel zum Festpreis/,/KST-40", Gespeichert("COALESCE(Langtext, '') || '/' || COALESCE(Kostenstelle, '')", result));
        }

        [Fact]
        public void BelegImplSavesPurchaseDocument()
        {
            // A purchase document: BelegImpl with EinkaufsBeleg saves to KHKEKBelege, not to the
            // sales tables.
            var dto = new BelegDto { Kennzeichen = "EBE", A0Konto = "K70000" };
            dto.Positionen.Add(new BelegPositionDto { Artikelnummer = "A100", Menge = 100 });

            var beleg = new BelegImpl().Create(tenant.Mandant, dto, Erfassungsart.EinkaufsBeleg);

            Assert.Equal(50.00m, tenant.Scalar("SELECT Nettobetrag FROM KHKEKBelege WHERE Mandant = 1 AND BelID = @p0", beleg.Handle)); // 100 x 0.50
            Assert.Equal(beleg.Belegnummer, tenant.Scalar("SELECT Belegnummer FROM KHKEKBelege WHERE Mandant = 1 AND BelID = @p0", beleg.Handle));
        }

        [Fact]
        public void VKBelegImplSavesSalesDocument()
        {
            // A VLL document with an alternative address name and contact 3 for A1; A2's contact
            // must stay 0.
            var dto = new BelegDto { Kennzeichen = "VLL", A0Konto = "D10001", A1Name1 = "Baustelle Ost", A1AnsprechpartnerHandle = 3 };
            dto.Positionen.Add(new BelegPositionDto { Artikelnummer = "C300", Menge = 2 });

            var beleg = new VKBelegImpl().Create(tenant.Mandant, dto);

            // 2 x 45.00 = 90.00 net, plus 6.30 at 7 % gives 96.30.
            Assert.Equal((96.30m, "Baustelle Ost", 3, 0), (beleg.Bruttobetrag, beleg.A1Name1, beleg.A1AnsprechpartnerHandle, beleg.A2AnsprechpartnerHandle)); // 2 x 45.00 plus 7 %
            Assert.Equal(90.00m, tenant.Scalar("SELECT Nettobetrag FROM KHKVKBelege WHERE Mandant = 1 AND BelID = @p0", beleg.Handle));
        }

        [Fact]
        public void PreisfindingGivesPriceDiscountAndTotal()
        {
            // Two packs of A100: 35.00 a pack, no discount, 70.00 in all.
            var bo = new strVKArtikelPreisfinding { Kundennummer = "D10000", Artikelnummer = "A100", Menge = 2, Mengeneinheit = "Pak" };

            new VKArtikelPreisfindingImpl().Execute(tenant.Mandant, bo);

            Assert.Equal((35.00m, 0m, 0m, 70.00m), (bo.Einzelpreis, bo.Rabattbetrag, bo.RabattProzent, bo.Gesamtpreis));
        }

        [Fact]
        public void ArtikelpreisTakesHighestTierNotAboveQuantity()
        {
            // With tiers from 5, 10 and 50, a quantity of 25 takes the tier from 10. A quantity of
            // 4 lies below the lowest tier, so no price is found.
            Assert.Equal(0.40m, LookUps.Artikelpreis(tenant.Mandant, "A100", "Händler", 25)); // tiers from 5, 10 and 50
            Assert.Null(LookUps.Artikelpreis(tenant.Mandant, "A100", "Händler", 4));
        }

        [Theory]
        [InlineData(2, "2027-05-01")] // another account's contract
        [InlineData(3, "2027-05-01")] // ended
        [InlineData(1, "2031-05-01")] // delivery after the contract's period
        [InlineData(4, "2027-05-01")] // 1 open, 2 wanted
        [InlineData(5, "2027-05-01")] // no price
        public void InvalidFrameworkContractIsDropped(int rahmenvertrag, string liefertermin)
        {
            var result = Create(Auftrag(Fields(("Artikelnummer", "B200"), ("Menge", 2m), ("RahmenvertragID", rahmenvertrag), ("Liefertermin", liefertermin))));

            Assert.Equal("Artikel", Positionstypen(result));
            Assert.Equal(60.00m, Assert.Single(Positionen(result))["Einzelpreis"]);
            Assert.Equal(0, tenant.Scalar("SELECT RahmenvertragsHandle FROM KHKVKBelegePositionen WHERE Mandant = 1 AND BelID = @p0", result.Data["Handle"]));
        }

        [Fact]
        public void StockRowsMustAddUpToTheQuantity()
        {
            // Five wanted, but the stock rows add up to 3 + 3 = 6. The message names both sums.
            var schrauben = Fields(("Artikelnummer", "A100"), ("Menge", 5m));
            schrauben.SetChild(Rows(Fields(("PlatzId", 1), ("Menge", 3m)), Fields(("PlatzId", 2), ("Menge", 3m))), "Lager");

            var result = Create(Auftrag(schrauben));

            Assert.Equal(DataActionResultStatus.BadRequest, result.Status);
            Assert.Contains("Gesamtmenge: 5 / Lagerpositionen: 6", result.Messages[0].Message);
        }

        [Theory]
        [InlineData("m", 1000, 2)] // base unit; 500 m a drum
        [InlineData("Kar", 5, 2)]  // packing unit of 4 rolls
        [InlineData("Rol", 10, 1)] // sales unit of 50 m
        [InlineData("Tro", 3, 3)]  // stock unit
        public void UnitBecomesStockQuantity(string mengeneinheit, int menge, int lagermenge)
        {
            // The unit is first mapped to its ArtikelMengenart. Value assumes the unit is known to
            // the article; an unknown one gives no value.
            var mengenart = ElrozaBelegHelper.GetMengenartForMengeneinheit(tenant.Mandant, "B200", mengeneinheit).Value;

            Assert.Equal(lagermenge, ElrozaLagerHelper.GetLagerPosition(tenant.Mandant, 7, "B200", 0, menge, mengenart).Menge);
        }

        [Fact]
        public void UnknownUnitIsKeptOut()
        {
            // The same unknown unit is treated two ways: in Create the position falls back to Rol,
            // while price finding throws BadRequestException.
            var result = Create(Auftrag(Fields(("Artikelnummer", "B200"), ("Menge", 2m), ("Mengeneinheit", "Palette"))));
            var bo = new strVKArtikelPreisfinding { Kundennummer = "D10000", Artikelnummer = "B200", Menge = 1, Mengeneinheit = "Palette" };

            Assert.Equal("Rol", Assert.Single(Positionen(result))["Mengeneinheit"]);
            Assert.Throws<BadRequestException>(() => new VKArtikelPreisfindingImpl().Execute(tenant.Mandant, bo));
        }

        [Theory]
        [InlineData("14 Tage netto", "14 Tage netto")]
        [InlineData("7 Tage 2 %", "30 Tage netto")] // unknown: the account's
        [InlineData(null, "30 Tage netto")]
        public void PaymentTermsFallBackToTheAccounts(string zkd, string erwartet)
        {
            // The payment term named in the request is kept only if it is known. An unknown one or
            // null gives the account's "30 Tage netto".
            var request = Auftrag(Fields(("Artikelnummer", "A100")));
            request.Fill("ZKDBezeichnung", zkd);

            Assert.Equal(erwartet, Create(request).Data["ZKDBezeichnung"]);
        }

        [Theory]
        [InlineData(1, true)]  // on the account's own address
        [InlineData(2, true)]  // on its category 41 delivery address
        [InlineData(3, false)] // on another account's address
        public void ContactBelongsToTheAccount(int ansprechpartner, bool erwartet)
            => Assert.Equal(erwartet, LookUps.IsAnsprechpartnerFromKonto(tenant.Mandant, "D10000", ansprechpartner));

        [Theory]
        [InlineData(1, "Einkauf", true)]      // the account's own address
        [InlineData(4, "Zentrallager", true)] // its category 41 delivery address
        [InlineData(2, "Einkauf", false)]     // another account's address: the account's own stays
        public void DeliveryAddressBelongsToTheAccount(int adresse, string name2, bool erwartet)
        {
            // The answer's A1Name2 shows which address the document took. A foreign address is
            // refused, and the account's own ("Einkauf") stays.
            var request = Auftrag(Fields(("Artikelnummer", "A100")));
            request.Fill("A1AdressNummer", adresse);

            Assert.Equal(erwartet, LookUps.IsLieferanschriftFromKonto(tenant.Mandant, "D10000", adresse));
            Assert.Equal(name2, Create(request).Data["A1Name2"]);
        }

        [Fact]
        public void ReferenceDocumentGivesItsVorID()
        {
            // A known predecessor, and 99999 as a handle that no document has. A known reference
            // sets VorID to the predecessor's Handle; an unknown one leaves VorID at the new
            // document's own Handle.
            var vorgaenger = Create(Auftrag(Fields(("Artikelnummer", "A100"))));
            var folge = Auftrag(Fields(("Artikelnummer", "A100")));
            folge.Fill("ReferenzBelegHandle", vorgaenger.Data["Handle"]);
            var ohne = Auftrag(Fields(("Artikelnummer", "A100")));
            ohne.Fill("ReferenzBelegHandle", 99999);

            var mitVorgaenger = Create(folge);
            var ohneVorgaenger = Create(ohne);

            Assert.Equal(vorgaenger.Data["Handle"], mitVorgaenger.Data["ReferenzBelegHandle"]);
            Assert.Equal(vorgaenger.Data["Handle"], Kopf("VorID", mitVorgaenger));
            Assert.Equal(ohneVorgaenger.Data["Handle"], Kopf("VorID", ohneVorgaenger)); // unknown: its own
        }

        [Fact]
        public void UserFieldsConvertBothWays()
        {
            // Seven header user fields sent with mixed values. The answer converts each to its
            // field's type: DateTime.MinValue and DBNull come back null, 3 comes back as a short,
            // and 12.5 as a decimal.
            var namen = new[] { "Dringend", "Wunschtermin", "Kartons", "Rampe", "Gewicht", "Hinweis", "Kommission" };
            var gesendet = new object[] { true, DateTime.MinValue, 40000, 3, 12.5, "Rampe hinten", DBNull.Value };
            var request = Auftrag(Fields(("Artikelnummer", "A100")));
            for (int i = 0; i < namen.Length; i++)
                request.Fill("KHKVKBelege_" + namen[i], gesendet[i]);

            var data = Create(request).Data;

            Assert.Equal(new object[] { true, null, 40000, (short)3, 12.5m, "Rampe hinten", null }, namen.Select(n => data["KHKVKBelege_" + n]));
        }

        /// <summary>
        /// A new service for each call, with only Mandant set before the one action, as the host
        /// does.
        /// </summary>
        private DataActionResult<DataContainer> Create(DataContainer request)
            => new VKBeleg { Mandant = tenant.Mandant }.Create(new DataActionRequest<DataContainer> { Data = request });

        /// <summary>
        /// The column name is put into the SQL text as it is, so only fixed column names from these
        /// tests go in.
        /// </summary>
        private object Kopf(string feld, DataActionResult<DataContainer> result)
            => tenant.Scalar($"SELECT {feld} FROM KHKVKBelege WHERE Mandant = 1 AND BelID = @p0", result.Data["Handle"]);

        private string Positionstypen(DataActionResult<DataContainer> result)
            => Gespeichert("Positionstyp", result);

        /// <summary>
        /// string_agg joins one value per position in Position order. It skips NULL values, which
        /// is why the callers wrap nullable columns in COALESCE.
        /// </summary>
        private string Gespeichert(string ausdruck, DataActionResult<DataContainer> result)
            => (string)tenant.Scalar($"SELECT string_agg({ausdruck}, ',' ORDER BY Position) FROM KHKVKBelegePositionen WHERE Mandant = 1 AND BelID = @p0", result.Data["Handle"]);

        private static DataContainerSet Positionen(DataActionResult<DataContainer> result) => result.Data.GetChild("Positionen");

        /// <summary>
        /// Account D10000 is the sample customer most tests use.
        /// </summary>
        private static DataContainer Auftrag(params DataContainer[] positionen) => Auftrag("D10000", positionen);

        private static DataContainer Auftrag(string konto, params DataContainer[] positionen)
        {
            var auftrag = Fields(("Kennzeichen", "VVA"), ("A0Konto", konto));
            auftrag.SetChild(Rows(positionen), "Positionen");
            return auftrag;
        }

        private static DataContainer Fields(params (string Name, object Value)[] fields)
        {
            // A Row, since the service reads positions and stock rows as containers. A repeated
            // name keeps the last value, because Fill overwrites.
            var container = new Row();
            foreach (var (name, value) in fields)
                container.Fill(name, value);
            return container;
        }

        private static RowSet Rows(params DataContainer[] rows)
        {
            // A RowSet, as the Positionen and Lager children the service reads.
            var set = new RowSet();
            set.AddRange(rows);
            return set;
        }
    }
}
