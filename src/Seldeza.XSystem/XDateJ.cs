/*
 * Wraps a date as an integer day number. Conversion is linear around a fixed anchor pair, made of
 * one day number and the tick count of the same day, with TicksPerDay ticks for each day. Each
 * instance holds both forms: the properties read the DateTime, and the implicit int conversion
 * returns the day number.
 */
using System;
using System.Globalization;

namespace Seldeza.XSystem
{
	public class DateJ
	{
		private DateTime _dateTime;
		private int   _dateJ;

		/// <summary>
		/// 24 h × 3600 s × 10,000,000 ticks per second.
		/// </summary>
		private const long TicksPerDay = 864000000000L;
		private const long Ticks_1000_01_01	= 315253728000000000;
		private const int DateJ_1000_01_01	= 2086303;

		/// <summary>
		/// 0 means today, taken from DateTime.Now; negative values throw.
		/// </summary>
		public DateJ( int julDateValue )
		{ if (0 < julDateValue)
		  { _dateJ = julDateValue;
			_dateTime = ConvertToDateTime( _dateJ );
		  }
		  else if (julDateValue == 0)
		  { _dateTime = DateTime.Now;
			_dateJ = ConvertToDateJ( _dateTime );
		  }
		  else
		  { throw new ArgumentOutOfRangeException( Res1.JULDATEVALUE, Res1.MSG_VALUE_MUST_GREATER_THEN_0 ); }
		}

		public DateJ( long julDateValue )
		{ if (0 < julDateValue)
		  { _dateJ = (int) julDateValue;
			_dateTime = ConvertToDateTime( _dateJ );
		  }
		  else if (julDateValue == 0)
		  { _dateTime = DateTime.Now;
			_dateJ = ConvertToDateJ( _dateTime );
		  }
		  else
		  { throw new  ArgumentOutOfRangeException( Res1.JULDATEVALUE, Res1.MSG_VALUE_MUST_GREATER_THEN_0 ); }
		}

		public DateJ( int year, int month, int day )
		{ _dateTime = new DateTime( year, month, day );
		  _dateJ = ConvertToDateJ( _dateTime );
		}

		/// <summary>
		/// Example: DateJ_1000_01_01 + 10 gives the anchor DateTime plus ten days. Values small
		/// enough to make the tick count negative throw ArgumentOutOfRangeException.
		/// </summary>
		public static DateTime ConvertToDateTime( int value )
		{ long n = value - DateJ_1000_01_01;
		  return new DateTime(Ticks_1000_01_01 + n * TicksPerDay);
		}
		
		public static int ConvertToDateJ ( DateTime value )
		{ int n = (int)((value.Ticks - Ticks_1000_01_01) / TicksPerDay);
		  return DateJ_1000_01_01 +  n;
		}

		public int JulDate
		{ get {return _dateJ; } }

		public int Day
		{ get { return _dateTime.Day; } }

		public int Month
		{ get { return _dateTime.Month; } }

		public int Year
		{ get { return _dateTime.Year; } }

		/// <summary>
		/// Number of days in this date's month, e.g. 29 for a leap-year February.
		/// </summary>
		public int Days
		{ get { return DateTime.DaysInMonth(_dateTime.Year, _dateTime.Month); } }

 		/// <summary>
 		/// Lets a DateJ be passed wherever an int is expected.
 		/// </summary>
 		public static implicit operator int( DateJ julDate )
 		{ return julDate._dateJ; }
 		
		public static int ToInt( DateJ julDate)
		{ return julDate._dateJ; }

		public string ToShortDateString()
		{ return _dateTime.ToShortDateString(); }

		public string YearString(bool shortString)
		{ if ( shortString )
		  { return _dateTime.ToString( "yy", CultureInfo.CurrentCulture); }
		  else
		  { return _dateTime.ToString( "yyyy", CultureInfo.CurrentCulture); }
		}

		public string DayString(bool shortString)
		{ if ( shortString )
		  { return _dateTime.ToString( "dd", CultureInfo.CurrentCulture ); }
		  else
		  { return _dateTime.ToString( "dddd", CultureInfo.CurrentCulture ); }
		}

		public string MonthString(bool shortString)
		{ if ( shortString )
		  { return _dateTime.ToString( "MMM", CultureInfo.CurrentCulture ); }
		  else
		  { return _dateTime.ToString( "MMMMM", CultureInfo.CurrentCulture ); }
		}
	}
}
