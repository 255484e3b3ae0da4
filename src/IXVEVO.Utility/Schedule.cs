/*
 * Computes the next date and time a recurring task should run, turns a schedule into XML and back,
 * and compares two schedules by when they trigger. The abstract base sets the contract of
 * NextOccurrence, IsEmpty, ToI18NString, Equals and ToXml, and its static FromXml picks the
 * concrete class from a Type attribute or the element name and calls that class's FromXmlImpl.
 * AggregateSchedule holds child schedules and reports the earliest of their occurrences. The
 * yearly and monthly schedules align to a cycle of skipped periods plus one, counted from a
 * starting date, then step whole cycles forward until the candidate falls on or after both the
 * current time and the starting date. DateTime.Now is read on every NextOccurrence call, so the
 * result moves as time passes.
 */
namespace IXVEVO.Utility {

   using System;
   using System.Runtime.Serialization;
   using System.Collections.Generic;
   using System.Xml;

   #region Schedule
   /// <summary>
   /// This serializable abstract class is used to represent a schedule to execute a specific task.
   /// </summary>
   [Serializable]
   public abstract class Schedule : IEquatable<Schedule>, IToI18NString
   {
      // ------------------------------fields ----------------------------

      /// <summary>
      /// Default name for an empty schedule.
      /// </summary>
      public static readonly I18NString EmptyScheduleName = "None";

      // ------------------------------.ctor(s) ----------------------------
      public Schedule()
      {
      }

      // ------------------------------ public method(s) ---------------------------
      public override string ToString() {
         // Subclasses provide only ToI18NString; ToString is derived from it, which is why the two
         // must agree.
         return ToI18NString().ToString();
      }

      /// <remarks>
      /// This must be consistent with ToString().
      /// </remarks>
      public abstract I18NString ToI18NString();

      /// <summary>
      /// Returns the date and time when the task should execute.
      /// </summary>
      public abstract DateTime NextOccurrence {
         get;
      }

      public abstract bool IsEmpty {
         get;
      }

      // ------------------------------ Serialization ---------------------------
      #region Serialization

      /// <summary>
      /// Deserializing constructor
      /// </summary>
      /// <param name="info"></param>
      /// <param name="context"></param>
      protected Schedule(SerializationInfo info, StreamingContext context)
      {
         SerializationUtil.Deserialize(info, context, this);
      }
      #endregion

      public abstract XmlElement ToXml(XmlDocument containerDoc, string entryName);

      /// <summary>
      /// A null element returns null, which lets callers pass node as XmlElement and have
      /// non-element nodes skipped.
      /// </summary>
      public static Schedule FromXml(XmlElement element)
      {
         if (element == null)
            return null;
         // The Type attribute wins over the element name: ToXml writes the class name as the
         // element name when no entry name is given, and as a Type attribute on a custom-named
         // element otherwise. The names are compared ordinally, so case must match; an unknown
         // name returns null instead of throwing.
         string type = (element.HasAttribute("Type") ? element.GetAttribute("Type") : element.Name);
         if (string.Equals(type, "AggregateSchedule", StringComparison.Ordinal))
            return AggregateSchedule.FromXmlImpl(element);
         if (string.Equals(type, "YearlySchedule", StringComparison.Ordinal))
            return YearlySchedule.FromXmlImpl(element);
         if (string.Equals(type, "MonthlySchedule", StringComparison.Ordinal))
            return MonthlySchedule.FromXmlImpl(element);
         if (string.Equals(type, "WeeklySchedule", StringComparison.Ordinal))
            return WeeklySchedule.FromXmlImpl(element);
         if (string.Equals(type, "DailySchedule", StringComparison.Ordinal))
            return DailySchedule.FromXmlImpl(element);
         if (string.Equals(type, "HourlySchedule", StringComparison.Ordinal))
            return HourlySchedule.FromXmlImpl(element);
         if (string.Equals(type, "MinutelySchedule", StringComparison.Ordinal))
            return MinutelySchedule.FromXmlImpl(element);
         return null;
      }

      /// <summary>
      /// Compares this and another schedule to compare their time-triggering ability.
      /// That is, it returns true if both schedule will trigger their task at the very same time, given the same
      /// baseline time.
      /// </summary>
      /// <param name="other">The other schedule.</param>
      /// <returns>true if both schedules will trigger at the same time.</returns>
      public abstract bool Equals(Schedule other);

      /// <summary>
      /// Compares the times of day, to the second, at which two schedules trigger; the date of a time is not used.
      /// </summary>
      protected static bool SameTimeOfDay(DateTime time, DateTime otherTime)
      {
         // For example, 08:30:15 on any two days compares equal, while 08:30:15 and 08:30:16 do
         // not; milliseconds are ignored.
         return time.Hour == otherTime.Hour && time.Minute == otherTime.Minute && time.Second == otherTime.Second;
      }
   } // endclass Schedule
   #endregion

   #region AggregateSchedule
   /// <summary>
   /// Combination of other schedules.
   /// Note that nested aggregate schedules are not supported; only Schedule entries are allowed.
   /// </summary>
   [Serializable]
   public class AggregateSchedule : Schedule
   {
      /// <summary>
      /// The reference is readonly, but Schedules hands out the list itself, so callers add and
      /// remove children directly.
      /// </summary>
      private readonly List<Schedule> m_Schedules;

      public AggregateSchedule()
      {
         m_Schedules = new List<Schedule>();
      }

      public List<Schedule> Schedules {
         get { return m_Schedules; }
      }

      /// <summary>
      /// Converts the schedule to a readable string representation.
      /// </summary>
      /// <returns>A String describing when the schedule triggers.</returns>
      public override I18NString ToI18NString() {
         // With no children the empty name is shown, with one child its own text, and with two or
         // more a generic label.
         if (m_Schedules.Count == 0)
            return EmptyScheduleName;

         if (m_Schedules.Count == 1)
            return m_Schedules[0].ToI18NString();

         return "Multiple schedules";
      }

      public override DateTime NextOccurrence {
         get {
            // Starting at MaxValue means an empty aggregate reports DateTime.MaxValue. With
            // children due at 10:00 and 09:00 the result is 09:00.
            DateTime next = DateTime.MaxValue;
            foreach (Schedule s in m_Schedules) {
               if (s.NextOccurrence < next) {
                  next = s.NextOccurrence;
               }
            }
            return next;
         }
      }

      public override bool IsEmpty {
         get {
            // True for no children, or when every child is empty; the first non-empty child ends
            // the scan.
            bool isEmpty = true;
            foreach (Schedule s in m_Schedules) {
               if (! s.IsEmpty) {
                  isEmpty = false;
                  break;
               }
            }
            return isEmpty;
         }
      }

      public override bool Equals(Schedule other)
      {
         bool areEqual = false;
         if (other is AggregateSchedule) {
            AggregateSchedule oAggregate = (AggregateSchedule)other;
            // Equal counts are required first; each child of this schedule must then match a
            // distinct, not yet matched child of the other. For example, {A, A} against {A, B}:
            // the first A takes the other's A, the second A finds it taken and B unequal, so the
            // result is false.
            areEqual = m_Schedules.Count == oAggregate.m_Schedules.Count;
            if (areEqual) {
               bool[] oMatched = new bool[m_Schedules.Count];
               oMatched.Initialize();
               for (int i = 0; i < m_Schedules.Count; i++) {
                  bool matched = false;
                  for (int j = 0; j < oAggregate.Schedules.Count; j++) {
                     if (oMatched[j] == false && m_Schedules[i].Equals(oAggregate.m_Schedules[j]))
                     {
                        oMatched[j] = true;
                        matched = true;
                        break;
                     }
                  }
                  if (! matched)
                  {
                     areEqual = false;
                     break;
                  }
               } // endfor
            } // endif
         }
         else if (m_Schedules.Count == 1) {
            areEqual = m_Schedules[0].Equals(other);
         }
         return areEqual;
      }

      public override XmlElement ToXml(XmlDocument containerDoc, string entryName)
      {
         XmlElement ret;
         // With no entry name the element is named after the class and carries no Type attribute;
         // a custom name gets a Type attribute that FromXml reads first.
         if (string.IsNullOrEmpty(entryName))
            ret = containerDoc.CreateElement("AggregateSchedule");
         else
         {
            ret = containerDoc.CreateElement(entryName);
            ret.SetAttribute("Type", "AggregateSchedule");
         }
         foreach (Schedule schedule in m_Schedules)
         {
            // Children are written with a null entry name, so each child element is named after
            // its own type and FromXml can find the type from the name.
            XmlElement child = schedule.ToXml(containerDoc, null);
            ret.AppendChild(child);
         }
         return ret;
      }

      internal static AggregateSchedule FromXmlImpl(XmlElement element)
      {
         AggregateSchedule ret = new AggregateSchedule();
         // Text, comment and other non-element nodes become null through the as cast and are
         // skipped, as are elements whose type FromXml does not recognize.
         foreach (XmlNode node in element.ChildNodes)
         {
            Schedule schedule = FromXml(node as XmlElement);
            if (schedule != null)
               ret.m_Schedules.Add(schedule);
         }
         return ret;
      }
   } // endclass AggregateSchedule
   #endregion

   #region YearlySchedule
   /// <summary>
   /// Allows scheduling of tasks that should repeat once a year.
   /// </summary>
   [Serializable]
   public class YearlySchedule : Schedule
   {
      /// <summary>
      /// Lower bound for every occurrence, and the year from which the cycle of executing years is
      /// counted.
      /// </summary>
      private DateTime m_StartingDate;
      /// <summary>
      /// Only the hour, minute and second of this value are used.
      /// </summary>
      private DateTime m_Time;
      /// <summary>
      /// The cycle length is this value plus one; 0 runs every year and 2 runs every third year.
      /// </summary>
      private int m_SkippedYears;
      /// <summary>
      /// One-based day of the year; NextOccurrence clamps it to 365, or to 366 in a leap year.
      /// </summary>
      private int m_DayNumber;

      public YearlySchedule()
      {
         m_StartingDate = DateTime.Now.Date;
         m_Time = DateTime.Now;
         m_SkippedYears = 0;
         m_DayNumber = 0;
      }

      #region Simple Properties

      public DateTime StartingDate {
         get { return m_StartingDate; }
         set { m_StartingDate = value; }
      }

      public DateTime Time {
         get { return m_Time; }
         set { m_Time = value; }
      }

      public int SkippedYears {
         get { return m_SkippedYears; }
         set { m_SkippedYears = value; }
      }

      public int DayNumber {
         get { return m_DayNumber; }
         set { m_DayNumber = value; }
      }
      #endregion

      /// <summary>
      /// Returns 1 January of the first executing year at or after start. Clamping start to the
      /// starting date keeps the year span from going negative, which would give a negative
      /// remainder. Example: starting year Y, SkippedYears 1 so the cycle is 2, start in year Y+3:
      /// span 3, remainder 1, so the result is 1 January of Y+3 moved by 2-1 years, which is 1
      /// January of Y+4.
      /// </summary>
      private DateTime FindNextValidYear(DateTime start) {
         if (start < m_StartingDate)
            start = m_StartingDate;

         DateTime startOfYear = new DateTime(start.Year, 1, 1);
         int yearSpan = start.Year - m_StartingDate.Year;
         int cycleSize = m_SkippedYears + 1;
         int skipped = yearSpan % cycleSize;
         if (skipped == 0) // we're on an execution year
            return startOfYear;
         return startOfYear.AddYears(cycleSize - skipped);
      }

      /// <summary>
      /// Converts the schedule to a readable string representation.
      /// </summary>
      /// <returns>A String describing when the schedule triggers.</returns>
      public override I18NString ToI18NString() {
         // Any day number above 365 is described as the last day, in line with NextOccurrence
         // clamping it to the length of the year.
         if (m_DayNumber > 365)
         {
            I18NString ret0 = "The last day of every {0} year(s) at {1}";
            // The count shown is the cycle length, SkippedYears plus one; the "t" format gives the
            // culture's short time.
            return I18NString.Format(ret0, m_SkippedYears + 1, m_Time.ToString("t"));
         }

         I18NString ret = "Day {0} of every {1} year(s) at {2}";
         return I18NString.Format(ret, m_DayNumber, m_SkippedYears + 1, m_Time.ToString("t"));
      }

      /// <summary>
      /// Returns the date and time when the task should execute.
      /// </summary>
      public override DateTime NextOccurrence {
         get {
            DateTime now = DateTime.Now;
            // Each pass builds 1 January of the candidate year at the configured time of day, adds
            // the clamped day number minus one, and then moves start one full cycle forward, so a
            // rejected candidate is followed by one from the next executing year. Example:
            // DayNumber 40 at 09:00, every year, with today day 50 of an executing year: day 40
            // has passed, so the second pass gives day 40 of the next year at 09:00.
            DateTime start = FindNextValidYear(now);
            int newDay;
            DateTime newResult, result;
            do {
               newDay = Math.Min(m_DayNumber, DateTime.IsLeapYear(start.Year) ? 366 : 365);
               newResult = new DateTime(start.Year, 1, 1, m_Time.Hour, m_Time.Minute, m_Time.Second);
               result = newResult.AddDays(newDay - 1);
               start = start.AddYears(m_SkippedYears + 1);
            } while (result < now || result < m_StartingDate);
            return result;
         }
      }

      public override bool IsEmpty {
         get {
            // A yearly schedule has no empty state; it always produces an occurrence.
            return false;
         }
      }

      public override bool Equals(Schedule other) {
         bool areEqual = false;
         if (other is YearlySchedule) {
            YearlySchedule oYearly = (YearlySchedule)other;
            // The starting date must match exactly, time part included, while the time of day is
            // compared only to the second.
            areEqual = m_SkippedYears == oYearly.m_SkippedYears
                       && m_StartingDate == oYearly.m_StartingDate
                       && SameTimeOfDay(m_Time, oYearly.m_Time)
                       && m_DayNumber == oYearly.m_DayNumber;
         } else if (other is AggregateSchedule) {
            AggregateSchedule oAggregate = (AggregateSchedule)other;
            if (oAggregate.Schedules.Count == 1)
               areEqual = Equals(oAggregate.Schedules[0]);
         }
         return areEqual;
      }

      public override XmlElement ToXml(XmlDocument containerDoc, string entryName)
      {
         XmlElement ret;
         if (string.IsNullOrEmpty(entryName))
            ret = containerDoc.CreateElement("YearlySchedule");
         else
         {
            ret = containerDoc.CreateElement(entryName);
            ret.SetAttribute("Type", "YearlySchedule");
         }
         // ToBinary keeps the DateTime Kind together with the ticks, and FromXmlImpl restores both
         // with FromBinary; values are stored as decimal strings.
         ret.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
         ret.SetAttribute("Time", m_Time.ToBinary().ToString());
         ret.SetAttribute("SkippedYears", m_SkippedYears.ToString());
         ret.SetAttribute("DayNumber", m_DayNumber.ToString());
         return ret;
      }

      internal static YearlySchedule FromXmlImpl(XmlElement element)
      {
         YearlySchedule ret = new YearlySchedule();
         // Attributes that are absent keep the constructor defaults of today, now and zero; other
         // attribute names, including Type, are ignored. A value that cannot be parsed makes
         // long.Parse or int.Parse throw FormatException.
         foreach (XmlAttribute attr in element.Attributes)
         {
            if (string.Equals(attr.Name, "StartingDate", StringComparison.Ordinal))
               ret.m_StartingDate = DateTime.FromBinary(long.Parse(attr.Value));
            else if (string.Equals(attr.Name, "Time", StringComparison.Ordinal))
               ret.m_Time = DateTime.FromBinary(long.Parse(attr.Value));
            else if (string.Equals(attr.Name, "SkippedYears", StringComparison.Ordinal))
               ret.m_SkippedYears = int.Parse(attr.Value);
            else if (string.Equals(attr.Name, "DayNumber", StringComparison.Ordinal))
               ret.m_DayNumber = int.Parse(attr.Value);
         }
         return ret;
      }
   }
   #endregion

   #region MonthlySchedule
   /// <summary>
   /// ByDayNumber picks a fixed day of the month, ByDayOfWeek the nth given day of the week, and
   /// ByWeekday the nth Monday-to-Friday day.
   /// </summary>
   public enum MonthlyScheduleType
   {
      ByDayNumber,
      ByDayOfWeek,
      ByWeekday,
   }

   /// <summary>
   /// First, second, third, fourth, or last occurrence of something
   /// </summary>
   public enum MonthlyScheduleOrdinal {
      First,
      Second,
      Third,
      Fourth,
      /// <summary>
      /// Last, at 4, first lands four weeks after the first match and is pulled back a week when
      /// that overshoots the month.
      /// </summary>
      Last,
   }

   /// <summary>
   /// Allows scheduling of tasks that should repeat once a month.
   /// The tasks can repeat on a specific day of the month, or a specific day of week
   /// (e.g., the third Thursday).
   /// </summary>
   [Serializable]
   public class MonthlySchedule : Schedule
   {
      private MonthlyScheduleType m_Type;
      private MonthlyScheduleOrdinal m_Ordinal;
      private DateTime m_StartingDate;
      private DateTime m_Time;
      /// <summary>
      /// Used only by ByDayNumber; a value past the end of a month is clamped to the month's last
      /// day.
      /// </summary>
      private int m_DayNumber;
      /// <summary>
      /// Used only by ByDayOfWeek; the constructor defaults it to the current day of the week.
      /// </summary>
      private DayOfWeek m_DayOfWeek;
      /// <summary>
      /// The cycle length is this value plus one month.
      /// </summary>
      private int m_SkippedMonths;

      public MonthlySchedule() {
         m_Type = MonthlyScheduleType.ByDayNumber;
         m_Ordinal = MonthlyScheduleOrdinal.First;
         m_StartingDate = DateTime.Now.Date;
         m_Time = DateTime.Now;
         m_DayNumber = 1;
         m_DayOfWeek = m_Time.DayOfWeek;
         m_SkippedMonths = 0;
      }

      #region Simple Properties
      public MonthlyScheduleType Type {
         get { return m_Type; }
         set { m_Type = value; }
      }

      public MonthlyScheduleOrdinal Ordinal {
         get { return m_Ordinal; }
         set { m_Ordinal = value; }
      }

      public DateTime StartingDate {
         get { return m_StartingDate; }
         set { m_StartingDate = value; }
      }

      public DateTime Time {
         get { return m_Time; }
         set { m_Time = value; }
      }

      public int DayNumber {
         get { return m_DayNumber; }
         set { m_DayNumber = value; }
      }

      public DayOfWeek DayOfWeek {
         get { return m_DayOfWeek; }
         set { m_DayOfWeek = value; }
      }

      public int SkippedMonths {
         get { return m_SkippedMonths; }
         set { m_SkippedMonths = value; }
      }
      #endregion

      /// <summary>
      /// Returns the first day of the first executing month at or after start, counting months
      /// across year boundaries. Example: starting month M, SkippedMonths 2 so the cycle is 3,
      /// start four months after M: span 4, remainder 1, so 3-1 = 2 months are added, giving month
      /// M+6.
      /// </summary>
      private DateTime FindNextValidMonth(DateTime start) {
         if (start < m_StartingDate)
            start = m_StartingDate;

         DateTime startOfMonth = new DateTime(start.Year, start.Month, 1);
         int yearSpan = start.Year - m_StartingDate.Year;
         int monthSpan = yearSpan * 12 + start.Month - m_StartingDate.Month;
         int cycleSize = m_SkippedMonths + 1;
         int skipped = monthSpan % cycleSize;
         if (skipped == 0) // we're on an execution month
            return startOfMonth;
         return startOfMonth.AddMonths(cycleSize - skipped);
      }


      private DateTime GetNextOccurrenceByDayNumber() {
         DateTime now = DateTime.Now;
         DateTime start = FindNextValidMonth(now);
         int newDay;
         DateTime result;
         do {
            // Example: DayNumber 31 becomes 30 in a 30-day month and 28 in February of a non-leap
            // year.
            newDay = Math.Min(m_DayNumber, DateTime.DaysInMonth(start.Year, start.Month));
            result = new DateTime(start.Year, start.Month, newDay, m_Time.Hour, m_Time.Minute, m_Time.Second);
            start = start.AddMonths(m_SkippedMonths + 1);
         } while (result < now || result < m_StartingDate);
         return result;
      }

      private DateTime GetNextOccurrenceByDayOfWeek() {
         DateTime now = DateTime.Now;
         DateTime start = FindNextValidMonth(now);
         int day;
         DateTime result;
         do {
            // (target - weekday of the 1st + 7) % 7 is the offset, from 0 to 6, to the first
            // matching day, and +1 makes it a day number. Example: a month starting on Wednesday
            // (3) with Monday (1) as target: (1-3+7)%7 = 5, so day 6; Third adds 14 for day 20;
            // Last adds 28 for 34, which exceeds the month and becomes 27.
            day = ((int)m_DayOfWeek - (int)start.DayOfWeek + 7) % 7 + 1;
            day += (int)m_Ordinal * 7;
            // Only Last can overshoot: Fourth reaches at most 7+21 = 28, which fits in every
            // month.
            if (day > DateTime.DaysInMonth(start.Year, start.Month))
               day = day - 7;
            result = new DateTime(start.Year, start.Month, day, m_Time.Hour, m_Time.Minute, m_Time.Second);
            start = start.AddMonths(m_SkippedMonths + 1);
         } while (result < now || result < m_StartingDate);
         return result;
      }

      private DateTime GetNextOccurrenceByWeekday() {
         DateTime now = DateTime.Now;
         DateTime start = FindNextValidMonth(now);
         int day;
         DateTime result;
         do {
            if (m_Ordinal != MonthlyScheduleOrdinal.Last) {
               // The first weekday is the 1st, or the 2nd when the month starts on Sunday, or the
               // 3rd when it starts on Saturday.
               day = 1;
               if (start.DayOfWeek == DayOfWeek.Sunday)
                  day = 2;
               else if (start.DayOfWeek == DayOfWeek.Saturday)
                  day = 3;

               // Each ordinal step moves one day forward and jumps two more on reaching a
               // Saturday, landing on Monday. Example: a month starting on Thursday with Third:
               // day 1 Thursday, day 2 Friday, day 3 Saturday becomes 5, so the result is Monday
               // the 5th.
               for (int i = 0; i < (int)m_Ordinal; i++) {
                  day++;
                  DateTime teDate = new DateTime(start.Year, start.Month, day);
                  if (teDate.DayOfWeek == DayOfWeek.Saturday)
                     day += 2;
               }
            }
            else {
               // For Last, the month's final day is pulled back to Friday when it is a Saturday
               // (minus 1) or a Sunday (minus 2).
               day = DateTime.DaysInMonth(start.Year, start.Month);
               DateTime teDate = new DateTime(start.Year, start.Month, day);
               if (teDate.DayOfWeek == DayOfWeek.Saturday)
                  day = day - 1;
               else
                  if (teDate.DayOfWeek == DayOfWeek.Sunday)
                  day = day - 2;

            }
            // Whichever branch chose the day, the time of day is taken from m_Time, and the loop
            // repeats under the same rule as the other two methods.
            result = new DateTime(start.Year, start.Month, day, m_Time.Hour, m_Time.Minute, m_Time.Second);
            start = start.AddMonths(m_SkippedMonths + 1);
         } while (result < now || result < m_StartingDate);
         return result;
      }

      /// <summary>
      /// Converts the schedule to a readable string representation.
      /// </summary>
      /// <returns>A String describing when the schedule triggers.</returns>
      public override I18NString ToI18NString() {
         // The text follows the type, and any type other than the first two is described as a
         // weekday schedule, the same way NextOccurrence dispatches.
         if (m_Type == MonthlyScheduleType.ByDayNumber)
         {
            I18NString ret0 = "Day {0} of every {1} month(s) at {2}";
            return I18NString.Format(ret0, m_DayNumber, m_SkippedMonths + 1, m_Time.ToString("t"));
         }
         if (m_Type == MonthlyScheduleType.ByDayOfWeek)
         {
            I18NString ret1 = "The {0} {1} of every {2} month(s) at {3}";
            return I18NString.Format(ret1,
               new object[] { 
                  MonthlyScheduleOrdinalToString(m_Ordinal),
                  DayOfWeekToString(m_DayOfWeek),
                  m_SkippedMonths + 1,
                  m_Time.ToString("t"),
               });
         }
         I18NString ret = "The {0} weekday of every {1} month(s) at {2}";
         return I18NString.Format(ret,
            MonthlyScheduleOrdinalToString(m_Ordinal),
            m_SkippedMonths + 1,
            m_Time.ToString("t")
            );
      }

      /// <summary>
      /// Converts a MonthlyScheduleOrdinal to a human-readable form.
      /// </summary>
      /// <param name="ordinal">The MonthlyScheduleOrdinal enum to convert.</param>
      /// <returns>A string containing a human-readable version of the MonthlyScheduleOrdinal.</returns>
      public static I18NString MonthlyScheduleOrdinalToString(MonthlyScheduleOrdinal ordinal) {
         // A value outside the five named members falls through the switch and returns the initial
         // empty string.
         I18NString res = I18NString.Empty;
         switch (ordinal) {
            case MonthlyScheduleOrdinal.First:
               res = "first";
               break;
            case MonthlyScheduleOrdinal.Second:
               res = "second";
               break;
            case MonthlyScheduleOrdinal.Third:
               res = "third";
               break;
            case MonthlyScheduleOrdinal.Fourth:
               res = "fourth";
               break;
            case MonthlyScheduleOrdinal.Last:
               res = "last";
               break;
         }
         return res;
      }

      /// <summary>
      /// Converts a DayOfWeek to a human-readable string representation.
      /// </summary>
      /// <param name="dayOfWeek">The DayOfWeek enum to convert.</param>
      /// <returns>A string containing a human-readable version of the DayOfWeek.</returns>
      public static I18NString DayOfWeekToString(DayOfWeek dayOfWeek) {
         // A value outside the seven days falls through and returns the initial empty string.
         I18NString res = I18NString.Empty;
         switch (dayOfWeek) {
            case DayOfWeek.Sunday:
               res = "Sunday";
               break;
            case DayOfWeek.Monday:
               res = "Monday";
               break;
            case DayOfWeek.Tuesday:
               res = "Tuesday";
               break;
            case DayOfWeek.Wednesday:
               res = "Wednesday";
               break;
            case DayOfWeek.Thursday:
               res = "Thursday";
               break;
            case DayOfWeek.Friday:
               res = "Friday";
               break;
            case DayOfWeek.Saturday:
               res = "Saturday";
               break;
         }
         return res;
      }

      /// <summary>
      /// Returns the date and time when the task should execute.
      /// </summary>
      public override DateTime NextOccurrence {
         get {
            // Any type other than ByDayNumber or ByDayOfWeek is computed as ByWeekday.
            if (m_Type == MonthlyScheduleType.ByDayNumber)
               return GetNextOccurrenceByDayNumber();
            if (m_Type == MonthlyScheduleType.ByDayOfWeek)
               return GetNextOccurrenceByDayOfWeek();
            return GetNextOccurrenceByWeekday();
         }
      }

      public override bool IsEmpty {
         get {
            return false;
         }
      }

      public override bool Equals(Schedule other) {
         bool areEqual = false;
         if (other is MonthlySchedule) {
            MonthlySchedule oMonthly = (MonthlySchedule)other;
            // The fields shared by every type are compared first; after that only the fields the
            // type actually uses are compared, so two ByDayNumber schedules that differ only in
            // DayOfWeek or Ordinal still count as equal.
            areEqual = m_SkippedMonths == oMonthly.m_SkippedMonths
                       && m_Type == oMonthly.m_Type
                       && m_StartingDate == oMonthly.m_StartingDate
                       && SameTimeOfDay(m_Time, oMonthly.m_Time);
            if (areEqual && m_Type == MonthlyScheduleType.ByDayNumber)
            {
               areEqual &= m_DayNumber == oMonthly.m_DayNumber;
            }
            else if (areEqual && m_Type == MonthlyScheduleType.ByDayOfWeek)
            {
               areEqual &= m_DayOfWeek == oMonthly.m_DayOfWeek
                           && m_Ordinal == oMonthly.m_Ordinal;
            }
            else if (areEqual)
            {
               areEqual &= m_Ordinal == oMonthly.m_Ordinal;
            }
         } else if (other is AggregateSchedule) {
            AggregateSchedule oAggregate = (AggregateSchedule)other;
            if (oAggregate.Schedules.Count == 1)
               areEqual = Equals(oAggregate.Schedules[0]);
         }
         return areEqual;
      }

      public override XmlElement ToXml(XmlDocument containerDoc, string entryName)
      {
         XmlElement ret;
         if (string.IsNullOrEmpty(entryName))
            ret = containerDoc.CreateElement("MonthlySchedule");
         else
         {
            ret = containerDoc.CreateElement(entryName);
            ret.SetAttribute("Type", "MonthlySchedule");
         }
         // The kind is stored as MonthlyType, not Type, because ToXml can already have written a
         // Type attribute holding the class name on a custom-named element.
         ret.SetAttribute("MonthlyType", m_Type.ToString());
         ret.SetAttribute("Ordinal", m_Ordinal.ToString());
         ret.SetAttribute("StartingDate", m_StartingDate.ToBinary().ToString());
         ret.SetAttribute("Time", m_Time.ToBinary().ToString());
         ret.SetAttribute("DayNumber", m_DayNumber.ToString());
         // Enum values are written by name, for example Thursday, and FromXmlImpl reads them back
         // with Enum.Parse.
         ret.SetAttribute("DayOfWeek", m_DayOfWeek.ToString());
         ret.SetAttribute("SkippedMonths", m_SkippedMonths.ToString());
         return ret;
      }

      internal static MonthlySchedule FromXmlImpl(XmlElement element)
      {
         // Attributes that are absent keep the constructor defaults; Enum.Parse throws
         // ArgumentException for a name it does not know, and int.Parse and long.Parse throw
         // FormatException for bad numbers.
         MonthlySchedule ret = new MonthlySchedule();
         foreach (XmlAttribute attr in element.Attributes)
         {
            if (string.Equals(attr.Name, "MonthlyType", StringComparison.Ordinal))
               ret.m_Type = (MonthlyScheduleType)Enum.Parse(typeof(MonthlyScheduleType), attr.Value);
            else if (string.Equals(attr.Name, "Ordinal", StringComparison.Ordinal))
               ret.m_Ordinal = (MonthlyScheduleOrdinal)Enum.Parse(typeof(MonthlyScheduleOrdinal), attr.Value);
            else if (string.Equals(attr.Name, "StartingDate", StringComparison.Ordinal))
               ret.m_StartingDate = DateTime.FromBinary(long.Parse(attr.Value));
            else if (string.Equals(attr.Name, "Time", StringComparison.Ordinal))
               ret.m_Time = DateTime.FromBinary(long.Parse(attr.Value));
            else if (string.Equals(attr.Name, "DayNumber", StringComparison.Ordinal))
               ret.m_DayNumber = int.Parse(attr.Value);
            else if (string.Equals(attr.Name, "DayOfWeek", StringComparison.Ordinal))
               ret.m_DayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), attr.Value);
            else if (string.Equals(attr.Name, "SkippedMonths", StringComparison.Ordinal))
               ret.m_SkippedMonths = int.Parse(attr.Value);
         }
         return ret;
      }
   }


   #endregion
}
