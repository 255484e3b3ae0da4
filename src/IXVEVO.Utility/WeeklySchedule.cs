/*
 * Describes a schedule that fires at Time on selected weekdays, in every week numbered a multiple
 * of SkippedWeeks + 1 from StartingDate. The seven flags are indexed Sunday first, matching the
 * numeric DayOfWeek values, so NextOccurrence can test a date's weekday directly. NextOccurrence
 * walks forward day by day through FindNextValidDay, which skips weeks that are off the cycle,
 * until it finds a selected weekday whose time is not past. With no day selected, it returns
 * DateTime.MaxValue instead. ToXml and FromXmlImpl carry the flags as a seven-character string of
 * 1s and 0s.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace IXVEVO.Utility
{
    [Serializable]
    public class WeeklySchedule : Schedule
    {
        #region Members
        private DateTime m_StartingDate;
        private DateTime m_Time;
        private int m_SkippedWeeks;

        /// <summary>
        /// Seven flags: index 0 is Sunday and index 6 is Saturday, the order of DayOfWeek's values.
        /// </summary>
        private bool[] m_DaysOfTheWeek;
        #endregion

        #region Constructors
        public WeeklySchedule()
        {
            // Starts the cycle on the Sunday of the current week, which is today minus its
            // DayOfWeek value.
            m_StartingDate = DateTime.Now.Date.AddDays(-(int)(DateTime.Now.DayOfWeek));
            m_Time = DateTime.Now;
            m_SkippedWeeks = 0;
            // All flags start false, so a new schedule reports IsEmpty until a day is set.
            m_DaysOfTheWeek = new bool[7];
        }
        #endregion

        #region Properties
        public DateTime StartingDate { get { return m_StartingDate; } set { m_StartingDate = value; } }
        public DateTime Time { get { return m_Time; } set { m_Time = value; } }
        public int SkippedWeeks { get { return m_SkippedWeeks; } set { m_SkippedWeeks = value; } }
        public bool OnSunday { get { return m_DaysOfTheWeek[0]; } set { m_DaysOfTheWeek[0] = value; } }
        public bool OnMonday { get { return m_DaysOfTheWeek[1]; } set { m_DaysOfTheWeek[1] = value; } }
        public bool OnTuesday { get { return m_DaysOfTheWeek[2]; } set { m_DaysOfTheWeek[2] = value; } }
        public bool OnWednesday { get { return m_DaysOfTheWeek[3]; } set { m_DaysOfTheWeek[3] = value; } }
        public bool OnThursday { get { return m_DaysOfTheWeek[4]; } set { m_DaysOfTheWeek[4] = value; } }
        public bool OnFriday { get { return m_DaysOfTheWeek[5]; } set { m_DaysOfTheWeek[5] = value; } }
        public bool OnSaturday { get { return m_DaysOfTheWeek[6]; } set { m_DaysOfTheWeek[6] = value; } }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns start when it lies in an active week, meaning the whole weeks since StartingDate
        /// divide by the period. Otherwise it adds 7 × (period − progress) days and steps back to
        /// Sunday. With SkippedWeeks 1 and a Sunday StartingDate, a Wednesday 10 days later gives
        /// 10 / 7 = 1 week and progress 1. Adding 7 − 3 = 4 days reaches the Sunday 14 days after
        /// StartingDate.
        /// </summary>
        private DateTime FindNextValidDay(DateTime start)
        {
            if (start < m_StartingDate)
            {
                start = m_StartingDate;
            }

            TimeSpan elapsedTime = start.Date.Subtract(m_StartingDate);

            int periodsElapsed = elapsedTime.Days / 7;
            int periodSize = m_SkippedWeeks + 1;
            
            int periodProgress = periodsElapsed % periodSize;

            if (periodProgress == 0)
            {
                return start;
            }

            // schedule is beginning next period so skip to the beginning of that period then forward until the next valid weekday
            return start.AddDays(7 * (periodSize - periodProgress) - (int)start.DayOfWeek);
        }
        #endregion

        #region Schedule Overrides
        public override I18NString ToI18NString()
        {
            I18NString retVal = I18NString.Empty;

            // Monday to Friday only, every week, gets the short weekday wording; any other choice
            // lists the selected days.
            if (!OnSaturday && !OnSunday && OnMonday && OnTuesday && OnWednesday && OnThursday && OnFriday && m_SkippedWeeks == 0)
            {
                I18NString format = "Every weekday at {0}";
                retVal = I18NString.Format(format, this.m_Time.ToString("t"));
            }
            else
            {
                I18NString format = "Every {0} of every {1} week(s) at {2}";
                List<I18NString> dayNames = new List<I18NString>();
                if (OnSunday) dayNames.Add((I18NString)"Sun");
                if (OnMonday) dayNames.Add((I18NString)"Mon");
                if (OnTuesday) dayNames.Add((I18NString)"Tue");
                if (OnWednesday) dayNames.Add((I18NString)"Wed");
                if (OnThursday) dayNames.Add((I18NString)"Thu");
                if (OnFriday) dayNames.Add((I18NString)"Fri");
                if (OnSaturday) dayNames.Add((I18NString)"Sat");
                // With no day chosen, the shared empty-schedule name is shown instead of a list.
                if (dayNames.Count == 0)
                {
                    retVal = Schedule.EmptyScheduleName;
                }
                else
                {
                    retVal = I18NString.Format(format, this.FormatList(dayNames, 0), this.m_SkippedWeeks + 1, this.m_Time.ToString("t"));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Joins items from start onward as "a, b, c" by nesting the pair format from the right:
        /// for Sun, Wed and Fri it formats Wed with Fri first, then Sun with that result. The list
        /// must not be empty; reaching the last item ends the recursion.
        /// </summary>
        private I18NString FormatList(List<I18NString> list, int start)
        {
            I18NString seperator = "{0}, {1}";

            if (start == list.Count - 1)
            {
                return list[start];
            }

            return I18NString.Format(seperator, list[start], this.FormatList(list, start + 1));
        }

        public override DateTime NextOccurrence
        {
            get
            {
                DateTime now = DateTime.Now;
                
                // Checked first because the loop below ends only on a selected day.
                if (IsEmpty)
                {
                    return DateTime.MaxValue; // no day selected: never
                }
                DateTime currentDay = FindNextValidDay(now);
                DateTime nextOccurrenceOfDay;
                do
                {
		            nextOccurrenceOfDay = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, m_Time.Hour, m_Time.Minute, m_Time.Second);
                    // An unselected weekday becomes MinValue, so the while test treats it as past
                    // and moves to the next day.
                    if (!m_DaysOfTheWeek[(int)nextOccurrenceOfDay.DayOfWeek])
                    {
                        nextOccurrenceOfDay = DateTime.MinValue;
                    }

                    // From the following day, days in active weeks are kept, and days in off-cycle
                    // weeks jump ahead to the next active week.
                    currentDay = FindNextValidDay(currentDay.AddDays(1));
		        } while (nextOccurrenceOfDay < now);

                return nextOccurrenceOfDay;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                bool retVal = false;

                // Stops at the first selected day; IsEmpty is true only when none is found.
                foreach (bool dow in m_DaysOfTheWeek)
                {
                    if (dow)
                    {
                        retVal = true;
                        break;
                    }
                }
                
                return !retVal;
            }
        }

        public override bool Equals(Schedule other)
        {
            bool retVal = false;

            if (other is WeeklySchedule)
            {
                WeeklySchedule that = (WeeklySchedule)other;
                // Equal when all seven day flags, the week step, StartingDate and time of day
                // match. An aggregate of exactly one schedule defers to that schedule.
                retVal = (this.OnSunday == that.OnSunday && this.OnMonday == that.OnMonday
                    && this.OnTuesday == that.OnTuesday && this.OnWednesday == that.OnWednesday
                    && this.OnThursday == that.OnThursday && this.OnFriday == that.OnFriday
                    && this.OnSaturday == that.OnSaturday && this.m_SkippedWeeks == that.m_SkippedWeeks
                    && this.m_StartingDate == that.m_StartingDate && SameTimeOfDay(this.m_Time, that.m_Time));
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
                entry = containerDoc.CreateElement("WeeklySchedule");
            }
            else
            {
                entry = containerDoc.CreateElement(entryName);
                entry.SetAttribute("Type", "WeeklySchedule");
            }

            entry.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
            entry.SetAttribute("Time", m_Time.ToBinary().ToString());
            entry.SetAttribute("SkippedWeeks", m_SkippedWeeks.ToString());

            //prepare bitmask of value of days of the week                                                                                 
            System.Text.StringBuilder daysOfTheWeek = new System.Text.StringBuilder();

            // Flags are written Sunday first, so weekdays only gives 0111110.
            foreach (bool t in m_DaysOfTheWeek)
            {
                daysOfTheWeek.Append(t ? '1' : '0');
            }

            entry.SetAttribute("DaysOfTheWeek", daysOfTheWeek.ToString());


            return entry;
        }

        internal static WeeklySchedule FromXmlImpl(XmlElement element)
        {
            // Missing attributes keep the constructor's defaults, including no selected days.
            WeeklySchedule retVal = new WeeklySchedule();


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
                else if ((string.Equals(attrib.Name, "SkippedWeeks", StringComparison.Ordinal)))
                {
                    retVal.m_SkippedWeeks = int.Parse(attrib.Value);
                }
                else if ((string.Equals(attrib.Name, "DaysOfTheWeek", StringComparison.Ordinal)))
                {
                    // A shorter string leaves the remaining days unselected, extra characters are
                    // ignored, and any character other than '1' reads as false.
                    bool[] days = new bool[7];
                    for (int daysIndex = 0; daysIndex < 7 && daysIndex < attrib.Value.Length; daysIndex++)
                    {
                        days[daysIndex] = attrib.Value[daysIndex] == '1' ? true : false;
                    }
                    retVal.m_DaysOfTheWeek = days;
                }
            }
            return retVal;
        }
        #endregion
    }
}
