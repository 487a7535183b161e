/*
 * Contract that supplies an ADO.NET provider factory for database access.
 */
using System.Data.Common;

namespace SiteKiosk.Remote.Client
{
	public interface IDbFactoryCreator
	{
		DbProviderFactory Create();
	}
}
