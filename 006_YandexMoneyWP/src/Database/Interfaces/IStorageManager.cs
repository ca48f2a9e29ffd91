/*
 * Contract for local storage behind one account. It holds a settable account id and caches shop
 * lists, queried by category, by search string or by both, along with a nullable last-update time
 * per category. History operations are kept apart by OperationType, with time bounds, counts, a
 * stored-or-not check, a paged in-memory cache and per-operation flags.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Database;
using Yandex.Collections;

namespace Yandex.Money.WP.Database.Interfaces
{
    using Shop = Yandex.Money.API.DTO.Shop;
    public interface IStorageManager
    {
        String AccountId { get; set; }
        void SaveShops(IEnumerable<Shop> shops);
        IList<Shop> GetShopsByCategoryId(int categoryId);
        DateTime? GetLastUpdateTimeByShopsCategoryId(int categoryId);
        IList<Shop> GetShopsBySearchString(String searchString);
        IList<Shop> GetShopsFromCategoryBySearchString(int categoryId, String searchString);
        void SaveOperations(IEnumerable<HistoryOperation> ops, OperationType operationType);
        DateTime OperationMaxTime(OperationType operationType);
        DateTime OperationMinTime(OperationType operationType);
        int OperationsCount(OperationType operationType);
        bool IsOperationStored(HistoryOperation operation, OperationType operationType);
        /// <summary>
        /// Returns a MemoryCache keyed by int position with CacheItem&lt;Operation&gt; values,
        /// built for the given index within one OperationType.
        /// </summary>
        MemoryCache<int, CacheItem<Operation>> UpdateOperationsCache(int index, OperationType operationType);
        void ReleaseOperationsDataContexts();
        Operation GetMinTimeOperation(OperationType operationType);
        /// <summary>
        /// Both flag setters find an operation by its long id together with its OperationType, so
        /// callers must supply both, and each returns a bool.
        /// </summary>
        bool SetOperationAuxFlag(long id, OperationType operationType, AuxFlag flag);
        bool SetOperationFavoriteFlag(long id, OperationType operationType, bool isFavorite);
    }
}
