/*
 * Checks three support rules on their own. A small form subclass runs its data-annotation checks
 * through ValidateProperty and must allow CanBeSubmitted only once every field passes. An
 * AsyncCommand must neither run nor report itself executable while its predicate is false.
 * GetDateTypeTitle must pick the overdue, today, tomorrow or later resource string for dates
 * around a window, with the process moved into an extreme time zone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// Rules carried by the support classes: validation, commands that cannot run, due-date titles.
    /// </summary>
    public class SupportRulesTests
    {
        /// <summary>
        /// Each setter checks the value against the attributes of the named property before storing
        /// it, so CanBeSubmitted follows the last value passed for each field.
        /// </summary>
        class ValidatedForm : BaseValidationViewModel
        {
            [Required(AllowEmptyStrings = false)]
            public string Name { get; private set; }

            [Range(1, int.MaxValue)]
            public int ProjectId { get; private set; }

            public void SetName(string value) { ValidateProperty(value, nameof(Name)); Name = value; }

            public void SetProjectId(int value) { ValidateProperty(value, nameof(ProjectId)); ProjectId = value; }
        }

        [Fact]
        public void Required_and_range_failures_block_submitting_until_each_field_passes()
        {
            var form = new ValidatedForm();
            form.SetName("");
            form.SetProjectId(0);
            Assert.False(form.CanBeSubmitted);

            // The name is now valid but the project id is still 0, so the form must stay blocked.
            // Failures are kept per field, not replaced by the latest check.
            form.SetName("Website");
            Assert.False(form.CanBeSubmitted);

            form.SetProjectId(7);
            Assert.True(form.CanBeSubmitted);
        }

        [Fact]
        public async Task Command_that_cannot_execute_does_not_run_until_allowed()
        {
            var allowed = false;
            var runs = 0;
            var changes = 0;
            var command = new AsyncCommand(() => { runs++; return Task.CompletedTask; }, () => allowed);
            command.CanExecuteChanged += (s, e) => changes++;

            ((ICommand)command).Execute(null);
            // The Execute call above ran while the predicate was false; runs staying at 0 shows
            // the call was refused.
            Assert.False(((ICommand)command).CanExecute(null));
            Assert.Equal(0, runs);

            allowed = true;
            // Only this explicit raise fires CanExecuteChanged. The expected count of 1 also shows
            // that construction, the refused Execute and ExecuteAsync raise none.
            command.RaiseCanExecuteChanged();
            await command.ExecuteAsync();
            Assert.Equal(1, changes);
            Assert.Equal(1, runs);
        }

        [Fact]
        public void Due_date_title_is_overdue_today_or_later_this_week()
        {
            // On a phone whose local day is not yet, or no longer, the UTC day, today is the local day.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // A zone about twelve hours from UTC makes the local date differ from the UTC date. At
            // 08:00 UTC, Etc/GMT+12 (POSIX sign, so UTC-12) gives 20:00 the day before; at 15:00
            // UTC, Etc/GMT-14 gives 05:00 the next day. ClearCachedData makes the local zone read
            // TZ again.
            Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour < 12 ? "Etc/GMT+12" : "Etc/GMT-14");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var today = DateTime.Today;
                var from = today.AddDays(2);
                // From is today plus 2 and until is today plus 6. The cases below are three days
                // back (overdue), today, today plus 1 (tomorrow), and today plus 3, inside the
                // window (later).
                var until = from.AddDays(4);

                Assert.Equal(Text("DateTypeOverdue"), ((DateTime?)today.AddDays(-3)).GetDateTypeTitle(from, until));
                Assert.Equal(Text("DateTypeToday"), ((DateTime?)today).GetDateTypeTitle(from, until));
                Assert.Equal(Text("DateTypeTomorrow"), ((DateTime?)today.AddDays(1)).GetDateTypeTitle(from, until));
                Assert.Equal(Text("DateTypeLater"), ((DateTime?)from.AddDays(1)).GetDateTypeTitle(from, until));
            }
            finally
            {
                // Puts back the earlier TZ (null removes the variable) and clears the cache again.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// Reads the current UI culture's string from the AppStrings resources in FormatHelper's
        /// assembly.
        /// </summary>
        static string Text(string key) =>
            new ResourceManager("Lanrinex.Resources.AppStrings", typeof(FormatHelper).Assembly).GetString(key);
    }
}
