/*
 * Describes a sheet entry in a legend for data binding: a fixed Id plus selection, name, icon
 * resource name and sheet kind, each raising PropertyChanged only when its value actually changes.
 * IsReadOnly is static and always returns false.
 */
using System;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Printing.Map
{
	public class LegendSheet : System.ComponentModel.INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		private void OnPropertyChanged(string propname)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propname));
			}
		}
		#endregion

		public Guid Id { get; private set; }
		public static bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		private bool _isSelected;
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Assigning the current value returns early without raising PropertyChanged, which
				// keeps bound views from refreshing for no change.
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;

				OnPropertyChanged("IsSelected");
			}
		}

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name == value)
				{
					return;
				}

				_name = value;

				OnPropertyChanged("Name");
			}
		}

		private string _iconResourceName;
		public string IconResourceName
		{
			get
			{
				return _iconResourceName;
			}
			set
			{
				if (_iconResourceName == value)
				{
					return;
				}

				_iconResourceName = value;

				OnPropertyChanged("IconResourceName");
			}
		}

		private SheetBusinessKindKind _sheetBusinessKindKind;
		public SheetBusinessKindKind SheetBusinessKindKind
		{
			get
			{
				return _sheetBusinessKindKind;
			}
			set
			{
				if (_sheetBusinessKindKind == value)
				{
					return;
				}

				_sheetBusinessKindKind = value;

				OnPropertyChanged("SheetBusinessKindKind");
			}
		}
		/// <summary>
		/// Id is set only here, since its setter is private.
		/// </summary>
		public LegendSheet(Guid id)
		{
			this.Id = id;
		}

	}
}
