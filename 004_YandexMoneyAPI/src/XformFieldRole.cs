/*
 * Flag roles where SumOrPrice (3) equals Price (1) | Sum (2).
 */
using System;

namespace Yandex.Money.API
{
	[Flags]
	public enum XformFieldRole
	{
		Unknown = 0,
		Price,
		Sum,
		SumOrPrice
	}
}
