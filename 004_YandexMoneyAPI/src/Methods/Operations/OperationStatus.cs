/*
 * Bit-flag operation states whose powers of two let values combine, e.g. Success | Cancelled
 * equals 5.
 */
using System;

namespace Yandex.Money.API.Methods.Operations
{
	[Flags]
	public enum OperationStatus
	{
		Unknown = 0,
		Success = 1,
		Incompleted = 2,
		Cancelled = 4
	}
}
