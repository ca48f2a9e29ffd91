/*
 * Stores shop directory entries in one local shop database and payment history operations in
 * separate databases chosen by operation type and account. Shop methods and SaveOperations open a
 * short-lived data context per call. The other operation methods share up to three cached
 * contexts, one per operation type, which are created on first use and disposed when AccountId
 * changes or ReleaseOperationsDataContexts is called. UpdateOperationsCache loads a window of
 * operations around a position, newest first, into a MemoryCache keyed by that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.API.Methods.Operations;
using Yandex.Collections;
using ShopDto = Yandex.Money.API.DTO.Shop;


namespace Yandex.Money.WP.Database
{
	public class StorageManager : IStorageManager
	{
		private const string ShopsDBConnectionString = "datasource='isostore:/shopsdb.sdf'";
		/// <summary>
		/// Number of positions kept on each side of the requested index in UpdateOperationsCache,
		/// so a window holds at most 1000 operations.
		/// </summary>
		private const int HalfRange = 500;

		#region auxilliary properties

		private string _accountId;
		/// <summary>
		/// Each context is bound to the account that was current when it was created, and stays
		/// null until first requested.
		/// </summary>
		private OperationsDataContext _depositionsDataContext;
		private OperationsDataContext _incomingsDataContext;
		private OperationsDataContext _outgoingsDataContext;

		public string AccountId
		{
			get { return _accountId; }
			set
			{
				// Setting the same account keeps the open contexts. A different account disposes
				// them, so the next access opens the databases named by the new account's
				// connection string.
				if (_accountId == value)
					return;
				ReleaseOperationsDataContexts();
				_accountId = value;
			}
		}

		/// <summary>
		/// Runs once, before the type is first used, and creates the shop database file if it is
		/// missing, so the shop queries below do not need to check for it.
		/// </summary>
		static StorageManager()
		{
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				if (!db.DatabaseExists())
					db.CreateDatabase();
			}
		}

		#endregion

		#region shop methods

		/// <summary>
		/// Upserts by Scid: a stored shop is overwritten field by field, and an unknown one is
		/// queued for insert. All changes are committed by one SubmitChanges at the end. An empty
		/// time or category string is stored as null. A non-empty one that DateTime.Parse or
		/// int.Parse rejects throws before anything is submitted.
		/// </summary>
		public void SaveShops(IEnumerable<ShopDto> shops)
		{
			if (shops == null)
				return;
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				foreach (var localShop in shops)
				{
					bool insert = false;
					var shop = db.Shops.FirstOrDefault(s => s.Scid == localShop.Scid);
					if (shop == null)
					{
						shop = new Shop();
						insert = true;
					}
					shop.Scid = localShop.Scid;
					shop.ShopName = localShop.ShopName;
					shop.Tags = localShop.Tags;
					shop.Weight = localShop.Weight;
					shop.LastUpdateTime =
						string.IsNullOrEmpty(localShop.LastUpdateTime) ? (DateTime?) null : DateTime.Parse(localShop.LastUpdateTime);
					shop.Category1 = string.IsNullOrEmpty(localShop.Category1) ? (int?) null : int.Parse(localShop.Category1);
					shop.Category2 = string.IsNullOrEmpty(localShop.Category2) ? (int?) null : int.Parse(localShop.Category2);
					shop.Category3 = string.IsNullOrEmpty(localShop.Category3) ? (int?) null : int.Parse(localShop.Category3);
					shop.Deleted = localShop.Deleted;
					if (insert)
						db.Shops.InsertOnSubmit(shop);
				}
				db.SubmitChanges();
			}
		}

		/// <summary>
		/// A shop matches if the category sits in any of its three category slots. ToList runs the
		/// query before the context is disposed, so the caller gets plain DTOs ordered by ascending
		/// Weight.
		/// </summary>
		public IList<ShopDto> GetShopsByCategoryId(int categoryId)
		{
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				var shops = db.Shops
					.Where(shop => (shop.Category1 == categoryId || shop.Category2 == categoryId || shop.Category3 == categoryId)
					               && !shop.Deleted)
					.Select(shop => new ShopDto
					{
						Scid = shop.Scid,
						ShopName = shop.ShopName,
						Weight = shop.Weight
					}).OrderBy(s => s.Weight);
				return shops.ToList();
			}
		}

		/// <summary>
		/// Unlike the listing methods, this does not filter out deleted shops. The result is null
		/// when no matching shop has a LastUpdateTime.
		/// </summary>
		public DateTime? GetLastUpdateTimeByShopsCategoryId(int categoryId)
		{
			DateTime? lastUpdateTime;
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				lastUpdateTime = db.Shops
					.Where(shop => shop.Category1 == categoryId || shop.Category2 == categoryId || shop.Category3 == categoryId)
					.Select(shop => shop.LastUpdateTime).Max();
			}
			return lastUpdateTime;
		}

		/// <summary>
		/// Matches the search string as a substring of either the name or the tags, skipping
		/// deleted shops.
		/// </summary>
		public IList<ShopDto> GetShopsBySearchString(string searchString)
		{
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				var shops = db.Shops
					.Where(shop => (shop.ShopName.Contains(searchString) || shop.Tags.Contains(searchString)) && !shop.Deleted)
					.Select(shop => new ShopDto
					{
						Scid = shop.Scid,
						ShopName = shop.ShopName,
						Weight = shop.Weight
					}).OrderBy(s => s.Weight);
				return shops.ToList();
			}
		}

		/// <summary>
		/// Combines the category filter of GetShopsByCategoryId with the name-or-tags search of
		/// GetShopsBySearchString.
		/// </summary>
		public IList<ShopDto> GetShopsFromCategoryBySearchString(int categoryId, string searchString)
		{
			using (var db = new ShopsDataContext(ShopsDBConnectionString))
			{
				var shops = db.Shops
					.Where(
						shop =>
						(shop.Category1 == categoryId || shop.Category2 == categoryId || shop.Category3 == categoryId)
						&&
						(shop.ShopName.Contains(searchString) || shop.Tags.Contains(searchString))
						&& !shop.Deleted)
					.Select(shop => new ShopDto
					{
						Scid = shop.Scid,
						ShopName = shop.ShopName,
						Weight = shop.Weight
					}).OrderBy(s => s.Weight);
				return shops.ToList();
			}
		}

		#endregion

		#region operation methods

		/// <summary>
		/// A null or empty connection string from HistoryDeclarations becomes OperationsDbExeption,
		/// which some callers below catch and others let propagate.
		/// </summary>
		private string GetOperationsDatabaseConnectionString(OperationType operationType)
		{
			string connectionString = HistoryDeclarations.ConnectionString(operationType, AccountId);
			if (string.IsNullOrEmpty(connectionString))
				throw new OperationsDbExeption("Connection string error");
			return connectionString;
		}

		/// <summary>
		/// Inserts only operations whose PaymentId is not yet stored, each checked with its own
		/// lookup query. Rows that are already stored are left untouched.
		/// </summary>
		public void SaveOperations(IEnumerable<HistoryOperation> ops, OperationType operationType)
		{
			if (ops == null)
				return;
			var connectionString = GetOperationsDatabaseConnectionString(operationType);
			using (var db = new OperationsDataContext(connectionString))
			{
				foreach (var operation in ops.Where(operation => db.Operations
						.FirstOrDefault(x => x.Id == operation.PaymentId) == null))
				{
					db.Operations.InsertOnSubmit(new Operation
					{
						OperationTime = operation.OperationTime,
						Id = operation.PaymentId,
						Sum = operation.Sum,
						Description = operation.Description,
						IsFavorite = operation.IsFavorite,
						IsRepeat = operation.IsRepeat,
						Scid = operation.Scid,
						Status = operation.Status
					});
				}
				db.SubmitChanges();
			}
		}

		/// <summary>
		/// Returns null when the table is empty or when no connection string resolves. If several
		/// operations share the minimum time, whichever row the database returns first wins.
		/// </summary>
		public Operation GetMinTimeOperation(OperationType operationType)
		{
			try
			{
				var db = GetOperationsDataContext(operationType);
				if (db.Operations.Any())
				{
					var minTime = db.Operations.Min(x => x.OperationTime);
					return db.Operations.FirstOrDefault(x => x.OperationTime == minTime);
				}
			}
			catch (OperationsDbExeption)
			{
			}
			return null;
		}

		/// <summary>
		/// Stores the flag as its byte value through the cached context. Returns false when the id
		/// is not found or when the context lookup fails with ArgumentException or
		/// OperationsDbExeption.
		/// </summary>
		public bool SetOperationAuxFlag(long id, OperationType operationType, AuxFlag flag)
		{
			try
			{
				var db = GetOperationsDataContext(operationType);
				var operation = db.Operations.FirstOrDefault(x => x.Id == id);
				if (operation == null)
					return false;
				operation.AuxFlag = (byte) flag;
				db.SubmitChanges();
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (OperationsDbExeption)
			{
				return false;
			}
		}

		/// <summary>
		/// Same lookup and error handling as SetOperationAuxFlag, but updates IsFavorite.
		/// </summary>
		public bool SetOperationFavoriteFlag(long id, OperationType operationType, bool isFavorite)
		{
			try
			{
				var db = GetOperationsDataContext(operationType);
				var operation = db.Operations.FirstOrDefault(x => x.Id == id);
				if (operation == null)
					return false;
				operation.IsFavorite = isFavorite;
				db.SubmitChanges();
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (OperationsDbExeption)
			{
				return false;
			}
		}

		/// <summary>
		/// Nothing is caught here, so a connection string error propagates. The aggregate needs at
		/// least one stored operation, so check OperationsCount first.
		/// </summary>
		public DateTime OperationMaxTime(OperationType operationType)
		{
			return GetOperationsDataContext(operationType).Operations.Max(x => x.OperationTime);
		}

		public DateTime OperationMinTime(OperationType operationType)
		{
			return GetOperationsDataContext(operationType).Operations.Min(x => x.OperationTime);
		}

		public int OperationsCount(OperationType operationType)
		{
			try
			{
				return GetOperationsDataContext(operationType).Operations.Count();
			}
			catch (OperationsDbExeption)
			{
				return 0;
			}
		}

		/// <summary>
		/// Expects a non-null operation; only the PaymentId is compared.
		/// </summary>
		public bool IsOperationStored(HistoryOperation operation, OperationType operationType)
		{
			return GetOperationsDataContext(operationType).Operations.Any(x => x.Id == operation.PaymentId);
		}

		/// <summary>
		/// The connection string is resolved before the cache is checked, so an account with no
		/// connection string throws even when a context is already cached. Each type's database is
		/// created on first use if missing. An unknown type throws OperationsDbExeption.
		/// </summary>
		private OperationsDataContext GetOperationsDataContext(OperationType operationType)
		{
			var connectionString = GetOperationsDatabaseConnectionString(operationType);
			switch (operationType)
			{
				case OperationType.Deposition:
					if (_depositionsDataContext == null)
					{
						_depositionsDataContext = new OperationsDataContext(connectionString);
						if (!_depositionsDataContext.DatabaseExists())
							_depositionsDataContext.CreateDatabase();
					}
					return _depositionsDataContext;
				case OperationType.Incoming:
					if (_incomingsDataContext == null)
					{
						_incomingsDataContext = new OperationsDataContext(connectionString);
						if (!_incomingsDataContext.DatabaseExists())
							_incomingsDataContext.CreateDatabase();
					}
					return _incomingsDataContext;
				case OperationType.Outgoing:
					if (_outgoingsDataContext == null)
					{
						_outgoingsDataContext = new OperationsDataContext(connectionString);
						if (!_outgoingsDataContext.DatabaseExists())
							_outgoingsDataContext.CreateDatabase();
					}
					return _outgoingsDataContext;
				default:
					throw new OperationsDbExeption("Data context error");
			}
		}

		/// <summary>
		/// Disposes and clears each cached context; calling it again does nothing until a context
		/// is recreated.
		/// </summary>
		public void ReleaseOperationsDataContexts()
		{
			if (_depositionsDataContext != null)
			{
				_depositionsDataContext.Dispose();
				_depositionsDataContext = null;
			}
			if (_incomingsDataContext != null)
			{
				_incomingsDataContext.Dispose();
				_incomingsDataContext = null;
			}
			if (_outgoingsDataContext != null)
			{
				_outgoingsDataContext.Dispose();
				_outgoingsDataContext = null;
			}
		}

		/// <summary>
		/// Operations are numbered 0 to n-1 by descending time, and positions in [start, end) are
		/// kept. For example, index 200 with 3000 stored gives start 0 and end 700. Index 2800
		/// gives start 2300 and end 3000.
		/// </summary>
		public MemoryCache<int, CacheItem<Operation>> UpdateOperationsCache(int index, OperationType operationType)
		{
			var db = GetOperationsDataContext(operationType);

			// AsEnumerable moves the indexed Select into memory, because LINQ to SQL cannot
			// translate it. Skip and Take then run over the in-memory sequence. Each row is copied
			// into a new Operation, so cached items are separate objects from the rows the context
			// tracks.
			var list = db.Operations.OrderByDescending(d => d.OperationTime).AsEnumerable().Select(
				(x, i) => new CacheItem<Operation> {Index = i, Item = new Operation
				{
					Description = x.Description,
					Id = x.Id,
					IsFavorite = x.IsFavorite,
					IsRepeat = x.IsRepeat,
					OperationTime = x.OperationTime,
					Scid = x.Scid,
					Sum = x.Sum,
					AuxFlag = x.AuxFlag
				}});

			var start = index - HalfRange < 0 ? 0 : index - HalfRange;
			// Clamps the window to the stored count, which is queried once for the comparison and
			// again for the value.
			var end = index + HalfRange > db.Operations.Count() ? db.Operations.Count() : index + HalfRange;
			var cache = new MemoryCache<int, CacheItem<Operation>>(end - start);
			foreach (var item in list.Skip(start).Take(end - start))
			{
				cache.Add(item.Index, item);
			}

			return cache;
		}

		#endregion
	}
}
