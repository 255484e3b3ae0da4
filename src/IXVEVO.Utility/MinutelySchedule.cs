/*
 * Describes a daily window that opens at Time, lasts Duration and fires every SkippedMinutes + 1
 * minutes on Time's second, with cycles counted from StartingDate. FindNextValidMinute chooses the
 * open window, which is today's, or yesterday's when it has not closed yet. It then rounds the
 * given instant up to the next period boundary by arithmetic rather than by stepping. That
 * rounding keeps the current minute when it sits on a boundary, even if its second has passed, so
 * NextOccurrence calls it again from one minute later until the candidate is no earlier than now.
 * Display text, equality and the XML round trip use the same four fields.
 */
using System;
using System.Xml;

namespace IXVEVO.Utility
{
    [Serializable]
    public class MinutelySchedule : Schedule
    {
        #region Members
        private DateTime m_StartingDate;    // unambiguous start of the cycles of the schedule
        private DateTime m_Time;            // the time at which the schedule occurs
        private TimeSpan m_Duration;        // defines how long the schedule should be active each day
        private int m_SkippedMinutes;       // defines the number of minutes to skip between schedule occurrences
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to an eight-hour window that opens at the current time of day, starts today and
        /// fires every 15 minutes.
        /// </summary>
        public MinutelySchedule()
        {
            m_StartingDate = DateTime.Now.Date;
            m_Time = DateTime.Now;
            m_Duration = TimeSpan.FromHours(8);
            m_SkippedMinutes = 14;
        }
        #endregion

        #region Properties
        public DateTime StartingDate { get { return m_StartingDate; } set { m_StartingDate = value; } }
        public DateTime Time { get { return m_Time; } set { m_Time = value; } }
        public TimeSpan Duration { get { return m_Duration; } set { m_Duration = value; } }
        public int SkippedMinutes { get { return m_SkippedMinutes; } set { m_SkippedMinutes = value; } }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Before the window it returns the window's opening, and after the window it returns the
        /// next day's opening. Inside the window it returns the next minute boundary, placed on the
        /// schedule's second.
        /// </summary>
        private DateTime FindNextValidMinute(DateTime start)
        {
            if (start < m_StartingDate)
            {
                start = m_StartingDate;
            }

            // The opening of the window on start's date, with seconds taken from Time and no
            // milliseconds.
            DateTime currentDayStart = new DateTime(start.Year, start.Month, start.Day, m_Time.Hour, m_Time.Minute, m_Time.Second);

            // a window that started the day before may still be open
            if (start < currentDayStart && start <= currentDayStart.AddDays(-1) + m_Duration && currentDayStart.AddDays(-1) >= m_StartingDate)
            {
                // Taken only when start lies within yesterday's window and that window is not
                // before StartingDate. For example, Time 23:00, Duration 2h and start 00:30 use
                // yesterday's 23:00 opening.
                currentDayStart = currentDayStart.AddDays(-1);
            }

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
                // Because start's seconds are replaced by Time's, the span counts minutes from a
                // matching second, and the integer cast below drops any leftover milliseconds.
                TimeSpan elapsedTime = start.AddSeconds(m_Time.Second - start.Second).Subtract(currentDayStart); // whole minutes on the schedule's second

                int periodsElapsed = (int)elapsedTime.TotalMinutes;
                int periodSize = m_SkippedMinutes + 1;

                int periodProgress = periodsElapsed % periodSize;
                
                // This candidate sits on start's own minute and is kept as is when progress is 0,
                // so it can be up to a minute earlier than start.
                next = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, m_Time.Second);

                // Example with opening 08:00:00, SkippedMinutes 14 and start 08:37:20. The shifted
                // start is 08:37:00 and 37 minutes have elapsed. Progress is 37 % 15 = 7, so 8
                // minutes are added to reach 08:45:00.
                if (periodProgress > 0)
                {
                    next = next.AddMinutes(periodSize - periodProgress);                
                    // A boundary after the window's close moves to the next day's opening, while a
                    // boundary exactly at the close is still returned.
                    if ( next > (currentDayStart + m_Duration))
                    {
                        next = currentDayStart.AddDays(1); 
                    }                                
                }
            }

            return next;
        }
        #endregion

        #region Schedule Overrides

        public override I18NString ToI18NString()
        {
            // based on the duraction of each schedule it could be formated in two different ways.
            I18NString retVal = I18NString.Empty;
            // {2} is the closing time of day, Time plus Duration; past a full day only the opening
            // is shown.
            if (m_Duration <= TimeSpan.FromDays(1))
            {
                I18NString format = "Every {0} minute(s) between {1} and {2}";
                retVal = I18NString.Format(format, (m_SkippedMinutes + 1), m_Time.ToString("t"), m_Time.Add(m_Duration).ToString("t"));
            }
            else
            {
                I18NString format = "Every {0} minute(s) starting at {1}";
                retVal = I18NString.Format(format, (m_SkippedMinutes + 1), m_Time.ToString("t"));
            }

            return retVal;
        }

        public override DateTime NextOccurrence
        {
            get
            {
                DateTime now = DateTime.Now;
                DateTime current = this.FindNextValidMinute(now);

                DateTime nextOccurrence;
                // Example with Time's second 0 and a 15-minute step from 08:00, at now 08:45:30.
                // The first candidate is 08:45:00, which is past, so the search restarts from
                // 08:46:30: 46 % 15 = 1, so 14 minutes are added, giving 09:00:00.
                do
                {
                    nextOccurrence = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, m_Time.Second);
                    current = this.FindNextValidMinute(current.AddMinutes(1));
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

            // Equal when duration, step, StartingDate and time of day all match. An aggregate of
            // exactly one schedule defers to that schedule.
            if (other is MinutelySchedule)
            {
                MinutelySchedule that = (MinutelySchedule)other;
                retVal = (this.m_Duration == that.m_Duration
                    && this.m_SkippedMinutes == that.m_SkippedMinutes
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
                entry = containerDoc.CreateElement("MinutelySchedule");
            }
            else
            {
                entry = containerDoc.CreateElement(entryName);
                entry.SetAttribute("Type", "MinutelySchedule");
            }
            entry.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
            entry.SetAttribute("Time", m_Time.ToBinary().ToString());
            // Duration is written as raw ticks, which FromXmlImpl reads back with
            // TimeSpan.FromTicks.
            entry.SetAttribute("Duration", m_Duration.Ticks.ToString());
            entry.SetAttribute("SkippedMinutes", m_SkippedMinutes.ToString());

            return entry;
        }

        internal static MinutelySchedule FromXmlImpl(XmlElement element)
        {
            // Missing attributes keep the defaults of the parameterless constructor, and unknown
            // ones such as Type are skipped.
            MinutelySchedule retVal = new MinutelySchedule();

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
                else if (string.Equals(attrib.Name, "SkippedMinutes", StringComparison.Ordinal))
                {
                    retVal.m_SkippedMinutes = int.Parse(attrib.Value);
                }
            }

            return retVal;
        }
        #endregion
    }
}
