/*
 * Stores one shop entry as a LINQ to SQL table keyed by Scid. Indexes cover Weight, LastUpdateTime
 * and the three category columns, which supports queries that filter or sort on them. Every setter
 * follows the same steps: it returns early on an equal value, otherwise it raises
 * PropertyChanging, assigns the field, then raises PropertyChanged. That order lets the data
 * context see the old value before the new one. A version column gives optimistic concurrency
 * checks on update.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Phone.Data.Linq.Mapping;

namespace Yandex.Money.WP.Database
{
    /// <summary>
    /// Информация о конкретном магазине
    /// </summary>
    [Table, 
     Index(Name = "i_Weight", Columns = "Weight"),
     Index(Name = "i_LastUpdateTime", Columns = "LastUpdateTime"),
     Index(Name = "i_Category1", Columns = "Category1"),
     Index(Name = "i_Category2", Columns = "Category2"),
     Index(Name = "i_Category3", Columns = "Category3")]
    public class Shop : INotifyPropertyChanging, INotifyPropertyChanged
    {
	    private int _scid;
	    private string _shopName;
		private string _tags;
	    private int _weight;
		private DateTime? _lastUpdateTime;
	    private bool _deleted;
	    private int? _category1;
	    private int? _category2;
	    private int? _category3;

        /// <summary>
        /// Scid is the primary key and is not marked as generated by the database, so it must be
        /// set before the row is inserted.
        /// </summary>
        [Column(CanBeNull = false, IsPrimaryKey = true)]
        public int Scid
        {
	        get { return _scid; }
	        set 
	        { 
		        // An equal value causes no notification, so the row is not flagged as modified.
		        if (_scid == value) return;
		        OnPropertyChanging("Scid");
		        _scid = value;
                OnPropertyChanged("Scid");
	        }
        }

        [Column(CanBeNull = false)]
		public string ShopName
        {
			get { return _shopName; }
			set
			{
				if (_shopName == value) return;
				OnPropertyChanging("ShopName");
				_shopName = value;
				OnPropertyChanged("ShopName");
			}
        }

		/// <summary>
		/// Tags may be null; the column allows it.
		/// </summary>
		[Column(CanBeNull = true)]
		public string Tags
		{
			get { return _tags; }
			set
			{
				if (_tags == value) return;
				OnPropertyChanging("Tags");
				_tags = value;
				OnPropertyChanged("Tags");
			}
		}

        [Column(CanBeNull = false)]
        public int Weight
        {
	        get { return _weight; }
	        set 
	        { 
		        if (_weight == value) return;
		        OnPropertyChanging("Weight");
		        _weight = value;
                OnPropertyChanged("Weight");
	        }
        }

        /// <summary>
        /// Null means no update time has been recorded for this shop.
        /// </summary>
        [Column(CanBeNull = true)]
        public DateTime? LastUpdateTime
        {
			get { return _lastUpdateTime; }
			set
			{
				if (_lastUpdateTime == value) return;
				OnPropertyChanging("LastUpdateTime");
				_lastUpdateTime = value;
				OnPropertyChanged("LastUpdateTime");
			}
        }

		/// <summary>
		/// Deleted is a stored flag on the row; nothing here filters rows by it.
		/// </summary>
		[Column(CanBeNull = false)]
		public bool Deleted
        {
			get { return _deleted; }
			set
			{
				if (_deleted == value) return;
				OnPropertyChanging("Deleted");
				_deleted = value;
				OnPropertyChanged("Deleted");
			}
        }

		/// <summary>
		/// Up to three category ids per shop, each optional and each indexed separately, so a
		/// lookup by category has to check all three columns.
		/// </summary>
		[Column(CanBeNull = true)]
		public int? Category1
		{
			get { return _category1; }
			set
			{
				if (_category1 == value) return;
				OnPropertyChanging("Category1");
				_category1 = value;
				OnPropertyChanged("Category1");
			}
		}

		[Column(CanBeNull = true)]
		public int? Category2
		{
			get { return _category2; }
			set
			{
				if (_category2 == value) return;
				OnPropertyChanging("Category2");
				_category2 = value;
				OnPropertyChanged("Category2");
			}
		}

		[Column(CanBeNull = true)]
		public int? Category3
		{
			get { return _category3; }
			set
			{
				if (_category3 == value) return;
				OnPropertyChanging("Category3");
				_category3 = value;
				OnPropertyChanged("Category3");
			}
		}

		/// <summary>
		/// The version column is maintained by LINQ to SQL and compared on update, so an update
		/// that conflicts with a newer stored row is rejected.
		/// </summary>
		[Column(IsVersion = true)]
		private Binary _version;

		#region LinqToSql Notification Implementations

		public event PropertyChangedEventHandler PropertyChanged;
	    /// <summary>
	    /// Invokes the handlers only when at least one is attached.
	    /// </summary>
	    private void OnPropertyChanged(string propertyName)
	    {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	    }

		public event PropertyChangingEventHandler PropertyChanging;
	    private void OnPropertyChanging(string propertyName)
	    {
			if (PropertyChanging != null)
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
	    }

		#endregion
    }
}
