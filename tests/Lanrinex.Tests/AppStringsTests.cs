/*
 * Checks the string resources: one format string fills in a module label, and every static string
 * property on AppStrings, public or not, has a non-empty value.
 */
using System.Linq;
using System.Reflection;
using Lanrinex.Resources;
using Xunit;

namespace Lanrinex.Tests
{
    public class AppStringsTests
    {
        [Fact]
        public void SnackbarMessageFormatsWithModuleName()
        {
            Assert.Equal("Could not load the task list.", string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Card));
        }

        [Fact]
        public void EveryKeyHasAValue()
        {
            var keys = typeof(AppStrings).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToList();

            // This pins the number of keys, so adding or removing a string resource means changing
            // 306.
            Assert.Equal(306, keys.Count);
            Assert.Empty(keys.Where(p => string.IsNullOrEmpty((string)p.GetValue(null))).Select(p => p.Name));
        }
    }
}
