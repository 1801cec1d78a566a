using System;
using Newtonsoft.Json;
using Renvarel.Data;
using Xunit;

namespace Renvarel.Tests
{
    public class OptionalTests
    {
        public class Row
        {
            public Optional<int> Count { get; set; }
            public Optional<Guid> Id { get; set; }
            public Optional<Guid> Bad { get; set; }
            public Optional<string> Name { get; set; }
        }

        [Fact]
        public void ConstructedIsCleanAssignedIsDirty()
        {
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
            Assert.Equal($"{{\"Count\":3,\"Id\":\"{id}\",\"Bad\":\"{Guid.Empty}\",\"Name\":\"pump\"}}", json);

            var row = JsonConvert.DeserializeObject<Row>(json.Replace(Guid.Empty.ToString(), "not a guid"));
            Assert.Equal(3, row.Count.Value);
            Assert.Equal(id, row.Id.Value);
            Assert.Equal(Guid.Empty, row.Bad.Value);
            Assert.Equal("pump", row.Name.Value);
            Assert.True(row.Count.IsDirty && row.Id.IsDirty && row.Bad.IsDirty && row.Name.IsDirty);
            Assert.False(JsonConvert.DeserializeObject<Row>("{}").Count.IsDirty);
        }
    }
}
