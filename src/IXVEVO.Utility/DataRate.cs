/*
 * Holds a data transfer rate as a whole number of bytes per second and converts it to and from
 * kilobyte, megabyte and gigabyte units, using a factor of 1024 per step. Each unit's enum value
 * is also its power of 1024 and its index into the suffix table, so the conversion, rounding,
 * display and parsing code all depend on that order. Text is turned into a rate by the explicit
 * string operator, which the type converter at the end of the file also calls.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Represents a rate of data transfer per seconds.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(DataRateConverter))]
	public struct DataRate : IToI18NString
	{
		public enum RateUnits
		{
			BytesPerSecond = 0,

			KilobytesPerSecond = 1,

			MegabytesPerSecond = 2,

			GigabytesPerSecond = 3
		}


		/// <summary>
		/// The suffix is looked up by the unit's numeric value, so it only works for the four
		/// defined units.
		/// </summary>
		public static I18NString unitSuffix(RateUnits rateUnit)
		{
			return unitSuffixes[(int) rateUnit];
		}

		public DataRate(long DataRate)
		{
			m_DataRate = DataRate;
		}

		public DataRate(double DataRate, RateUnits units)
		{
			// A struct constructor must assign every field before it can call an instance method
			// such as SetDataRate.
			m_DataRate = 0;
			SetDataRate(DataRate, units);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DataRate"/> class.
		/// </summary>
		/// <param name="bytesPerSecond">The bytes per second.</param>
		public static DataRate FromBytesPerSecond(long bytesPerSecond)
		{
			return new DataRate(bytesPerSecond);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DataRate"/> class.
		/// </summary>
		/// <param name="kilobytesPerSecond">The kilobytes per second.</param>
		public static DataRate FromKilobytesBytesPerSecond(double kilobytesPerSecond)
		{
			return new DataRate(kilobytesPerSecond, RateUnits.KilobytesPerSecond);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DataRate"/> class.
		/// </summary>
		/// <param name="megabytesPerSecond">The megabytes per second.</param>
		public static DataRate FromMegabytesBytesPerSecond(double megabytesPerSecond)
		{
			return new DataRate(megabytesPerSecond, RateUnits.MegabytesPerSecond);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DataRate"/> class.
		/// </summary>
		/// <param name="gigabytesPerSecond">The gigabytes per second.</param>
		public static DataRate FromGigabytesBytesPerSecond(double gigabytesPerSecond)
		{
			return new DataRate(gigabytesPerSecond, RateUnits.GigabytesPerSecond);
		}


		public long RawBytesPerSecondDataRate
		{
			get { return m_DataRate; }
			set { m_DataRate = value; }
		}

		public double GetDataRate(RateUnits units)
		{
			double factor = (Math.Pow(ScaleFactor, (int) units));
			return (m_DataRate/factor);
		}

		public void SetDataRate(double DataRate, RateUnits units)
		{
			double factor = (Math.Pow(ScaleFactor, (int) units));
			// The cast to long drops any fraction, so 1.0005 KB/s becomes 1024 and 1.5 KB/s
			// becomes 1536 bytes per second.
			m_DataRate =(long) (DataRate*factor);
		}


		public void RoundUpToIntegerUnit(RateUnits units)
		{
			double factor = (Math.Pow(ScaleFactor, (int) units));
			// Example: 1536 bytes per second rounded to kilobytes gives Ceiling(1.5) = 2, so the
			// stored value becomes 2048.
			double roundedDataRateInUnits = Math.Ceiling(m_DataRate/factor);
			m_DataRate =(long)(roundedDataRateInUnits*factor);
		}


		public RateUnits OptimalDisplayUnits
		{
			get
			{
				int index = 0;
				// Each pass moves to the next larger unit while the value is still 1024 or more,
				// and it stops at gigabytes. Example: 3,000,000 gives 2929.7 KB/s, then 2.86 MB/s,
				// which is below 1024, so megabytes is chosen.
				for (double dataRate = m_DataRate;
				     (Math.Abs(dataRate) >= DataRate.ScaleFactor) && (index < DataRate.unitSuffixes.Length - 1);
				     index++, dataRate = GetDataRate((RateUnits) index)) {}
				return ((RateUnits) index);
			}
		}


		public override string ToString()
		{
			return ToI18NString(OptimalDisplayUnits, 1, true).ToString();
		}


		public I18NString ToI18NString()
		{
			return ToI18NString(OptimalDisplayUnits, 1, true);
		}


		public I18NString ToI18NString(RateUnits units, int decimalDigits, bool appendUnits)
		{
			// Bytes per second are whole numbers, so decimals are never shown for that unit.
			if (units == RateUnits.BytesPerSecond)
			{
				decimalDigits = 0;
			}

			I18NString formattedNumber;

			switch (decimalDigits)
			{
				case 0:
					formattedNumber = (I18NString) "{0:0} {1}";
					break;
				case 1:
					formattedNumber = (I18NString) "{0:0.0} {1}";
					break;
				case 2:
					formattedNumber = (I18NString) "{0:0.00} {1}";
					break;
				case 3:
					formattedNumber = (I18NString) "{0:0.000} {1}";
					break;
				case 4:
					formattedNumber = (I18NString) "{0:0.0000} {1}";
					break;
				// Five or more digits, and also any negative count, fall through to five decimal
				// places.
				default:
					formattedNumber = (I18NString) "{0:0.00000} {1}";
					break;
			}
			// When appendUnits is false the empty string still fills the {1} slot, so the number
			// is followed by a trailing space.
			return I18NString.Format(formattedNumber, GetDataRate(units), (appendUnits ? unitSuffixes[(int) units] : I18NString.Empty));
		}


		public override int GetHashCode()
		{
			return m_DataRate.GetHashCode();
		}


		public override bool Equals(object obj)
		{
			if (obj is DataRate)
			{
				return (this == (DataRate) obj);
			}
			else
			{
				// A DataRate is only ever compared by its byte count; any other type falls back to
				// the base value-type comparison.
				return base.Equals(obj);
			}
		}


		static public implicit operator long(DataRate a)
		{
			return a.m_DataRate;
		}


		static public implicit operator DataRate(int a)
		{
			return new DataRate(a);
		}


		static public implicit operator DataRate(long a)
		{
			return new DataRate(a);
		}


		static public explicit operator DataRate(string value)
		{
			RateUnits units = RateUnits.BytesPerSecond;
			// Every branch sets units whether or not its suffix is found, so the units that stand
			// belong to the first suffix that matched. "KB" is tried before "Bytes", so "5 KB/s"
			// parses as 5 kilobytes per second, which is 5120 bytes.
			int index = value.IndexOf("KB", StringComparison.InvariantCultureIgnoreCase);
			units = RateUnits.KilobytesPerSecond;
			if (index < 0)
			{
				index = value.IndexOf("MB", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.MegabytesPerSecond;
			}
			if (index < 0)
			{
				index = value.IndexOf("GB", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.GigabytesPerSecond;
			}
			if (index < 0)
			{
				index = value.IndexOf("Ko", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.KilobytesPerSecond;
			}
			if (index < 0)
			{
				index = value.IndexOf("Mo", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.MegabytesPerSecond;
			}
			if (index < 0)
			{
				index = value.IndexOf("Go", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.GigabytesPerSecond;
			}
			if (index < 0)
			{
				index = value.IndexOf("Bytes", StringComparison.InvariantCultureIgnoreCase);
				units = RateUnits.BytesPerSecond;
			}
			double number;
			// A bare number keeps the BytesPerSecond units from the last branch above, and the
			// index is set to the end so the whole text is parsed.
			if (index < 0 && Double.TryParse(value, out number))
			{
				// a bare number is in bytes per second
				index = value.Length;
			}
			if (index < 0)
			{
				throw new HPArgumentOutOfRangeException(string.Format("The given DataRate is invalid: '{0}'", value));
			}
			// Only the text before the suffix is parsed. Example: "2.5 MB/s" gives "2.5", which
			// becomes 2,621,440 bytes per second.
			double val = Double.Parse(value.Substring(0, index).Trim());
			return new DataRate(val, units);
		}


		static public DataRate operator +(DataRate a, DataRate b)
		{
			return new DataRate(a.m_DataRate + b.m_DataRate);
		}


		static public DataRate operator -(DataRate a, DataRate b)
		{
			return new DataRate(a.m_DataRate - b.m_DataRate);
		}


		static public DataRate operator *(DataRate a, DataRate b)
		{
			return new DataRate(a.m_DataRate*b.m_DataRate);
		}


		static public DataRate operator /(DataRate a, DataRate b)
		{
			// The division is done in floating point and then truncated, so 10 divided by 4 gives
			// 2.
			return new DataRate((long) (((double) a.m_DataRate)/b.m_DataRate));
		}


		static public bool operator ==(DataRate a, DataRate b)
		{
			return (a.m_DataRate == b.m_DataRate);
		}


		static public bool operator !=(DataRate a, DataRate b)
		{
			return (a.m_DataRate != b.m_DataRate);
		}


		static public bool operator <(DataRate a, DataRate b)
		{
			return (a.m_DataRate < b.m_DataRate);
		}


		static public bool operator <=(DataRate a, DataRate b)
		{
			return (a.m_DataRate <= b.m_DataRate);
		}


		static public bool operator >(DataRate a, DataRate b)
		{
			return (a.m_DataRate > b.m_DataRate);
		}


		static public bool operator >=(DataRate a, DataRate b)
		{
			return (a.m_DataRate >= b.m_DataRate);
		}

		private long m_DataRate;

		private const double ScaleFactor = 1024;

		private static I18NString[] unitSuffixes = {
			(I18NString) "Bytes/s",
			(I18NString) "KB/s",
			(I18NString) "MB/s",
			(I18NString) "GB/s"
		};
	}


	/// <summary>
	/// Lets code that works through a TypeConverter build a DataRate from text, using the same
	/// parsing as the explicit string operator.
	/// </summary>
	class DataRateConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				return (DataRate)(string)value;
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}
	}
}
