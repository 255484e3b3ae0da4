/*
 * Describes a schedule that fires once a day at a fixed time of day, every SkippedDays + 1 days
 * counted from StartingDate. NextOccurrence asks FindNextValidDay for the first cycle day at or
 * after now and puts Time's hour, minute and second on it. It keeps stepping to later cycle days
 * until the result is not in the past. The same three fields drive the display text, equality and
 * the XML round trip, where FromXmlImpl reads back onto a default instance the attributes that
 * ToXml writes.
 */
using System;
using System.Xml;

namespace IXVEVO.Utility
{
    [Serializable]
    public class DailySchedule : Schedule
    {
        #region Members
        private DateTime m_StartingDate;    // unambiguous start of the cycles of the schedule
        private DateTime m_Time;            // the time at which the schedule occurs
        private int m_SkippedDays;          // defines the number of days to skip between schedule occurrances
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to a cycle that starts at today's midnight and fires every day at the current
        /// time of day.
        /// </summary>
        public DailySchedule()
        {
            m_StartingDate = DateTime.Now.Date;
            m_Time = DateTime.Now;
            m_SkippedDays = 0;
        }

        public DailySchedule(DateTime startingDate, DateTime time, int skippedDays)
        {
            m_StartingDate = startingDate;
            m_Time = time;
            m_SkippedDays = skippedDays;
        }
        #endregion

        #region Properties
        public DateTime StartingDate { get { return m_StartingDate; } set { m_StartingDate = value; } }
        public DateTime Time { get { return m_Time; } set { m_Time = value; } }
        public int SkippedDays { get { return m_SkippedDays; } set { m_SkippedDays = value; } }
        #endregion

        #region Schedule Overrides
        public override I18NString ToI18NString()
        {
            I18NString format = "Every {0} day(s) at {1}";
            return I18NString.Format(format, (m_SkippedDays + 1), m_Time.ToString("t"));
        }

        public override DateTime NextOccurrence
        {
            get
            {
                // Read once, so the first valid day and the loop's stopping test both refer to the
                // same instant.
                DateTime now = DateTime.Now;
                DateTime current = this.FindNextValidDay(now);

                DateTime nextOccurrence;
                // The first valid day may be today with its time already past. With Time 09:00, a
                // one-day period and now 10:00, the first candidate is today 09:00 and the second
                // is tomorrow 09:00, which ends the loop.
                do
                {
                    nextOccurrence = new DateTime(current.Year, current.Month, current.Day, m_Time.Hour, m_Time.Minute, m_Time.Second);
                    current = this.FindNextValidDay(current.AddDays(1));
                }
                while (nextOccurrence < now);

                return nextOccurrence;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return false;
            }
        }

        public override bool Equals(Schedule other)
        {
            bool retVal = false;

            // An aggregate holding exactly one schedule is equal when that schedule is; any other
            // type, or null, gives false.
            if (other is DailySchedule)
            {
                DailySchedule that = (DailySchedule)other;
                retVal = (this.m_SkippedDays == that.m_SkippedDays
                    && this.m_StartingDate == that.m_StartingDate
                    && SameTimeOfDay(this.m_Time, that.m_Time));
            }
            else if (other is AggregateSchedule)
            {
                AggregateSchedule that = (AggregateSchedule)other;
                if (that.Schedules.Count == 1)
                    retVal = this.Equals(that.Schedules[0]);
            }

            return retVal;
        }

        public override XmlElement ToXml(XmlDocument containerDoc, string entryName)
        {
            XmlElement entry;

            if (string.IsNullOrEmpty(entryName))
            {
                entry = containerDoc.CreateElement("DailySchedule");
            }
            else
            {
                entry = containerDoc.CreateElement(entryName);
                entry.SetAttribute("Type", "DailySchedule");
            }
            // Dates are stored as the decimal text of DateTime.ToBinary, which keeps the DateTime
            // kind along with the ticks.
            entry.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
            entry.SetAttribute("Time", m_Time.ToBinary().ToString());
            entry.SetAttribute("SkippedDays", m_SkippedDays.ToString());

            return entry;
        }

        internal static DailySchedule FromXmlImpl(XmlElement element)
        {
            // Starting from a default instance means any missing attribute keeps the constructor's
            // value. Unrecognised attributes such as Type are ignored, and a non-numeric value
            // makes Parse throw.
            DailySchedule retVal = new DailySchedule();

            foreach (XmlAttribute attrib in element.Attributes)
            {
                if (string.Equals(attrib.Name, "StartingDate", StringComparison.Ordinal))
                {
                    retVal.m_StartingDate = DateTime.FromBinary(long.Parse(attrib.Value));
                }
                else if (string.Equals(attrib.Name, "Time", StringComparison.Ordinal))
                {
                    retVal.m_Time = DateTime.FromBinary(long.Parse(attrib.Value));
                }
                else if (string.Equals(attrib.Name, "SkippedDays", StringComparison.Ordinal))
                {
                    retVal.m_SkippedDays = int.Parse(attrib.Value);
                }
            }

            return retVal;
        }

        #region Private Methods
        /// <summary>
        /// Returns start when its date is a whole number of periods after StartingDate; otherwise
        /// it moves start forward to the next such date, keeping start's time of day. With
        /// SkippedDays 2 (period 3) and start 4 days after StartingDate, progress is 4 % 3 = 1, so
        /// 2 days are added, landing 6 days after.
        /// </summary>
        private DateTime FindNextValidDay(DateTime start)
        {
            // Earlier instants are clamped so the cycle cannot begin before StartingDate.
            if (start < m_StartingDate)
            {
                start = m_StartingDate;
            }
            TimeSpan elapsedTime = start.Date.Subtract(m_StartingDate);

            int periodsElapsed = elapsedTime.Days;
            int periodSize = m_SkippedDays + 1;
            
            int periodProgress = periodsElapsed % periodSize;

            if (periodProgress == 0)
            {
                return start;
            }

            return start.AddDays(periodSize - periodProgress);
        }
        #endregion
        #endregion
    }
}
