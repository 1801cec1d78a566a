/*
 * Exercises the Renvarel.Extensions helpers: attribute lookup on enum values, splitting sequences
 * into batches, count checks with and without a predicate, Pascal-casing of strings and
 * numeric-type detection. Each fact asserts only on return values, so the facts share no state and
 * can run in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renvarel.Extensions;
using Xunit;

namespace Renvarel.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Only Read carries a DescriptionAttribute, so Write and the combined value are left to
        /// test the missing-attribute paths.
        /// </summary>
        [Flags]
        public enum Perm
        {
            [Description("may read")]
            Read = 1,
            Write = 2
        }

        [Fact]
        public void EnumAttributesAreFoundOnDefinedValuesOnly()
        {
            Assert.Equal("may read", Perm.Read.GetCustomAttribute<DescriptionAttribute>().Description);
            Assert.Single(Perm.Read.GetCustomAttributes<DescriptionAttribute>());
            Assert.True(Perm.Read.HasAttribute<DescriptionAttribute>());
            Assert.False(Perm.Write.HasAttribute<DescriptionAttribute>());
            // Read | Write is 3, which matches no named member; the asserts require false from
            // HasAttribute and null, not an empty sequence, from GetCustomAttributes.
            Assert.False((Perm.Read | Perm.Write).HasAttribute<DescriptionAttribute>());
            Assert.Null((Perm.Read | Perm.Write).GetCustomAttributes<DescriptionAttribute>());
        }

        [Fact]
        public void BatchesSplitInOrderWithAShortLastBatch()
        {
            // Ten items in batches of four give counts 4, 4 and 2, and the short last batch holds
            // what is left, 9 and 10.
            var items = Enumerable.Range(1, 10);

            Assert.Equal(new[] { 4, 4, 2 }, items.Batch(4).Select(batch => batch.Count()));
            Assert.Equal(new[] { 4, 4, 2 }, items.BatchEager(4).Select(batch => batch.Count()));
            Assert.Equal(new[] { 9, 10 }, items.BatchEager(4).Last());
            // The calls sit inside the lambdas together with ToList, so the exception is caught
            // whether it is thrown at the call or on enumeration.
            Assert.Throws<ArgumentOutOfRangeException>(() => items.Batch(0).ToList());
            Assert.Throws<ArgumentNullException>(() => ((int[])null).BatchEager(1).ToList());
        }

        [Fact]
        public void CountToCountsEverySourceAndOnlyMatchingItems()
        {
            var list = new List<int> { 1, 2, 3 };

            // A List and a Range sequence are both checked, so either kind of source must give the
            // same answer.
            Assert.True(list.CountTo(3));
            Assert.False(list.CountTo(4));
            Assert.True(Enumerable.Range(1, 3).CountTo(3));
            Assert.False(Enumerable.Range(1, 3).CountTo(4));
            // With a predicate only matching items count: x > 1 matches 2 and 3, two items, so
            // CountTo(…, 2) holds, while x > 5 matches none.
            Assert.False(list.CountTo(x => x > 5, 2));
            Assert.True(list.CountTo(x => x > 1, 2));
            Assert.True(Enumerable.Range(1, 3).CountTo(x => x > 1, 2));
            Assert.False(Enumerable.Range(1, 3).CountTo(x => x > 5, 2));
        }

        [Fact]
        public void ToPascalJoinsWordsAndKeepsTheirCapitals()
        {
            // Spaces and hyphens separate words, and each word keeps one capital ("RPM" becomes
            // "Rpm"). A letter after a digit starts a new word, false keeps the separating space,
            // and a whitespace-only input returns null.
            Assert.Equal("IdHash", "IDHash".ToPascal());
            Assert.Equal("PumpSpeedRpm", "pump speed-RPM".ToPascal());
            Assert.Equal("Ab Cd", "ab cd".ToPascal(false));
            Assert.Equal("Motor2Fault", "motor2fault".ToPascal());
            Assert.Null("  ".ToPascal());
        }

        [Fact]
        public void OnlyNumericTypesAreNumeric()
        {
            Assert.True(typeof(decimal).IsNumeric());
            Assert.True(typeof(byte).IsNumeric());
            // char is stored as a 16-bit integer, yet it must not count as numeric.
            Assert.False(typeof(char).IsNumeric());
            Assert.False(typeof(string).IsNumeric());
        }
    }
}
