/*
 * Describes a daily window that opens at Time, stays open for Duration and fires every
 * SkippedHours + 1 hours inside it, with cycles counted from StartingDate. NextOccurrence hands
 * the current instant to FindNextValidHour. That method picks the window in force, which is
 * today's, or yesterday's if it is still open. It steps through that window by the period until it
 * reaches the instant, and falls back to the next day's opening once the window is over.
 * ToI18NString, Equals, ToXml and FromXmlImpl all work off the same four fields.
 */
using System;
using System.Xml;

namespace IXVEVO.Utility
{
    [Serializable]
    public class HourlySchedule : Schedule
    {
        #region Members
        private DateTime m_StartingDate;    // unambiguous start of the cycles of the schedule
        private DateTime m_Time;            // the time at which the schedule occurs
        private TimeSpan m_Duration;        // # of hours schedule should be active each day
        private int m_SkippedHours;         // defines the number of hours to skip between schedule occurrences
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to an eight-hour window that opens at the current time of day, starts today and
        /// fires every hour.
        /// </summary>
        public HourlySchedule()
        {
            m_StartingDate = DateTime.Now.Date;
            m_Time = DateTime.Now;
            m_Duration = TimeSpan.FromHours(8);
            m_SkippedHours = 0;
        }
        #endregion

        #region Properties
        public DateTime StartingDate { get { return m_StartingDate; } set { m_StartingDate = value; } }
        public DateTime Time { get { return m_Time; } set { m_Time = value; } }
        public TimeSpan Duration { get { return m_Duration; } set { m_Duration = value; } }
        public int SkippedHours { get { return m_SkippedHours; } set { m_SkippedHours = value; } }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Worked case with Time 09:00, Duration 8h and SkippedHours 1 (every two hours). For start
        /// 12:30 the loop visits 11:00, then 13:00, and returns 13:00. For start 17:30, past the
        /// 17:00 close, the result is 09:00 the next day. For start 07:00 it is 09:00 the same day.
        /// </summary>
        private DateTime FindNextValidHour(DateTime start)
        {
            if (start < m_StartingDate)
            {
                start = m_StartingDate;
            }

	        // The opening of the window on start's date, with Time's hour, minute and second and
	        // no milliseconds.
	        DateTime currentDayStart = new DateTime(start.Year, start.Month, start.Day, m_Time.Hour, m_Time.Minute, m_Time.Second);

            // a window that started the day before may still be open
            if (start < currentDayStart && start <= currentDayStart.AddDays(-1) + m_Duration && currentDayStart.AddDays(-1) >= m_StartingDate)
            {
                // Only taken when yesterday's window opened on or after StartingDate, so the
                // search does not reach back before the first cycle. For example, Time 22:00,
                // Duration 4h and start 01:00 select yesterday's 22:00 window.
                currentDayStart = currentDayStart.AddDays(-1);
            }
	        DateTime currentDayEnd = currentDayStart + m_Duration;

	        DateTime next;

	        if (start < currentDayStart)
	        {
		        next = currentDayStart;
	        }
	        else if (start > (currentDayStart + m_Duration))
            {
                next = currentDayStart.AddDays(1);
	        }
            else
            {
                // this set the next to whatever currentDayStart is set to.
                    next = currentDayStart;

                    // This tests are time is between the current day start time and the end of the schedule					
                do
                {                    
                    // Each pass moves one period from the previous candidate, so the first
                    // candidate is one period after the opening. The loop stops at the first
                    // candidate at or after start.
                    next = next.AddHours(m_SkippedHours + 1);
                    // checks if we have reached the schedule ending time or, in a window of a day or less,
                    // if we have passed midnight of the current day.
                    if (next > currentDayEnd ||
               (m_Duration <= TimeSpan.FromDays(1) && next.Day != currentDayStart.Day))
                    {
                        // With Time 22:00, Duration 4h and hourly steps, the step to 00:00 falls
                        // on another day of the month than the opening. The result therefore jumps
                        // to the next 22:00 opening, even though the window has not closed yet.
                        next = currentDayStart.AddDays(1);
                        break;
                    }
                } while (next < start);
	        }
            return next;
        }
        #endregion

        #region Schedule Overrides

        public override I18NString ToI18NString()
        {
            // based on the duraction of each schedule it could be formated in two different ways.
            I18NString retVal = I18NString.Empty;
            // {2} is the closing time of day, Time plus Duration; for example, 09:00 plus 8h gives
            // 17:00. For windows longer than a day, only the opening time is shown.
            if (m_Duration <= TimeSpan.FromDays(1))
            {
                I18NString format = "Every {0} hour(s) between {1} and {2}";
                retVal = I18NString.Format(format, (m_SkippedHours + 1), m_Time.ToString("t"), m_Time.Add(m_Duration).ToString("t"));
            }
            else
            {
                I18NString format = "Every {0} hour(s) starting at {1}";
                retVal = I18NString.Format(format, (m_SkippedHours + 1), m_Time.ToString("t"));
            }
            return retVal;
        }

        public override DateTime NextOccurrence
        {
            get
            {
                // For a non-negative Duration, each branch of FindNextValidHour yields a time at
                // or after its argument, so the current instant is passed straight in with no
                // retry loop.
                return FindNextValidHour(DateTime.Now);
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

            // Equal when duration, step, StartingDate and time of day all match. An aggregate of
            // exactly one schedule defers to that schedule, and anything else gives false.
            if (other is HourlySchedule)
            {
                HourlySchedule that = (HourlySchedule)other;
                retVal = (this.m_Duration == that.m_Duration
                    && this.m_SkippedHours == that.m_SkippedHours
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
                entry = containerDoc.CreateElement("HourlySchedule");
            }
            else
            {
                entry = containerDoc.CreateElement(entryName);
                entry.SetAttribute("Type", "HourlySchedule");
            }

            entry.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
            entry.SetAttribute("Time", m_Time.ToBinary().ToString());
            // Duration is written as raw ticks, which FromXmlImpl turns back with
            // TimeSpan.FromTicks.
            entry.SetAttribute("Duration", m_Duration.Ticks.ToString());
            entry.SetAttribute("SkippedHours", m_SkippedHours.ToString());

            return entry;
        }

        internal static HourlySchedule FromXmlImpl(XmlElement element)
        {
            // Missing attributes keep the parameterless constructor's defaults, and unknown ones
            // such as Type are skipped.
            HourlySchedule retVal = new HourlySchedule();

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
                else if (string.Equals(attrib.Name, "Duration", StringComparison.Ordinal))
                {
                    retVal.m_Duration = TimeSpan.FromTicks(long.Parse(attrib.Value));
                }
                else if (string.Equals(attrib.Name, "SkippedHours", StringComparison.Ordinal))
                {
                    retVal.m_SkippedHours = int.Parse(attrib.Value);
                }
            }

            return retVal;
        }
        #endregion
    }
}
