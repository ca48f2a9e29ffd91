using System;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods
{
	/// <summary>
	/// The ym request completed event args.
	/// </summary>
	public class YmRequestCompletedEventArgs
	{
		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		public Exception Error { get; set; }

		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		public YmResponse Result { get; set; }
	}

	/// <summary>
	/// Carries the earliest time at which another request may be made.
	/// </summary>
	public class NextPossibleRequestTimeEventArgs
	{
		/// <summary>
		/// Gets or sets the next possible request time.
		/// </summary>
		public DateTime NextRequestTime { get; set; }
	}
}
