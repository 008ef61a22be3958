public class Smoke { [Xunit.Fact] public void Runs() => Xunit.Assert.Equal("5", StringTable.wa(5)); }
