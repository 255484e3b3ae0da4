using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Represents an amount of storage in bytes.
	/// </summary>
	[Serializable]
	public struct Capacity
	{
		public enum StorageUnits
		{
			Bytes = 0,

			Kilobytes = 1,

			Megabytes = 2,

			Gigabytes = 3,

			Terabytes = 4
		}


		/// <summary>
		/// Negative byte counts are stored as given; no range is checked.
		/// </summary>
		public Capacity(long bytes)
		{
			m_Bytes = bytes;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Capacity"/> class.
		/// </summary>
		/// <param name="kilobytes">The kilobytes.</param>
		public static Capacity FromKilobytes(double kilobytes)
		{
			// The cast to long truncates toward zero, so 1.5 gives 1536 bytes and 0.0009 gives 0.
			return new Capacity((long) (kilobytes*ScaleFactor));
		}


		public I18NString ToI18NString(StorageUnits units, int decimalDigits, bool appendUnits)
		{
			// Bytes are always shown as whole numbers, whatever decimalDigits asks for.
			if (units == StorageUnits.Bytes)
			{
				decimalDigits = 0;
			}

			// With 2 digits the format is "{0:0.00} {1}", so 1536 bytes in Kilobytes reads "1.50
			// KB". Without units the text ends in a space, which callers trim.
			I18NString formattedNumber = (I18NString) ("{0:0" + (decimalDigits > 0 ? "." + new string('0', decimalDigits) : string.Empty) + "} {1}");
			double value = m_Bytes/Math.Pow(ScaleFactor, (int) units);
			return I18NString.Format(formattedNumber, value, (appendUnits ? unitSuffixes[(int) units] : I18NString.Empty));
		}


		static public explicit operator Capacity(string value)
		{
			// Units are tried from KB to TB, the English then the French abbreviation, and the
			// first found sets the scale: "1.5 MB" gives 1.5 × 1024² = 1572864 bytes. Only text
			// with none of them falls back to a whole-number "Bytes" value; anything else throws.
			string[][] unitNames = { new string[] { "KB", "Ko" }, new string[] { "MB", "Mo" }, new string[] { "GB", "Go" }, new string[] { "TB", "To" } };
			for (int units = 0; units < unitNames.Length; units++)
			{
				foreach (string unitName in unitNames[units])
				{
					int index = value.IndexOf(unitName, StringComparison.InvariantCultureIgnoreCase);
					if (index >= 0)
					{
						double val = Double.Parse(value.Substring(0, index).Trim());
						return new Capacity((long) (val*Math.Pow(ScaleFactor, units + 1)));
					}
				}
			}
			int bytesIndex = value.IndexOf("Bytes", StringComparison.InvariantCultureIgnoreCase);
			if (bytesIndex >= 0)
			{
				return new Capacity(long.Parse(value.Substring(0, bytesIndex).Trim()));
			}
			throw new HPArgumentOutOfRangeException(string.Format("The given Capacity is invalid: '{0}'", value));
		}


		static public bool operator <(Capacity a, Capacity b)
		{
			return (a.m_Bytes < b.m_Bytes);
		}


		static public bool operator >(Capacity a, Capacity b)
		{
			return (a.m_Bytes > b.m_Bytes);
		}

		private long m_Bytes;

		private const double ScaleFactor = 1024;

		private static I18NString[] unitSuffixes = {
			(I18NString) "Bytes",
			(I18NString) "KB",
			(I18NString) "MB",
			(I18NString) "GB",
			(I18NString) "TB"
		};
	}
}
