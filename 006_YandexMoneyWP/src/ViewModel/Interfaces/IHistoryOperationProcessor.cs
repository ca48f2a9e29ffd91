/*
 * Actions on a single history operation: show its details for a given OperationType, repeat it,
 * create one, and add it to or remove it from favorites. Started and stopped events bracket
 * processing.
 */
using System;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IHistoryOperationProcessor
    {
        void ShowOperationDetails(Operation operation, OperationType operationType);
        void RepeatOperation(Operation operation);
        void RemoveFavoriteOperation(Operation operation);
        void AddFavoriteOperation(Operation operation);
        void CreateOperation(Operation operation);

        event EventHandler OperationProcessingStarted;
        event EventHandler OperationProcessingStopped;
    }
}
