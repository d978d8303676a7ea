/*
 * Loads one framework contract of the tenant by its handle through the Office Line entity layer.
 */
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;

namespace MiraTra.Sage100.Elroza.DataAccess
{
  public static class Rahmenvertrag
  {
    public static RahmenvertragItem Get(Mandant mandant, int rahmenvertragHandle)
    {
      return mandant.MainDevice.Entities.Rahmenvertrag.GetItem(rahmenvertragHandle, mandant.Id);
    }
  }
}
