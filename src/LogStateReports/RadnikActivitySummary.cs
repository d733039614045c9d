/*
 * Abstract observable collection of activity summary rows that holds filter values (user, date
 * range, module type) and totals for the listed rows. Derived classes implement LoadData to fill
 * it. Setting a total raises PropertyChanged, but setting a filter does not.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SolviTec.LogStateReports
{
	public abstract class RadnikActivitySummary : ObservableCollection<RadnikActivitySummaryData>, INotifyPropertyChanged
	{
		


		protected string[] _korisnici;
		protected decimal _brojDokumenata;
		protected decimal _ukupnaKolicina;
		protected decimal _ukupnaMasa;

		protected short? _filter_uID;
		protected short? _logApModID;
		protected DateTime? _filter_startDate;
		protected DateTime? _filter_endDate;


		protected TimeSpan _ukupnoTrajanje = TimeSpan.Zero;

		#region filteri

		public abstract void LoadData();
		/// <summary>
		/// The filter setters raise no change notification, unlike the totals below.
		/// </summary>
		public short? Filter_UID
		{
			get
			{
				return _filter_uID;
			}
			set
			{
				_filter_uID = value;
			}
		}

		public DateTime? Filter_StartDate
		{
			get
			{
				return _filter_startDate;
			}
			set
			{
				_filter_startDate = value;
			}
		}

		public DateTime? Filter_EndDate
		{
			get
			{
				return _filter_endDate;
			}
			set
			{
				_filter_endDate = value;
			}
		}

		public DnevnikTipoviModula.TIPOVIMODULA? Filter_VrstaModula
		{
			get
			{
				return _logApModID.HasValue ? (DnevnikTipoviModula.TIPOVIMODULA?)_logApModID.Value : null;
			}
			set
			{
				 // Choosing SVI or null clears the module filter, so the getter returns null rather
				 // than SVI afterwards.
				 _logApModID = (value == null || value == DnevnikTipoviModula.TIPOVIMODULA.SVI) ? (short?)null : (short)value;
			}
		}

		/// <summary>
		/// A new list is built on each read: the distinct module types found in the rows, with SVI
		/// placed first.
		/// </summary>
		public BindingList<DnevnikTipoviModula.TIPOVIMODULA?> OdaberiviModuli
		{
			get
			{
				BindingList<DnevnikTipoviModula.TIPOVIMODULA?> ret = new BindingList<DnevnikTipoviModula.TIPOVIMODULA?>(
					this.Select((i) => (DnevnikTipoviModula.TIPOVIMODULA?)i.LogApModID).Distinct().ToList()
					);
				ret.Insert(0, DnevnikTipoviModula.TIPOVIMODULA.SVI);
				return ret;
			}
		}
		#endregion

		#region props
		public string KorisniciSTR
		{
			get
			{
				// Korisnici must be set first, because _korisnici starts null and string.Join
				// throws ArgumentNullException for a null array.
				return string.Join(",", _korisnici);
			} 
		}

		public string[] Korisnici
		{
			get
			{
				return _korisnici;
			}
			set
			{
				_korisnici = value;
				OnPropertyChanged("Korisnici");
				// KorisniciSTR is built from Korisnici, so both are announced together.
				OnPropertyChanged("KorisniciSTR");
			} 
		}

		public decimal BrojDokumenata
		{
			get
			{
				return _brojDokumenata;
			}
			set
			{
				_brojDokumenata = value;
				OnPropertyChanged("BrojDokumenata");
			}
		}

		public decimal UkupnaKolicina
		{
			get
			{
				return _ukupnaKolicina;
			}
			set
			{
				_ukupnaKolicina = value;
				OnPropertyChanged("UkupnaKolicina");
			}
		}

		public decimal UkupnaMasa
		{
			get
			{
				return _ukupnaMasa;
			}
			set
			{
				_ukupnaMasa = value;
				OnPropertyChanged("UkupnaMasa");
			}
		}

		public TimeSpan UkupnoTrajanje
		{
			get
			{
				return _ukupnoTrajanje;
			}
			set
			{
				_ukupnoTrajanje = value;
				OnPropertyChanged("UkupnoTrajanje");
			}

		}
		#endregion

		/// <summary>
		/// Passes the name to the ObservableCollection overload that takes
		/// PropertyChangedEventArgs, which raises PropertyChanged.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
