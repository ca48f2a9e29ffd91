/*
 * Turns an XML operations-history reply into paging numbers and a list of HistoryOperation items.
 * ProcessRequestSpecificData walks the root, response node and result node, and returns early at
 * the first one that is missing. It then reads the three counters and maps each operation
 * element's attributes through the private helpers. Each helper replaces a missing or unreadable
 * attribute with a fixed default rather than throwing, so a malformed record still yields an item.
 * HistoryOperation identity rests on PaymentId alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Operations
{
	/// <summary>
	/// История операций для авторизованного пользователя
	/// </summary>
	public class OperationsHistoryResponse : YmResponse
	{
		/// <summary>
		/// Номер страницы
		/// </summary>
		public int PageNumber { get; set; }

		/// <summary>
		/// Количество элементов на странице
		/// </summary>
		public int RecordsPerPage { get; set; }

		/// <summary>
		/// Всего елементов
		/// </summary>
		public int RecordsCount { get; set; }

		/// <summary>
		/// Список операций
		/// </summary>
		public List<HistoryOperation> History { get; private set; }

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (null == xml.Root)
			{
				return;
			}

			XElement respElement = xml.Root.Element(ResponseNode);
			if (null == respElement)
			{
				return;
			}

			XElement resultElement = respElement.Element(ResultNode);
			if (null == resultElement)
			{
				return;
			}

			// All three TryParse calls reuse i. A counter whose element is missing or not an
			// integer keeps its earlier value, which is 0 on a fresh object.
			int i;
			XElement element;

			element = resultElement.Element("page-number");
			if (null != element && int.TryParse(element.Value, out i))
			{
				PageNumber = i;
			}
			
			element = resultElement.Element("records-per-page");
			if (null != element && int.TryParse(element.Value, out i))
			{
				RecordsPerPage = i;
			}
			
			element = resultElement.Element("record-count");
			if (null != element && int.TryParse(element.Value, out i))
			{
				RecordsCount = i;
			}

			// Returning here leaves History null rather than empty, so callers must check for
			// null; an empty history element gives an empty list instead.
			XElement historyElement = resultElement.Element("history");
			if (null == historyElement)
			{
				return;
			}
			
			IEnumerable<XElement> operationElementList = historyElement.Elements("operation");

			History = operationElementList.Select(x => new HistoryOperation
			{
				PaymentId = LongAttributeValue(x.Attribute("payment-id")),
				Description = AttributeValue(x.Attribute("description")),
				Sum = SumAttributeValue(x.Attribute("operation-sum")),
				IsFavorite = BoolAttributeValue(x.Attribute("is-favorite")),
				IsRepeat = BoolAttributeValue(x.Attribute("repeat")),
				Scid = ScidAttributeValue(x.Attribute("scid")),
				OperationTime = DateTimeAttributeValue(x.Attribute("time")),
				Status = StatusAttributeValue(x.Attribute("status"))
			}).ToList();
		}

		/// <summary>
		/// Blank or missing attributes map to null; other values are trimmed, so " Phone " becomes
		/// "Phone".
		/// </summary>
		private static string AttributeValue(XAttribute attribute)
		{
			string value = attribute == null ? null : attribute.Value;

			return !string.IsNullOrEmpty(value) ? value.Trim() : null;
		}

		private static int? ScidAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return null;
			}

			int result;
			if (!int.TryParse(attribute.Value, out result))
			{
				return null;
			}

			return result;
		}

		private static string SumAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return null;
			}

			// Formatting happens here, so Sum holds display text, not a raw number: the formatted
			// sum, a space, then the Common.Currency result for "RUB".
			return Common.Sum(attribute.Value, true) + " " + Common.Currency("RUB");
		}

		private static DateTime DateTimeAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return DateTime.MinValue;
			}

			DateTime result;
			if (!DateTime.TryParse(attribute.Value, out result))
			{
				return DateTime.MinValue;
			}

			return result;
		}

		/// <summary>
		/// bool.TryParse accepts only "true" or "false" in any letter case, so "1" or "yes" read as
		/// false.
		/// </summary>
		private static bool BoolAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return false;
			}

			bool result;
			if (!bool.TryParse(attribute.Value, out result))
			{
				return false;
			}

			return result;
		}

		/// <summary>
		/// long.MinValue marks a missing or unparseable payment id. Because equality uses
		/// PaymentId, every such operation equals every other one.
		/// </summary>
		private static long LongAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return long.MinValue;
			}

			long result;
			if (!long.TryParse(attribute.Value, out result))
			{
				return long.MinValue;
			}

			return result;
		}

		/// <summary>
		/// A missing status attribute counts as Success, while an unrecognised value gives Unknown.
		/// The success text is compared against the inherited ResultCodeSuccess.
		/// </summary>
		private static OperationStatus StatusAttributeValue(XAttribute attribute)
		{
			if (null == attribute)
			{
				return OperationStatus.Success;
			}

			if (attribute.Value == "incompleted")
			{
				return OperationStatus.Incompleted;
			}
			if (attribute.Value == "cancelled")
			{
				return OperationStatus.Cancelled;
			}
			if (attribute.Value == ResultCodeSuccess)
			{
				return OperationStatus.Success;
			}

			return OperationStatus.Unknown;
		}
	}

	/// <summary>
	/// Операция
	/// </summary>
	public class HistoryOperation : IEquatable<HistoryOperation>
	{
		/// <summary>
		/// ID операции
		/// </summary>
		public long PaymentId { get; set; }

		public int? Scid { get; set; }

		/// <summary>
		/// Сумма операции
		/// </summary>
		public string Sum { get; set; }

		public string Description { get; set; }

		public bool IsRepeat { get; set; }

		public string Source { get; set; }
		
		/// <summary>
		/// Статус операции
		/// </summary>
		public OperationStatus Status { get; set; }

		/// <summary>
		/// Является избранной
		/// </summary>
		public bool IsFavorite { get; set; }

		/// <summary>
		/// Время выполнения операции
		/// </summary>
		public DateTime OperationTime { get; set; }

		/// <summary>
		/// Two operations are equal when their PaymentId values match, whatever their other fields
		/// hold. GetHashCode uses the same field, so hashed sets treat them as duplicates.
		/// </summary>
		public bool Equals(HistoryOperation other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return PaymentId.Equals(other.PaymentId);
		}

		public override int GetHashCode()
		{
			return PaymentId.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("PaymentId = {0}, Sum = {1}, Description = {2}, Time = {3}, IsFavorite = {4}", PaymentId, Common.Sum(Sum, true), Description, OperationTime, IsFavorite);
		}
	}
}
