/*
 * Lists the database systems that a data layer can target.
 */
namespace Seldeza.Data
{
	public enum DatabaseType
	{
		Access,
		MsSql,
		Oracle,
		MySql,
		Informix
	}
}
