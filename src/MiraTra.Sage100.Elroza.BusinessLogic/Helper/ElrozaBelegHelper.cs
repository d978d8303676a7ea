/*
 * Maps a unit name to the article's Mengenart by comparing it, case-insensitively via ToLower,
 * with the article's units in a fixed order.
 */
using MiraTra.Sage100.Elroza.DataAccess;
using Sagede.OfficeLine.Engine;


namespace MiraTra.Sage100.Elroza.BusinessLogic.Helper
{
    internal static class ElrozaBelegHelper
    {


        internal static ArtikelMengenart? GetMengenartForMengeneinheit(Mandant mandant, string artikelnummer, string mengeneinheit)
        {
            var mengeneinheitLower = mengeneinheit.ToLower();

            var item = Artikel.Get(mandant, artikelnummer);

            ArtikelMengenart? mengenart = null;
            // The first match wins in the order base, VK packaging, sales, stock unit. For
            // example, if both Basismengeneinheit and Verkaufsmengeneinheit are "Stk", the input
            // "stk" yields BasismengeneinheitBME. When nothing matches the result is null, and a
            // null mengeneinheit throws at ToLower.
            if (item.Basismengeneinheit.ToLower() == mengeneinheitLower)
                mengenart = ArtikelMengenart.BasismengeneinheitBME;
            else if (item.VerpackungseinheitVK?.ToLower() == mengeneinheitLower)
                mengenart = ArtikelMengenart.VerpackungVP;
            else if (item.Verkaufsmengeneinheit?.ToLower() == mengeneinheitLower)
                mengenart = ArtikelMengenart.VerkaufsmengeneinheitVME;
            else if (item.Lagermengeneinheit?.ToLower() == mengeneinheitLower)
                mengenart = ArtikelMengenart.LagemengeneinheitLME;

            return mengenart;
        }
    }
}
