/*
 * An exception type that only passes a message to its base.
 */
using System;

namespace Yandex.Money.WP.Database
{
	public class OperationsDbExeption : Exception
	{
		public OperationsDbExeption(string message) : base(message)
		{
		}
	}
}
