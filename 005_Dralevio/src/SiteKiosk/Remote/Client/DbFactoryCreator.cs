/*
 * Hands out the SQLite ADO.NET provider factory through the IDbFactoryCreator interface.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace SiteKiosk.Remote.Client
{
  /// <summary>
  /// Creator implementation;
  /// </summary>
  public class DbFactoryCreator : IDbFactoryCreator
  {
    DbProviderFactory IDbFactoryCreator.Create()
    {
      return SQLiteFactory.Instance;
    }
  }
}
