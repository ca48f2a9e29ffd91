/*
 * Builds the local database connection string for one account and operation type, with a separate
 * isolated-storage file per type. The account id goes into the file name: for example, account
 * "42" with Incoming gives datasource='isostore:/incomings42db.sdf'.
 */
using Microsoft.Phone.Data.Linq.Mapping;

namespace Yandex.Money.WP.Database
{
	public static class HistoryDeclarations
	{
		private const string DepositionsDbConnectionString = "datasource='isostore:/depositions{0}db.sdf'";
		private const string IncomingsDbConnectionString = "datasource='isostore:/incomings{0}db.sdf'";
		private const string OutgoingsDbConnectionString = "datasource='isostore:/outgoings{0}db.sdf'";

		public static string ConnectionString(OperationType operationType, string accountId)
		{
			// A null or empty account id returns null, as does any operation type value not
			// matched by a case below.
			if (string.IsNullOrEmpty(accountId)) return null;
			switch (operationType)
			{
				case OperationType.Deposition:
					return string.Format(DepositionsDbConnectionString, accountId);
				case OperationType.Incoming:
					return string.Format(IncomingsDbConnectionString, accountId);
				case OperationType.Outgoing:
					return string.Format(OutgoingsDbConnectionString, accountId);
			}
			return null;
		}
	}
}
