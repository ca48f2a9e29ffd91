/*
 * Flag values for history kinds; Incomings is 5, Deposition plus Incoming.
 */
using System;

namespace Yandex.Money.WP.Database
{
    [Flags]
    public enum OperationType
    {
        Unknown = 0,
        Deposition = 1,
        Outgoing = 2,
        Incoming = 4,
        Incomings = 5,
    }
}
