using System;
using System.ComponentModel;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class DataRateTests
    {
        [Fact]
        public void ARateReadFromTextIsShownInItsBestUnits()
        {
            // KB counts 1024 bytes: 10 KB/s is 10 × 1024 = 10240 bytes per second.
            Assert.Equal(10240L, (long)(DataRate)"10 KB/s");
            // The "/s" may be left off.
            Assert.Equal("1.5 MB/s", ((DataRate)"1.5 MB").ToString());
            // "Go" is read as gigabytes; ToString picks the largest unit and shows one decimal.
            Assert.Equal("2.0 GB/s", ((DataRate)"2 Go").ToString());
            Assert.Equal("512 Bytes/s", new DataRate(512).ToString());
            Assert.Equal("1.50 MB/s", ((DataRate)"1536 KB/s").ToI18NString(DataRate.RateUnits.MegabytesPerSecond, 2, true).ToString());
            // 1.5 MB is 1536 KB; false drops the unit, and the number may come padded, hence Trim.
            Assert.Equal("1536", ((DataRate)"1.5 MB").ToI18NString(DataRate.RateUnits.KilobytesPerSecond, 0, false).ToString().Trim());
        }

        [Fact]
        public void RatesAddSubtractMultiplyDivideAndCompare()
        {
            DataRate a = DataRate.FromKilobytesBytesPerSecond(3);
            DataRate b = DataRate.FromBytesPerSecond(1024);

            Assert.Equal(DataRate.FromKilobytesBytesPerSecond(4), a + b);
            Assert.Equal(DataRate.FromKilobytesBytesPerSecond(2), a - b);
            // The operators act on bytes per second: 3072 × 1024 here, and 3072 / 1024 = 3 below.
            Assert.Equal(new DataRate(3072L * 1024), a * b);
            Assert.Equal(new DataRate(3), a / b);
            Assert.True(a > b && b < a && a >= b && b <= a && a != b && !(a == b));
            Assert.Equal(2.0, DataRate.FromGigabytesBytesPerSecond(2).GetDataRate(DataRate.RateUnits.GigabytesPerSecond));

            DataRate rounded = new DataRate(1500);
            // 1500 bytes is rounded up to 2 whole KB, so 2 × 1024 = 2048.
            rounded.RoundUpToIntegerUnit(DataRate.RateUnits.KilobytesPerSecond);
            Assert.Equal(2048L, (long)rounded);
        }

        [Fact]
        public void TheTypeConverterReadsTextAndATextWithoutARateIsRefused()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(DataRate));
            Assert.True(converter.CanConvertFrom(typeof(string)));
            Assert.Equal(DataRate.FromMegabytesBytesPerSecond(5), converter.ConvertFrom("5 MB/s"));
            Assert.Equal(new DataRate(512), converter.ConvertFrom(new DataRate(512).ToString()));
            // A number with no unit is taken as bytes per second.
            Assert.Equal(new DataRate(100), (DataRate)"100");

            // Text with no number is refused with HPArgumentOutOfRangeException.
            Assert.Throws<HPArgumentOutOfRangeException>(() => (DataRate)"fast");
        }
    }
}
