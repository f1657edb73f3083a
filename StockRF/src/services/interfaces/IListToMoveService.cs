/*
 * Lists-to-move contract: main and selected transactions with a selected line number, suspend and
 * anomaly flags, locking and unlocking a list, setting a list or line status, and matching a
 * control scan to a line.
 */
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.services.interfaces
{
    public interface IListToMoveService
    {
        ListToMoveTransaction ListToMoveTransaction { get; set; }
        ListToMoveTransaction ListToMoveSelectTransaction { get; set; }
        int ListToMoveSelectedNumeroLine { get; set; }
        bool IsSuspendEnabled { get; }
        bool IsAnomalyEnabled { get; }
        void Lock(ListToMove listToMove);
        void Unlock(ListToMove listToMove);
        void UpdateListToMoveStatus(ListToMove listToMove, ListToMoveLine listToMoveLine, ListToMove.ListStatus status);
        void GetListToMoveLineFromControlScan(string scan, ListToMoveLine line);
    }
}
