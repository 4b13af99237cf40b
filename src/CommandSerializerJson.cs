/*
 * Serializes a command as UTF-8 text of the form TypeName:json. Reading splits the text at the
 * first colon, resolves the type name with Type.GetType and fills an instance with JsonUtility, so
 * the message must contain a colon.
 */
using System;
using UnityEngine;

public class CommandSerializerJson : ICommandSerializer
{
    public AbstractCommand deserialize(byte[] message)
    {
        var jsonString = System.Text.Encoding.UTF8.GetString(message);
        var firstArticle = jsonString.IndexOf(':');
        var typeString = jsonString.Substring(0, firstArticle);
        var json = jsonString.Substring(firstArticle + 1);

        var type = Type.GetType(typeString);
        return (AbstractCommand)JsonUtility.FromJson(json, type);
    }

    /// <summary>
    /// There is nothing to register, because each message carries its own type name.
    /// </summary>
    public void registerCommandType<T>() where T : AbstractCommand
    {
    }

    public byte[] serialize(AbstractCommand command)
    {
        var jsonString = command.GetType() + ":" + JsonUtility.ToJson(command);

        return System.Text.Encoding.UTF8.GetBytes(jsonString);
    }
}
