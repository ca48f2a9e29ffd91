/*
 * Plain data record for one completed operation, with a ToString that renders sum, payer and payee
 * accounts, time and description as five labelled, newline-separated lines.
 */
using System;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.DTO
	{
	public class OperationInfo
		{
		public string PaymentId{ get; set; }

		public string PayerAccount{ get; set; }

		public string PayeeAccount{ get; set; }

		public string Description{ get; set; }

		public string Comment{ get; set; }

		public DateTime OpetationTime{ get; set; }

		public string Sum{ get; set; }

		public int ? Scid{ get; set; }

		public bool IsRepeat { get; set; }

		public bool IsFavorite { get; set; }

		/// <summary>
		/// Comment, Scid, IsRepeat and IsFavorite are left out of the text, and the time uses the
		/// current culture's default DateTime format.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Сумма операции: {0}\nСчет плательщика: {1}\nСчет получателя: {2}\nВремя операции: {3}\nОписание: {4}", Sum, PayerAccount, PayeeAccount, OpetationTime, Description);
		}
		}
	}
