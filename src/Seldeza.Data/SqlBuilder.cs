/*
 * Builds SQL WHERE fragments as plain strings for several database dialects. The static
 * DatabaseType is shared by every caller and must be set before GetSql4BitwiseCompare is called,
 * since that method dispatches on it to one dialect builder. Each builder walks the mask bit by
 * bit, emits one bit test per set bit, joins the tests with " and " and wraps them in one pair of
 * parentheses. AddFilterZeitraum does not depend on the dialect and returns a fragment starting
 * with " and ", for appending to an existing condition.
 */
namespace Seldeza.Data
{
	public static class SqlBuilder
	{
		/// <summary>
		/// Process-wide setting read by GetSql4BitwiseCompare; changing it affects all later calls.
		/// </summary>
		private static DatabaseType m_databaseType;

		public static DatabaseType DatabaseType
		{ set { m_databaseType = value; }
		  get { return m_databaseType; }
		}

		/// <summary>
		/// Keeps rows whose adat..edat period touches von..bis, with 0 standing for an open bound:
		/// edat=0 means the period has no end and bis=0 means there is no upper limit. The column
		/// prefix is characters 1-2 of table, so "tsi" gives the columns siadat and siedat; table
		/// needs at least three characters or Substring throws. Example: von=100 and bis=200 keep a
		/// row with adat=150 and edat=0, and drop a row with edat=90.
		/// </summary>
		public static string AddFilterZeitraum( string table, int von, int bis )
		{ return string.Format (
		    " and  (({0}edat=0 and 0={1})  or (({0}adat<={2} or 0={2}) and ({0}edat=0 or {0}edat>={1})))",
			table.Substring(1,2), von, bis ); }

		/// <summary>
		/// Returns "" for a DatabaseType value not listed here. Example on MsSql with lMask=5 and
		/// bIsSet=true: "((((f / 1) % 2) = 1) and (((f / 4) % 2) = 1))", which requires bits 0 and
		/// 2 of f to be set; with bIsSet=false every listed bit must be clear.
		/// </summary>
		public static string GetSql4BitwiseCompare( string strField, int lMask, bool bIsSet  )
        { switch (DatabaseType)
		  { case Seldeza.Data.DatabaseType.Access     : return GetSql4BitwiseCompareAccess(strField, lMask, bIsSet);
			case Seldeza.Data.DatabaseType.MsSql      : return GetSql4BitwiseCompareSqlServer(strField, lMask, bIsSet);
			case Seldeza.Data.DatabaseType.Oracle     : return GetSql4BitwiseCompareOracle(strField, lMask, bIsSet);
			case Seldeza.Data.DatabaseType.MySql      : return GetSql4BitwiseCompareMySql(strField, lMask, bIsSet);
			case Seldeza.Data.DatabaseType.Informix   : return GetSql4BitwiseCompareInformix(strField, lMask, bIsSet);
		  }
		  return "";
        }

		/// <summary>
		/// Access form: "\" is Access integer division and mod takes the remainder, so (f \ 2^k)
		/// mod 2 isolates bit k. An lMask of 0 yields "()".
		/// </summary>
		private static string GetSql4BitwiseCompareAccess( string strField, int lMask, bool bIsSet  )
        { string strSql;
          int nStellenwert  = 1;
          bool bIsFirstBit = true;
          int nIsSetValue;

          if ( true == bIsSet )
            nIsSetValue = 1;
          else
            nIsSetValue = 0;

          strSql = "(";
          // The mask shifts right by one on each pass while nStellenwert doubles, which keeps them
          // aligned: bit k of the mask is tested with divisor 2^k. The loop ends once the last set
          // bit of a non-negative mask has been shifted out.
          while (lMask != 0)
          { if ((lMask & 1) == 1)
            { string strTerm;
              strTerm = string.Format( "((({0} \\ {1}) mod 2) = {2})", strField, nStellenwert, nIsSetValue);
              // Only terms after the first get the " and " separator.
              if ( false == bIsFirstBit )
                strSql += " and ";
              else
                bIsFirstBit = false;
              strSql += strTerm;
            }
            nStellenwert <<= 1;
            lMask        >>= 1;
          }
          strSql += ")";
          return strSql;
        }

		/// <summary>
		/// Oracle form: floor drops the fraction of the division before mod 2 takes the bit.
		/// </summary>
		private static string GetSql4BitwiseCompareOracle( string strField, int lMask, bool bIsSet  )
        { string strSql;
          int nStellenwert  = 1;
          bool bIsFirstBit = true;
          int nIsSetValue;

          if ( true == bIsSet )
            nIsSetValue = 1;
          else
            nIsSetValue = 0;

          strSql = "(";
          while (lMask != 0)
          { if ((lMask & 1) == 1)
            { string strTerm;
              strTerm = string.Format( "(mod(floor({0} / {1}), 2) = {2})", strField, nStellenwert, nIsSetValue);
              if ( false == bIsFirstBit )
                strSql += " and ";
              else
                bIsFirstBit = false;
              strSql += strTerm;
            }
            nStellenwert <<= 1;
            lMask        >>= 1;
          }
          strSql += ")";
          return strSql;
        }

		/// <summary>
		/// SQL Server form: / on integer columns truncates, and % gives the remainder.
		/// </summary>
		private static string GetSql4BitwiseCompareSqlServer( string strField, int lMask, bool bIsSet  )
        { string strSql;
          int nStellenwert  = 1;
          bool bIsFirstBit = true;
          int nIsSetValue;

          if ( true == bIsSet )
            nIsSetValue = 1;
          else
            nIsSetValue = 0;

          strSql = "(";
          while (lMask != 0)
          { if ((lMask & 1) == 1)
            { string strTerm;
              strTerm = string.Format( "((({0} / {1}) % 2) = {2})", strField, nStellenwert, nIsSetValue);
              if ( false == bIsFirstBit )
                strSql += " and ";
              else
                bIsFirstBit = false;
              strSql += strTerm;
            }
            nStellenwert <<= 1;
            lMask        >>= 1;
          }
          strSql += ")";
          return strSql;
        }


		/// <summary>
		/// MySQL form: truncate(x, 0) drops the fraction before mod 2 takes the bit.
		/// </summary>
		private static string GetSql4BitwiseCompareMySql( string strField, int lMask, bool bIsSet  )
        { string strSql;
          int nStellenwert  = 1;
          bool bIsFirstBit = true;
          int nIsSetValue;

          if ( true == bIsSet )
            nIsSetValue = 1;
          else
            nIsSetValue = 0;

          strSql = "(";
          while (lMask != 0)
          { if ((lMask & 1) == 1)
            { string strTerm;
              strTerm = string.Format( "(mod(truncate({0} / {1}, 0), 2) = {2})", strField, nStellenwert, nIsSetValue);
              if ( false == bIsFirstBit )
                strSql += " and ";
              else
                bIsFirstBit = false;
              strSql += strTerm;
            }
            nStellenwert <<= 1;
            lMask        >>= 1;
          }
          strSql += ")";
          return strSql;
        }

		/// <summary>
		/// Informix form compares the extracted bit with 1 using "=" or "&lt;&gt;" instead of
		/// comparing it with a 0/1 value; the resulting condition is the same.
		/// </summary>
		private static string GetSql4BitwiseCompareInformix( string strField, int lMask, bool bIsSet  )
        { string strSql;
          int nStellenwert  = 1;
          bool bIsFirstBit = true;
          string sIsValue;

          if ( true == bIsSet )
            sIsValue = "=";
          else
            sIsValue = "<>";

          strSql = "(";
          while (lMask != 0)
          { if ((lMask & 1) == 1)
            { string strTerm;
              strTerm = string.Format( "(mod(trunc({0} / {1}), 2) {2} 1)", strField, nStellenwert, sIsValue);
              if ( false == bIsFirstBit )
                strSql += " and ";
              else
                bIsFirstBit = false;
              strSql += strTerm;
            }
            nStellenwert <<= 1;
            lMask        >>= 1;
          }
          strSql += ")";
          return strSql;
        }
	}
}
