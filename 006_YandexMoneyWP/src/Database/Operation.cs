/*
 * Describes one past payment as a row in the phone's local LINQ to SQL database, with an index on
 * OperationTime for ordering or filtering by date. Each property setter does nothing when the new
 * value equals the current one. Otherwise it raises PropertyChanging, stores the value and raises
 * PropertyChanged, in that order, so the data context and bindings see the change. A hidden
 * version column lets LINQ to SQL detect conflicting updates. Two Operation objects count as
 * equal, and hash alike, when their Id values match, whatever their other fields hold.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Phone.Data.Linq.Mapping;
using Yandex.Money.API.Methods.Operations;

namespace Yandex.Money.WP.Database
{
    /// <summary>
    /// Класс для хранения информации о прошлых операциях.
    /// </summary>
	[Table,
     Index(Name = "i_OperationTime", Columns = "OperationTime", IsUnique=false)]
	public class Operation : INotifyPropertyChanging, INotifyPropertyChanged, IEquatable<Operation>
	{
		/// <summary>
		/// Backing fields are written only through the property setters, so every change raises
		/// both notifications.
		/// </summary>
		private long _id;
		private DateTime _operationTime;
		private string _sum;
		private string _description;
		/// <summary>
		/// Null when the operation has no scid, matching the nullable column.
		/// </summary>
		private int? _scid;
		private bool _isFavorite;
		private bool _isRepeat;
		private OperationStatus _status;
		private byte _auxFlag;

        /// <summary>
        /// Id операции
        /// </summary>
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public long Id
		{
			get { return _id; }
			set
			{
				// Skipping equal values means that re-assigning the same data raises no events and
				// does not mark the entity as changed.
				if (_id == value) return;
				// PropertyChanging must fire before the field changes so the change tracker can
				// record the old value first.
				OnPropertyChanging("Id");
				_id = value;
				OnPropertyChanged("Id");
			}
		}

        /// <summary>
        /// Дата операции
        /// </summary>
		[Column(CanBeNull = false)]
		public DateTime OperationTime
		{
			get { return _operationTime; }
			set
			{
				if (_operationTime == value) return;
				OnPropertyChanging("OperationTime");
				_operationTime = value;
				OnPropertyChanged("OperationTime");
			}
		}

        /// <summary>
        /// Сумма
        /// </summary>
		[Column(CanBeNull = false)]
		public string Sum
		{
			get { return _sum; }
			set
			{
				if (_sum == value) return;
				OnPropertyChanging("Sum");
				_sum = value;
				OnPropertyChanged("Sum");
			}
		}

        /// <summary>
        /// Описание операции
        /// </summary>
		[Column(CanBeNull = true)]
		public string Description
		{
			get { return _description; }
			set
			{
				if (_description == value) return;
				OnPropertyChanging("Description");
				_description = value;
				OnPropertyChanged("Description");
			}
		}

        /// <summary>
        /// Magsinfo scid
        /// </summary>
		[Column(CanBeNull = true)]
		public int? Scid
		{
			get { return _scid; }
			set
			{
				if (_scid == value) return;
				OnPropertyChanging("Scid");
				_scid = value;
				OnPropertyChanged("Scid");
			}
		}

        /// <summary>
        /// Отметка об избранном платеже
        /// </summary>
		[Column(CanBeNull = false)]
		public bool IsFavorite
		{
			get { return _isFavorite; }
			set
			{
				if (_isFavorite == value) return;
				OnPropertyChanging("IsFavorite");
				_isFavorite = value;
				OnPropertyChanged("IsFavorite");
			}
		}

        /// <summary>
        /// Отметка о повторяющемся платеже
        /// </summary>
		[Column(CanBeNull = false)]
		public bool IsRepeat
		{
			get { return _isRepeat; }
			set
			{
				if (_isRepeat == value) return;
				OnPropertyChanging("IsRepeat");
				_isRepeat = value;
				OnPropertyChanged("IsRepeat");
			}
		}

        /// <summary>
        /// Дополнительные флаги
        /// </summary>
		[Column(CanBeNull = false)]
		public byte AuxFlag
		{
			get { return _auxFlag; }
			set
			{
				if (_auxFlag == value) return;
				OnPropertyChanging("AuxFlag");
				_auxFlag = value;
				OnPropertyChanged("AuxFlag");
			}
		}

        /// <summary>
        /// Статус операции
        /// </summary>
		[Column(CanBeNull = false)]
		public OperationStatus Status
		{
			get { return _status; }
			set
			{
				if (_status == value) return;
				OnPropertyChanging("Status");
				_status = value;
				OnPropertyChanged("Status");
			}
		}

		#region EntityRef


		/// <summary>
		/// LINQ to SQL fills this version column on its own and checks it on update, so an update
		/// based on stale data fails instead of overwriting newer data.
		/// </summary>
		[Column(IsVersion = true)]
		private Binary _version;

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region INotifyPropertyChanging Members

		public event PropertyChangingEventHandler PropertyChanging;

		#endregion

		#region IEquatable Members

		/// <summary>
		/// Identity rests on Id alone, so two loaded copies of the same row compare equal even if
		/// one has unsaved edits.
		/// </summary>
		public bool Equals(Operation other)
		{
			// If parameter is null, return false.
			if (Object.ReferenceEquals(other, null))
			{
				return false;
			}

			// Optimization for a common success case.
			if (Object.ReferenceEquals(this, other))
			{
				return true;
			}

			// For example, objects with Id 42 and Id 42 are equal even when their Sum values
			// differ.
			return (Id.Equals(other.Id));
		}

		#endregion

		#region Object Overrides

		/// <summary>
		/// Hashing on Id alone keeps the hash consistent with Equals, so equal operations fall into
		/// the same bucket of a hash set or dictionary.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		#endregion

		#region LinqToSql Notification Implementations

		/// <summary>
		/// Raising the event is skipped when no handler is attached.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnPropertyChanging(string propertyName)
		{
			if (PropertyChanging != null)
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
		}

		#endregion
	}
}
