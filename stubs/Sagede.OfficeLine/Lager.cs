/*
 * STAND-IN for the host's stock helpers (Sagede.OfficeLine.Wawi.LagerEngine and
 * LagerbewegungProxyEngine) and its quantity conversion (Sagede.OfficeLine.Shared.ArtikelMengen).
 * Not the host's code; written from the plug-in's calls. It loads an article's unit factors and
 * decimals and converts quantities with them; it keeps no stock.
 */
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.LagerEngine;
using System;

namespace Sagede.OfficeLine.Wawi.LagerEngine
{
    public class LagerPosition
    {
        public int PlatzHandle { get; set; }
        public decimal Menge { get; set; }
        public decimal MengeBasis { get; set; }
    }

    /// <summary>An article's unit factors (base units per sales and per stock unit, sales units per package) and decimals.</summary>
    public class MengenUmrechnung
    {
        public ArtikelMengenart MengeArt { get; set; }
        public decimal MengenumrechnungVkEk2Basis { get; internal set; }
        public decimal MengenumrechnungVP2VkEk { get; internal set; }
        public decimal MengenumrechnungLager2Basis { get; internal set; }
        public short DezimalstellenBME { get; internal set; }
        public short DezimalstellenVkEk { get; internal set; }
        public short DezimalstellenLME { get; internal set; }
    }
}

namespace Sagede.OfficeLine.Wawi.LagerbewegungProxyEngine
{
    public class LagerassistentHandler
    {
        private readonly Mandant mandant;

        public LagerassistentHandler(Mandant mandant) => this.mandant = mandant;

        public MengenUmrechnung MengenUmrechnung { get; private set; }

        public void InitArtikelData(string artikelnummer, int auspraegungsHandle)
        {
            var artikel = mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, mandant.Id);
            MengenUmrechnung = new MengenUmrechnung
            {
                MengenumrechnungVkEk2Basis = artikel.MengenumrechnungVkEk2Basis,
                MengenumrechnungVP2VkEk = artikel.MengenumrechnungVP2VkEk,
                MengenumrechnungLager2Basis = artikel.MengenumrechnungLager2Basis,
                DezimalstellenBME = artikel.DezimalstellenBME,
                DezimalstellenVkEk = artikel.DezimalstellenVkEk,
                DezimalstellenLME = artikel.DezimalstellenLME
            };
        }

        /// <summary>The stand-in keeps no stock places, so there is nothing to read.</summary>
        public void ReadLagerDetails(LagerPosition lagerPosition)
        {
        }
    }
}

namespace Sagede.OfficeLine.Shared
{
    public static class ArtikelMengen
    {
        /// <summary>Value times (or divided by) factor, rounded to decimals: mode 2 rounds up, any other half away from zero.</summary>
        public static decimal Transform(decimal value, decimal factor, bool multiply, short decimals, short mode)
        {
            decimal result = multiply ? value * factor : value / factor;
            if (mode != 2)
                return Math.Round(result, decimals, MidpointRounding.AwayFromZero);

            decimal scale = (decimal)Math.Pow(10, decimals);
            return Math.Ceiling(result * scale) / scale;
        }
    }
}
