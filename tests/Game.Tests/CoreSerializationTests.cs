/*
 * Writes a blueprint header as one JSON line and reads it back with SavegameDeserializer, checking
 * each field. It then checks which serialization contexts and attributes allow a value to be
 * written.
 */
using System.IO;
using System.Linq;
using Xunit;

public class CoreSerializationTests
{
    [Fact]
    public void HeaderWrittenBySerializerIsReadBackBySavegameDeserializer()
    {
        BlueprintHeader header = new BlueprintHeader();
        header.name = "Loop park";
        header.savegameVersion = 55;
        // A long value compared exactly after reading, so all 64 bits must round-trip.
        header.date = 638000000000000000L;
        header.manufacturerName = "Someone";
        header.approximateCost = 1234.5f;
        header.eins.Add(new EIN { excitement = 1.5f, intensity = 2.25f, nausea = 0.5f });

        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".txt");
        SerializationContext writeContext = new SerializationContext(SerializationContext.Context.Savegame);
        // Serializer turns the header into data that MiniJSON writes as a single line ending in a
        // newline.
        File.WriteAllText(path, MiniJSON.Json.Serialize(Serializer.serialize(writeContext, header)) + "\n");

        using (SavegameDeserializer deserializer = new SavegameDeserializer(path,
                   new SerializationContext(SerializationContext.Context.Savegame)))
        {
            BlueprintHeader read = Assert.IsType<BlueprintHeader>(deserializer.loadNextObject().First());
            Assert.Equal("Loop park", read.name);
            Assert.Equal(55, read.savegameVersion);
            Assert.Equal(638000000000000000L, read.date);
            Assert.Equal("Someone", read.manufacturerName);
            Assert.Equal(1234.5f, read.approximateCost);
            Assert.Equal(2.25f, Assert.Single(read.eins).intensity);
            // Besides returning the header, the deserializer keeps that same object as its
            // context's header.
            Assert.Same(read, deserializer.serializationContext.header);
        }

        File.Delete(path);
    }

    [Fact]
    public void ContextConstraintsDecideWhatIsWritten()
    {
        SerializationContext blueprint = new SerializationContext(SerializationContext.Context.Blueprint);
        SerializationContext multiplayer = new SerializationContext(SerializationContext.Context.Multiplayer);

        // A Multiplayer context also counts as Savegame, but a Blueprint context does not.
        Assert.True(multiplayer.isContext(SerializationContext.Context.Savegame));
        Assert.False(blueprint.isContext(SerializationContext.Context.Savegame));
        Assert.False(new DontSerializeIn(SerializationContext.Context.Blueprint).shouldSerialize(blueprint, 1));
        Assert.True(new OnlySerializeInAttribute(SerializationContext.Context.Multiplayer).shouldSerialize(multiplayer, 1));
        Assert.False(new OnlySerializeInAttribute(SerializationContext.Context.Multiplayer).shouldSerialize(blueprint, 1));
        // With 0 as the value to skip, a 0f value is not written.
        Assert.False(new DontSerializeIfValue(0).shouldSerialize(blueprint, 0f));
    }
}
