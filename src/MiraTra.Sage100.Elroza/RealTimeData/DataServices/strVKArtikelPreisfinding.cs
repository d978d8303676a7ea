namespace MiraTra.Sage100.Elroza.RealTimeData.DataServices
{
    public class strVKArtikelPreisfinding
    {
        /// <summary>
        /// Kundennummer (mit führenden Nullen aufgefüllt)
        /// </summary>
        public string Kundennummer { get; set; }

        /// <summary>
        /// Artikelnummer
        /// </summary>
        public string Artikelnummer { get; set; }

        /// <summary>
        /// Auspraegungshandle
        /// </summary>
        public int AuspraegungId { get; set; }

        /// <summary>
        /// Bestellmenge
        /// </summary>
        public decimal Menge { get; set; }

        /// <summary>
        /// Mengeneinheit laut Kunde
        /// </summary>
        public string Mengeneinheit { get; set; }

        /// <summary>
        /// einzelpreis
        /// </summary>
        public decimal Einzelpreis { get; private set; }

        /// <summary>
        /// Rabattbetrag
        /// </summary>
        public decimal Rabattbetrag { get; private set; }

        /// <summary>
        /// Rabatt in Prozent
        /// </summary>
        public decimal RabattProzent { get; private set; }

        /// <summary>
        /// Gesamtpreis
        /// </summary>
        public decimal Gesamtpreis { get; private set; }

        /// <summary>
        /// Method to set the price and discount information
        /// </summary>
        public void SetResult(decimal einzelpreis, decimal rabattBetrag, decimal rabatt, decimal gesamtpreis)
        {
            Einzelpreis = einzelpreis;
            Rabattbetrag = rabattBetrag;
            RabattProzent = rabatt;
            Gesamtpreis = gesamtpreis;
        }

    }
}
