/*
 * Serializes commands with protobuf-net behind a one-byte type ID. The constructor builds a
 * runtime type model from four Unity value types, every type derived from AbstractCommand in the
 * executing assembly and every type marked with CommandDataAttribute, numbering the types in the
 * order they are added. Both ends therefore need the same types added in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

public class CommandSerializerProtoBuf : ICommandSerializer
{
    private RuntimeTypeModel typeModel;

    /// <summary>
    /// types is indexed by ID and typeIDAssoc maps each type back to its ID, so
    /// types[typeIDAssoc[t]] is t. Color, Vector2, Vector3 and Quaternion take IDs 0 to 3.
    /// </summary>
    private List<Type> types = new List<Type>();
    private Dictionary<Type, byte> typeIDAssoc = new Dictionary<Type, byte>();

    public CommandSerializerProtoBuf()
    {
        typeModel = RuntimeTypeModel.Create();
        addTypeToModel(typeof(Color));
        addTypeToModel(typeof(Vector2));
        addTypeToModel(typeof(Vector3));
        addTypeToModel(typeof(Quaternion));

        // Add all commands
        foreach (var type in FindDerivedTypes(Assembly.GetExecutingAssembly(), typeof(AbstractCommand)))
        {
            addTypeToModel(type);
        }

        foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
        {
            if (Attribute.IsDefined(type, typeof(CommandDataAttribute)))
            {
                addTypeToModel(type);
            }
        }
    }

    private IEnumerable<Type> FindDerivedTypes(Assembly assembly, Type baseType)
    {
        return assembly
            .GetTypes()
            .Where(t => t != baseType && baseType.IsAssignableFrom(t));
    }

    private MetaType addTypeToModel(Type type)
    {
        var meta = typeModel.Add(type, true);
        var id = (byte)types.Count;
        typeIDAssoc[type] = id;
        types.Add(type);

        var fields = new List<string>();
        foreach (var field in type.GetFields(BindingFlags.Public |
                                             BindingFlags.NonPublic |
                                             BindingFlags.Instance))
        {
            // Public fields are kept unless marked [NonSerialized], and non-public fields are kept
            // only with [SerializeField]. Properties below are kept only with [SerializeField],
            // which is how AbstractBaseBuildCommand.commandID is included.
            if (field.IsPublic && Attribute.IsDefined(field, typeof(NonSerializedAttribute)))
            {
                continue;
            }

            if (!field.IsPublic && !Attribute.IsDefined(field, typeof(SerializeField)))
            {
                continue;
            }

            fields.Add(field.Name);
        }

        foreach (var field in type.GetProperties(BindingFlags.Public |
                                                 BindingFlags.NonPublic |
                                                 BindingFlags.Instance))
        {
            if (!Attribute.IsDefined(field, typeof(SerializeField)))
            {
                continue;
            }

            fields.Add(field.Name);
        }

        // The member names go to the model in the order reflection returned them, with fields
        // before properties.
        return meta.Add(fields.ToArray());
    }

    public AbstractCommand deserialize(byte[] message)
    {
        using (MemoryStream memoryStream = new MemoryStream(message))
        {
            memoryStream.Seek(0, SeekOrigin.Begin);
            // ReadByte returns -1 on an empty message, so an empty input and an ID past the
            // registered types both end in a ProtoException. The rest of the stream is the
            // ProtoBuf body.
            var type = memoryStream.ReadByte();
            if (type < 0 || type >= types.Count)
            {
                throw new ProtoException("Unknown command type id " + type);
            }

            return (AbstractCommand)typeModel.Deserialize(memoryStream, null, types[type]);
        }
    }

    public void registerCommandType<T>() where T : AbstractCommand
    {
        // Known types are skipped, so registering a type twice keeps its original ID.
        if (typeIDAssoc.ContainsKey(typeof(T)))
        {
            return;
        }
        addTypeToModel(typeof(T));
    }

    public byte[] serialize(AbstractCommand command)
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // For an unregistered command type, this dictionary lookup throws
            // KeyNotFoundException.
            var type = typeIDAssoc[command.GetType()];

            memoryStream.WriteByte(type);
            typeModel.Serialize(memoryStream, command);

            return memoryStream.ToArray();
        }
    }
}
