/*
 * Checks that StringSerializer round-trips an object through XML text and rejects foreign or
 * malformed input, and that DateConverter packs dates and times into the Zalsazo number forms and
 * back.
 */
using System;
using Branelix.Auxiliary;
using Xunit;

namespace Check4Trick.Tests
{
    public class Sample
    {
        public int Id;
        public string Name;
    }

    public class AuxiliaryTests
    {
        [Fact]
        public void StringSerializerRoundTripsAndRefusesOtherRoots()
        {
            var text = StringSerializer.Serialize(new Sample {Id = 3, Name = "Задание"});

            var back = (Sample) StringSerializer.DeSerialize(text, typeof(Sample));
            Assert.Equal(3, back.Id);
            Assert.Equal("Задание", back.Name);

            // A root element other than the type's own gives null by default; with the third
            // argument set to true it throws CError instead.
            Assert.Null(StringSerializer.DeSerialize("<Other/>", typeof(Sample)));
            Assert.Throws<CError>(() => StringSerializer.DeSerialize("<Other/>", typeof(Sample), true));
            // Malformed XML throws CError even without the third argument.
            Assert.Throws<CError>(() => StringSerializer.DeSerialize("<<Sample>", typeof(Sample)));
        }

        [Fact]
        public void DateConverterPacksAndUnpacksDatesAndTimes()
        {
            var moment = new DateTime(2024, 12, 5, 9, 7, 3);

            // The packed form is yyyyMMddHHmmss as one long: 2024-12-05 09:07:03 gives
            // 20241205090703.
            Assert.Equal(20241205090703L, DateConverter.DateToIntLong(moment));
            Assert.Equal(20241205, DateConverter.GetZalsazoDate(moment));
            // The time part carries no leading zero: 09:07:03 gives 90703.
            Assert.Equal(90703, DateConverter.GetZalsazoTime(moment));
            Assert.Equal(moment, DateConverter.GetDateTimeFromZalsazoTime(20241205, 90703));
            // 09:30:05 plus 750 ms plus 500 more ms gives 09:30:06.250.
            Assert.Equal(new DateTime(2024, 12, 5, 9, 30, 6, 250),
                         DateConverter.AddMiliSeconds("20241205", "93005", "750", 500));
            Assert.True(new ZalsazoDateTime(moment) < new ZalsazoDateTime(moment.AddSeconds(1)));
            Assert.False(new ZalsazoDateTime(moment) > new ZalsazoDateTime(moment.AddMilliseconds(500)));
        }
    }
}
