/*
 * Loads one article of the tenant by article number through the Office Line entity layer.
 */
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;

namespace MiraTra.Sage100.Elroza.DataAccess
{
  public static class Artikel
  {
    public static ArtikelItem Get(Mandant mandant, string artikelnummer)
    {
      return mandant.MainDevice.Entities.Artikel.GetItem(artikelnummer, mandant.Id);
    }
  }
}
