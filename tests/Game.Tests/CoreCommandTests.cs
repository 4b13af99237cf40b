/*
 * Checks that an ordered command added to a fresh CommandController runs at once with no network.
 * It also checks that a ChatCommand's private message survives a round trip through both the
 * protobuf and the JSON command serializer.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class CoreCommandTests
{
    public class CountCommand : OrderedCommand
    {
        [SerializeField] public int amount;

        public static int total;

        public override void run()
        {
            // The command runs as its own command, synced from a sender that is master.
            Assert.True(isCalledFromSync && isOwnCommand && sender.isMaster());
            total += amount;
        }
    }

    [Fact]
    public void CommandAddedToCommandControllerRuns()
    {
        CommandController controller = new GameObject("CommandController").AddComponent<CommandController>();
        // total is static, so it is reset before each run.
        CountCommand.total = 0;
        controller.addCommand(new CountCommand { amount = 3 });
        controller.addCommand(new ChatCommand("dropped offline"));
        // Only the count command adds to total, so 3 means it ran exactly once.
        Assert.Equal(3, CountCommand.total);
    }

    [Fact]
    public void CommandSurvivesBothSerializers()
    {
        FieldInfo message = typeof(ChatCommand).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (ICommandSerializer serializer in new ICommandSerializer[] { new CommandSerializerProtoBuf(), new CommandSerializerJson() })
        {
            AbstractCommand read = serializer.deserialize(serializer.serialize(new ChatCommand("hello")));
            Assert.Equal("hello", message.GetValue(Assert.IsType<ChatCommand>(read)));
        }
    }
}
