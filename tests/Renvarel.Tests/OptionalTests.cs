/*
 * Checks Optional<T> from Renvarel.Data: when IsDirty is set, how equality treats that flag, and
 * how Json.NET reads and writes Optional properties of several inner types.
 */
using System;
using Newtonsoft.Json;
using Renvarel.Data;
using Xunit;

namespace Renvarel.Tests
{
    public class OptionalTests
    {
        /// <summary>
        /// Bad is never assigned before serializing; it later receives a string that cannot be
        /// parsed as a Guid.
        /// </summary>
        public class Row
        {
            public Optional<int> Count { get; set; }
            public Optional<Guid> Id { get; set; }
            public Optional<Guid> Bad { get; set; }
            public Optional<string> Name { get; set; }
        }

        public class Reading
        {
            public Optional<DayOfWeek> Day { get; set; }
            public Optional<int?> Spare { get; set; }
            public Optional<int[]> Values { get; set; }
            public Optional<string> Unit { get; set; }
        }

        [Fact]
        public void JsonReadsEnumsNullablesAndArraysIntoOptionals()
        {
            // The number 1 must become DayOfWeek.Monday, 4 must fill an int?, and the array must
            // fill an int[], so reading passes through to the inner type.
            var reading = JsonConvert.DeserializeObject<Reading>("{\"Day\":1,\"Spare\":4,\"Values\":[5,6],\"Unit\":\"rpm\"}");

            Assert.Equal(DayOfWeek.Monday, reading.Day.Value);
            Assert.Equal(4, reading.Spare.Value);
            Assert.Equal(new[] { 5, 6 }, reading.Values.Value);
            Assert.Equal("rpm", reading.Unit.Value);
        }

        [Fact]
        public void ConstructedIsCleanAssignedIsDirty()
        {
            // The implicit conversion marks the value dirty and the constructor does not. Equality
            // includes the flag: new Optional<int>(5) differs from assigned, while two converted
            // 5s are equal.
            Optional<int> assigned = 5;

            Assert.False(new Optional<int>(5).IsDirty);
            Assert.True(assigned.IsDirty);
            Assert.Equal(5, (int)assigned);
            Assert.NotEqual(new Optional<int>(5), assigned);
            Assert.Equal((Optional<int>)5, assigned);
            Assert.NotEqual((Optional<int>)6, assigned);
        }

        [Fact]
        public void JsonRoundTripMarksReadValuesDirty()
        {
            var id = Guid.NewGuid();
            var json = JsonConvert.SerializeObject(new Row { Count = 3, Id = id, Name = new Optional<string>("pump") });
            // The unassigned Bad is written as Guid.Empty, the default value, instead of being
            // left out.
            Assert.Equal($"{{\"Count\":3,\"Id\":\"{id}\",\"Bad\":\"{Guid.Empty}\",\"Name\":\"pump\"}}", json);

            // Bad now holds "not a guid". Reading yields Guid.Empty without throwing and still
            // marks Bad dirty.
            var row = JsonConvert.DeserializeObject<Row>(json.Replace(Guid.Empty.ToString(), "not a guid"));
            Assert.Equal(3, row.Count.Value);
            Assert.Equal(id, row.Id.Value);
            Assert.Equal(Guid.Empty, row.Bad.Value);
            Assert.Equal("pump", row.Name.Value);
            Assert.True(row.Count.IsDirty && row.Id.IsDirty && row.Bad.IsDirty && row.Name.IsDirty);
            // A property absent from the JSON is never set, so it stays clean.
            Assert.False(JsonConvert.DeserializeObject<Row>("{}").Count.IsDirty);
        }
    }
}
