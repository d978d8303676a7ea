using MiraTra.Sage100.Elroza.DataAccess;
using Sagede.OfficeLine.Engine;


namespace MiraTra.Sage100.Elroza.BusinessLogic.Helper
{
    internal static class ElrozaBelegHelper
    {


        internal static ArtikelMengenart? GetMengenartForMengeneinheit(Mandant mandant, string artikelnummer, string mengeneinheit)
        {
            var vl = mengeneinheit.ToLower();

            var item = Artikel.Get(mandant, artikelnummer);

            ArtikelMengenart? mengenart = null;
            if (item.Basismengeneinheit.ToLower() == vl)
                mengenart = ArtikelMengenart.BasismengeneinheitBME;
            else if (item.VerpackungseinheitVK?.ToLower() == vl)
                mengenart = ArtikelMengenart.VerpackungVP;
            else if (item.Verkaufsmengeneinheit?.ToLower() == vl)
                mengenart = ArtikelMengenart.VerkaufsmengeneinheitVME;
            else if (item.Lagermengeneinheit?.ToLower() == vl)
                mengenart = ArtikelMengenart.LagemengeneinheitLME;

            return mengenart;
        }
    }
}
