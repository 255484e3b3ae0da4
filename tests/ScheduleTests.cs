using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Today at 12:00, fixed when the class is first used.
        /// </summary>
        private static readonly DateTime Noon = DateTime.Today.AddHours(12);

        private static DateTime At(DateTime day, DateTime time)
        {
            // This takes the date of day and the time of day of time. For example, Mar 5 00:00
            // with Jan 1 12:00 gives Mar 5 12:00.
            return day.Date + time.TimeOfDay;
        }

        /// <summary>
        /// The first day, from this month on, that dayInMonth picks, at time and not before now.
        /// </summary>
        private static DateTime FirstMonthly(Func<DateTime, int> dayInMonth, DateTime time)
        {
            DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The month steps forward until the picked day at time is not in the past. AddDays(n -
            // 1) from the 1st lands on day n; for example, 30 gives the 30th.
            while (At(month.AddDays(dayInMonth(month) - 1), time) < DateTime.Now)
            {
                month = month.AddMonths(1);
            }
            return At(month.AddDays(dayInMonth(month) - 1), time);
        }

        private static IEnumerable<DateTime> DaysOf(DateTime month)
        {
            // The offsets run 0 to DaysInMonth - 1, giving every date of the month.
            return Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(i => month.AddDays(i));
        }

        private static WeeklySchedule Weekly(params DayOfWeek[] days)
        {
            WeeklySchedule weekly = new WeeklySchedule();
            weekly.Time = Noon;
            weekly.OnSunday = days.Contains(DayOfWeek.Sunday);
            weekly.OnMonday = days.Contains(DayOfWeek.Monday);
            weekly.OnTuesday = days.Contains(DayOfWeek.Tuesday);
            weekly.OnWednesday = days.Contains(DayOfWeek.Wednesday);
            weekly.OnThursday = days.Contains(DayOfWeek.Thursday);
            weekly.OnFriday = days.Contains(DayOfWeek.Friday);
            weekly.OnSaturday = days.Contains(DayOfWeek.Saturday);
            return weekly;
        }

        /// <summary>
        /// The tests index this list by position, with the aggregate at 6, so the order must stay.
        /// </summary>
        private static List<Schedule> OneOfEach()
        {
            HourlySchedule hourly = new HourlySchedule();
            hourly.Time = DateTime.Today.AddHours(8);
            hourly.SkippedHours = 1;
            MonthlySchedule monthly = new MonthlySchedule();
            monthly.Type = MonthlyScheduleType.ByDayOfWeek;
            monthly.Ordinal = MonthlyScheduleOrdinal.Second;
            monthly.DayOfWeek = DayOfWeek.Tuesday;
            YearlySchedule yearly = new YearlySchedule();
            yearly.DayNumber = 100;
            AggregateSchedule aggregate = new AggregateSchedule();
            // The third argument is the number of skipped days. 0 gives "Every 1 day(s)" and 2
            // gives "Every 3 day(s)".
            aggregate.Schedules.Add(new DailySchedule(DateTime.Today, Noon, 1));
            aggregate.Schedules.Add(Weekly(DayOfWeek.Saturday));
            return new List<Schedule> { new DailySchedule(DateTime.Today, Noon, 2), Weekly(DayOfWeek.Monday, DayOfWeek.Thursday),
                hourly, new MinutelySchedule(), monthly, yearly, aggregate };
        }

        [Fact]
        public void EachScheduleDescribesWhenItRuns()
        {
            string noon = Noon.ToString("t");
            List<Schedule> schedules = OneOfEach();

            Assert.Equal("Every 3 day(s) at " + noon, schedules[0].ToString());
            Assert.Equal("Every Mon, Thu of every 1 week(s) at " + noon, schedules[1].ToString());
            Assert.Equal("Every weekday at " + noon, Weekly(DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday).ToString());
            Assert.Equal("None", Weekly().ToString());
            Assert.Equal("Every 2 hour(s) between " + DateTime.Today.AddHours(8).ToString("t") + " and " + DateTime.Today.AddHours(16).ToString("t"), schedules[2].ToString());
            Assert.StartsWith("Every 15 minute(s) between ", schedules[3].ToString());
            Assert.StartsWith("The second Tuesday of every 1 month(s) at ", schedules[4].ToString());
            Assert.StartsWith("Day 100 of every 1 year(s) at ", schedules[5].ToString());
            Assert.Equal("Multiple schedules", schedules[6].ToString());

            YearlySchedule last = new YearlySchedule();
            last.DayNumber = 366;
            Assert.StartsWith("The last day of every 1 year(s)", last.ToString());
            MonthlySchedule weekday = new MonthlySchedule();
            weekday.Type = MonthlyScheduleType.ByWeekday;
            weekday.Ordinal = MonthlyScheduleOrdinal.Last;
            Assert.StartsWith("The last weekday of every 1 month(s)", weekday.ToString());
        }

        [Fact]
        public void DailyWeeklyAndYearlySchedulesRunOnTheirNextValidDay()
        {
            DailySchedule daily = new DailySchedule(DateTime.Today, Noon, 1);
            // With one day skipped from today, a noon already past moves the run two days on.
            Assert.Equal(Noon > DateTime.Now ? Noon : Noon.AddDays(2), daily.NextOccurrence);

            WeeklySchedule saturdays = Weekly(DayOfWeek.Saturday);
            // This counts the days until Saturday. On a Wednesday (3) it is (6 - 3 + 7) % 7 = 3;
            // on a Saturday it is 0, and a noon already past moves the run a week on.
            DateTime saturday = At(DateTime.Today.AddDays(((int)DayOfWeek.Saturday - (int)DateTime.Today.DayOfWeek + 7) % 7), Noon);
            Assert.Equal(saturday >= DateTime.Now ? saturday : saturday.AddDays(7), saturdays.NextOccurrence);

            WeeklySchedule everyOtherWeek = Weekly(DayOfWeek.Sunday);
            everyOtherWeek.SkippedWeeks = 1;
            // The start moves a week back with one week skipped, and the expected run is noon 14
            // days after that start.
            everyOtherWeek.StartingDate = everyOtherWeek.StartingDate.AddDays(-7);
            DateTime sunday = At(everyOtherWeek.StartingDate.AddDays(14), Noon);
            Assert.Equal(sunday, everyOtherWeek.NextOccurrence);
            // A weekly schedule with no days selected never runs.
            Assert.Equal(DateTime.MaxValue, Weekly().NextOccurrence);

            YearlySchedule yearly = new YearlySchedule();
            yearly.DayNumber = 100;
            yearly.Time = Noon;
            // AddDays(99) from Jan 1 is day 100.
            DateTime thisYear = At(new DateTime(DateTime.Today.Year, 1, 1).AddDays(99), Noon);
            Assert.Equal(thisYear >= DateTime.Now ? thisYear : At(new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(99), Noon), yearly.NextOccurrence);

            // a schedule starting on day 200 of next year runs first on day 100 of the year after
            yearly.StartingDate = new DateTime(DateTime.Today.Year + 1, 1, 1).AddDays(199);
            Assert.Equal(At(new DateTime(DateTime.Today.Year + 2, 1, 1).AddDays(99), Noon), yearly.NextOccurrence);
        }

        [Fact]
        public void HourlyAndMinutelySchedulesRunWithinTheirDailyWindow()
        {
            HourlySchedule hourly = new HourlySchedule();
            hourly.Time = DateTime.Today.AddHours(8);
            hourly.SkippedHours = 1;
            DateTime[] runs = new[] { 8, 10, 12, 14, 16 }.Select(h => DateTime.Today.AddHours(h)).ToArray();
            // Before 8:00 the run is 8:00. Otherwise it is the next of 10-16 not yet past, or 8:00
            // tomorrow if all have passed.
            DateTime expected = DateTime.Now < runs[0] ? runs[0] : runs.Skip(1).Where(r => r >= DateTime.Now).DefaultIfEmpty(runs[0].AddDays(1)).First();
            Assert.Equal(expected, hourly.NextOccurrence);

            MinutelySchedule minutely = new MinutelySchedule();
            minutely.Time = DateTime.Today;
            minutely.Duration = TimeSpan.FromDays(1);
            DateTime now = DateTime.Now;
            // This rounds up to the quarter hour, the default interval. For example, 10:07:30 is
            // 607.5 min, 607.5 / 15 = 40.5, rounded up to 41, giving 615 min = 10:15. A time
            // exactly on a quarter stays.
            DateTime quarter = DateTime.Today.AddMinutes(Math.Ceiling((now - DateTime.Today).TotalMinutes / 15) * 15);
            Assert.Equal(quarter, minutely.NextOccurrence);

            // a window that started an hour ago at hh:mm:59 runs again at this minute's second 59
            if (DateTime.Now.Second >= 58)
            {
                // Without this, the clock could pass :59 between reading now and computing
                // NextOccurrence, and the expected minute would be stale. 2.5 s carries second 58
                // past the minute.
                Thread.Sleep(2500);
            }
            now = DateTime.Now;
            DateTime anHourAgo = now.AddHours(-1);
            minutely = new MinutelySchedule();
            minutely.StartingDate = now.Date.AddDays(-1);
            // 60 minutes is four 15-minute steps. For example, a start at 09:41:59 with now at
            // 10:41:20 gives 10:41:59.
            minutely.Time = new DateTime(anHourAgo.Year, anHourAgo.Month, anHourAgo.Day, anHourAgo.Hour, anHourAgo.Minute, 59);
            Assert.Equal(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 59), minutely.NextOccurrence);

            // a window opened yesterday and still open runs within the minute
            minutely = new MinutelySchedule();
            minutely.StartingDate = now.Date.AddDays(-2);
            // Yesterday's window ran from now + 2 h - 1 day for 23 h, up to now + 1 h, so now is
            // inside it. SkippedMinutes 0 means every minute.
            minutely.Time = now.AddHours(2);
            minutely.Duration = TimeSpan.FromHours(23);
            minutely.SkippedMinutes = 0;
            Assert.InRange(minutely.NextOccurrence - now, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            // an hourly window of two days, opened yesterday later in the day than now, runs within the hour
            hourly = new HourlySchedule();
            hourly.StartingDate = now.Date.AddDays(-2);
            // Yesterday's window opened at now + 90 min - 1 day and lasts two days, so it is open
            // now. SkippedHours 0 means every hour.
            hourly.Time = now.AddMinutes(90);
            hourly.Duration = TimeSpan.FromDays(2);
            hourly.SkippedHours = 0;
            Assert.InRange(hourly.NextOccurrence - now, TimeSpan.Zero, TimeSpan.FromHours(1));
        }

        [Fact]
        public void MonthlySchedulesFindTheirDayInEachMonth()
        {
            MonthlySchedule byNumber = new MonthlySchedule();
            // Day 31 falls on the last day of shorter months.
            byNumber.DayNumber = 31;
            byNumber.Time = Noon;
            Assert.Equal(FirstMonthly(m => DateTime.DaysInMonth(m.Year, m.Month), Noon), byNumber.NextOccurrence);

            MonthlySchedule byDayOfWeek = new MonthlySchedule();
            byDayOfWeek.Type = MonthlyScheduleType.ByDayOfWeek;
            byDayOfWeek.Ordinal = MonthlyScheduleOrdinal.Last;
            byDayOfWeek.DayOfWeek = DayOfWeek.Friday;
            byDayOfWeek.Time = Noon;
            Assert.Equal(FirstMonthly(m => DaysOf(m).Last(d => d.DayOfWeek == DayOfWeek.Friday).Day, Noon), byDayOfWeek.NextOccurrence);

            MonthlySchedule byWeekday = new MonthlySchedule();
            byWeekday.Type = MonthlyScheduleType.ByWeekday;
            byWeekday.Ordinal = MonthlyScheduleOrdinal.Third;
            byWeekday.Time = Noon;
            // ElementAt is zero-based, so index 2 is the third weekday.
            Func<DateTime, int> thirdWeekday = m => DaysOf(m).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).ElementAt(2).Day;
            Assert.Equal(FirstMonthly(thirdWeekday, Noon), byWeekday.NextOccurrence);

            // a schedule starting on the 20th of next month runs first on the 5th of the month after
            DateTime nextMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            byNumber.DayNumber = 5;
            // The 20th is past day 5, so the first run is the 5th of the month after, which is
            // AddDays(4) from the 1st.
            byNumber.StartingDate = nextMonth.AddDays(19);
            Assert.Equal(At(nextMonth.AddMonths(1).AddDays(4), Noon), byNumber.NextOccurrence);
        }

        [Fact]
        public void AnAggregateRunsAtItsEarliestScheduleAndMatchesItsOnlyOne()
        {
            AggregateSchedule aggregate = (AggregateSchedule)OneOfEach()[6];
            Assert.Equal(aggregate.Schedules.Min(s => s.NextOccurrence), aggregate.NextOccurrence);
            Assert.False(aggregate.IsEmpty);

            AggregateSchedule single = new AggregateSchedule();
            single.Schedules.Add(new DailySchedule(DateTime.Today, Noon, 0));
            // An aggregate holding one schedule equals that schedule in both directions.
            Assert.True(single.Equals(new DailySchedule(DateTime.Today, Noon, 0)));
            Assert.True(new DailySchedule(DateTime.Today, Noon, 0).Equals(single));
            Assert.Equal("Every 1 day(s) at " + Noon.ToString("t"), single.ToString());
            Assert.True(new AggregateSchedule().IsEmpty);
        }

        [Fact]
        public void SchedulesComeBackEqualFromXmlAndFromBinarySerialization()
        {
            XmlDocument doc = new XmlDocument();
            foreach (Schedule schedule in OneOfEach())
            {
                Assert.True(schedule.Equals(Schedule.FromXml(schedule.ToXml(doc, "Entry"))), schedule.GetType().Name);
                // A null element name must round-trip as well as a given one.
                Assert.True(schedule.Equals(Schedule.FromXml(schedule.ToXml(doc, null))), schedule.GetType().Name);
                Assert.True(schedule.Equals(SerializationUtil.CreateCopy(schedule)), schedule.GetType().Name);
            }

            Assert.False(Weekly(DayOfWeek.Monday).Equals(Weekly(DayOfWeek.Tuesday)));
            Assert.False(new DailySchedule(DateTime.Today, Noon, 0).Equals(new DailySchedule(DateTime.Today, Noon.AddHours(1), 0)));
            Assert.False(OneOfEach()[6].Equals(new AggregateSchedule()));

            // a time set on another day, or later within the same second, triggers at the same times
            DateTime sameTime = Noon.AddDays(40).AddMilliseconds(300);
            Assert.True(new DailySchedule(DateTime.Today, Noon, 0).Equals(new DailySchedule(DateTime.Today, sameTime, 0)));
            YearlySchedule yearly = new YearlySchedule(), otherYearly = new YearlySchedule();
            MonthlySchedule monthly = new MonthlySchedule(), otherMonthly = new MonthlySchedule();
            yearly.Time = monthly.Time = Noon;
            otherYearly.Time = otherMonthly.Time = sameTime;
            Assert.True(yearly.Equals(otherYearly));
            Assert.True(monthly.Equals(otherMonthly));
        }
    }
}
