using Microsoft.Data.Sqlite;

namespace GG.Database;

/// <summary>
/// Detects SQLite constraint violations anywhere in an exception chain.
/// </summary>
public static class DBUtilities
{
	internal const int SqliteConstraintErrorCode = 19;

	/// <summary>
	/// EF wraps the SqliteException in a DbUpdateException, so the whole inner chain is searched.
	/// </summary>
	public static bool IsSqliteConstraintViolation(Exception exception)
	{
		for (var e = exception; e != null; e = e.InnerException)
		{
			if (e is SqliteException { SqliteErrorCode: SqliteConstraintErrorCode })
				return true;
		}

		return false;
	}
}
