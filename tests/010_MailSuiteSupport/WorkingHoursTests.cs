using System;
using System.Collections.Generic;
using MailSuite.Support;
using Xunit;

namespace Tests.MailSuiteSupport
{
    // The response-time reports of 006 count only business time between a mail and its answer.
    public class WorkingHoursTests
    {
        static readonly List<DayOfWeek> Weekend = new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday };

        [Fact]
        public void BusinessTimeSkipsTheWeekendAndHolidays()
        {
            // Friday 16:00 to Monday 10:00, open 9:00-17:00: one hour on each side.
            var friday = new DateTime(2026, 12, 11, 16, 0, 0);
            var monday = new DateTime(2026, 12, 14, 10, 0, 0);
            Assert.Equal(TimeSpan.FromHours(2), WorkingHours.BusinessTimeDelta(friday, monday, new List<DateTime>(), Weekend, 9, 0, 17, 0));
            // Order does not matter.
            Assert.Equal(TimeSpan.FromHours(2), WorkingHours.BusinessTimeDelta(monday, friday, new List<DateTime>(), Weekend, 9, 0, 17, 0));

            // Thursday 16:00 to Monday 10:00 with Friday a public holiday: still two hours.
            var thursday = new DateTime(2026, 12, 10, 16, 0, 0);
            var holidays = new List<DateTime> { new DateTime(2026, 12, 11) };
            Assert.Equal(TimeSpan.FromHours(2), WorkingHours.BusinessTimeDelta(thursday, monday, holidays, Weekend, 9, 0, 17, 0));
            // Without the holiday, Friday's eight hours count.
            Assert.Equal(TimeSpan.FromHours(10), WorkingHours.BusinessTimeDelta(thursday, monday, new List<DateTime>(), Weekend, 9, 0, 17, 0));
        }

        [Fact]
        public void TimeOutsideOpeningHoursIsClampedOnTheSameDay()
        {
            var early = new DateTime(2026, 12, 14, 7, 0, 0);
            var late = new DateTime(2026, 12, 14, 20, 0, 0);
            Assert.Equal(TimeSpan.FromHours(8), WorkingHours.BusinessTimeDelta(early, late, new List<DateTime>(), Weekend, 9, 0, 17, 0));
            // A Saturday clocks nothing.
            var saturday = new DateTime(2026, 12, 12, 10, 0, 0);
            Assert.Equal(TimeSpan.Zero, WorkingHours.BusinessTimeDelta(saturday, saturday.AddHours(3), new List<DateTime>(), Weekend, 9, 0, 17, 0));
        }
    }
}
