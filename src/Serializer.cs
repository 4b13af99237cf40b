/*
 * Converts ISerialized objects to nested string-keyed dictionaries and back, using reflection over
 * the members marked Serialized. serialize and serializeFieldOrProperty pick a form for each
 * member value: a nested dictionary, an id string for referenceable objects, a float array for
 * Unity vectors, quaternions and colors, or a dictionary carrying "@type". deserialize and
 * deserializeFieldOrProperty reverse this, choosing the path by the declared member type.
 * References stored as ids are not resolved at once but queued as handlers on
 * Deserializer.Instance, which later fill in fields, lists and dictionaries. The only shared state
 * here is the static id counter behind nextId.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;

public abstract class Serializer
{
    /// <summary>
    /// Process-wide counter behind nextId. Nothing in this class resets it, so ids keep rising
    /// across every object that asks for one.
    /// </summary>
    private static int id;

    /// <summary>
    /// Unity vectors and quaternions become plain float arrays in component order, e.g. (1, 2, 3)
    /// becomes [1, 2, 3]. The deserialize methods read them back by the same index.
    /// </summary>
    public static object makeSerializable(Vector3 vector3)
    {
        return new float[] { vector3.x, vector3.y, vector3.z };
    }

    public static object makeSerializable(Vector2 vector2)
    {
        return new float[] { vector2.x, vector2.y };
    }

    public static object makeSerializable(Quaternion quaternion)
    {
        return new float[] { quaternion.x, quaternion.y, quaternion.z, quaternion.w };
    }

    /// <summary>
    /// Only r, g and b are written. deserializeColor uses the three-argument Color constructor,
    /// which sets alpha to 1.
    /// </summary>
    public static object makeSerializable(Color color)
    {
        return new float[] { color.r, color.g, color.b };
    }

    /// <summary>
    /// Expects the list form of a float array after reading back, with each entry a boxed double.
    /// The (float)(double) cast unboxes the double first, so an entry boxed as any other type
    /// throws InvalidCastException.
    /// </summary>
    public static Vector3 deserializeVector3(object obj)
    {
        List<object> values = (List<object>)obj;
        return new Vector3((float)(double)values[0], (float)(double)values[1], (float)(double)values[2]);
    }

    public static Vector2 deserializeVector2(object obj)
    {
        List<object> values = (List<object>)obj;
        return new Vector2((float)(double)values[0], (float)(double)values[1]);
    }

    public static Quaternion deserializeQuaternion(object obj)
    {
        List<object> values = (List<object>)obj;
        return new Quaternion((float)(double)values[0], (float)(double)values[1], (float)(double)values[2],
            (float)(double)values[3]);
    }

    public static Color deserializeColor(object obj)
    {
        List<object> values = (List<object>)obj;
        return new Color((float)(double)values[0], (float)(double)values[1], (float)(double)values[2]);
    }

    public static object deserializeWithTypeInfo(SerializationContext context,
        Dictionary<string, object> values)
    {
        String typeString = (string)values["@type"];
        // Type.GetType resolves a bare full name only in the calling assembly or mscorlib. This is
        // why serializeWithTypeInfo writes assembly-qualified names for types from other
        // assemblies.
        Type deserializationType = Type.GetType(typeString);
        if (deserializationType == null)
        {
            Debug.LogWarning("Couldn't deserialize type (doesn't exist): " + typeString);
            return null;
        }

        if (typeof(ISerialized).IsAssignableFrom(deserializationType))
        {
            // Activator.CreateInstance needs a public parameterless constructor on the saved type.
            ISerialized newInstance = (ISerialized)Activator.CreateInstance(deserializationType);
            deserialize(context, newInstance, values);

            return newInstance;
        }

        if (values.TryGetValue("@value", out object serializedValue))
        {
            return deserializeSimpleType(context, serializedValue, deserializationType);
        }

        return null;
    }

    public static SerializedMonoBehaviour instantiateMonoBehaviour(SerializationContext context,
        Dictionary<string, object> values)
    {
        String prefabName = (string)values["@type"];

        try
        {
            return AssetManager.Instance.instantiatePrefab<SerializedMonoBehaviour>(prefabName);
        }
        catch (Exception)
        {
            Debug.LogWarning("Couldn't load object: " + prefabName);
            return null;
        }
    }

    /// <summary>
    /// Instantiates the prefab first so that deserialize can write position, rotation and members
    /// onto the live component.
    /// </summary>
    public static SerializedMonoBehaviour instantiateAndDeserializeMonoBehaviour(SerializationContext context,
        Dictionary<string, object> values)
    {
        SerializedMonoBehaviour newInstance = instantiateMonoBehaviour(context, values);

        deserialize(context, newInstance, values);

        return newInstance;
    }

    /// <summary>
    /// Call this for all ISerializedObjects.
    /// </summary>
    /// <returns>Returns a serialized representation of the object. Can be used as the values for the deserialize method. </returns>
    public static Dictionary<string, object> serialize(SerializationContext context, ISerialized serializedObject,
        ReflectionCache.MemberReflectionCache memberInfoCache = null)
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        //save type for deserialization
        if (memberInfoCache == null ||
            !Attribute.IsDefined(memberInfoCache.memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
        {
            // Members marked DontInstantiateNewWhenDeserializing are filled into their existing
            // instance on load, so no type name is needed for them. Top-level calls pass no cache
            // and always write it.
            values.Add("@type", serializedObject.getReferenceName());
        }

        if (serializedObject.canBeReferenced())
        {
            // Only referenceable objects carry "@id". deserialize registers the object under this
            // id so that references stored elsewhere can be resolved.
            values.Add("@id", serializedObject.getId());
        }

        ReflectionCache.TypeReflectionCache typeCache = ReflectionCache.getTypeCache(serializedObject.GetType());

        //since serializedObject can both be a MonoBehaviour or a RawObject we have to check
        if (serializedObject is SerializedMonoBehaviour)
        {
            SerializedMonoBehaviour behaviour = (SerializedMonoBehaviour)serializedObject;

            // The class-level SerializedPosition and SerializedRotation attributes choose the keys
            // for transform data. Without them, no position or rotation is saved.
            SerializedPosition positionAttribute =
                (SerializedPosition)typeCache.attributeReflectionCache.getCustomAttribute(typeof(SerializedPosition));
            if (positionAttribute != null)
            {
                string positionAttributeName = positionAttribute.name;

                values.Add(positionAttributeName, makeSerializable(behaviour.getPositionForSerialization()));
            }

            SerializedRotation rotationAttribute =
                (SerializedRotation)typeCache.attributeReflectionCache.getCustomAttribute(typeof(SerializedRotation));
            if (rotationAttribute != null)
            {
                string rotationAttributeName = rotationAttribute.name;

                values.Add(rotationAttributeName, makeSerializable(behaviour.getRotationForSerialization()));
            }

            // Customization data is stored under a fixed key per kind: "@c" for colors, "@s" for
            // size and "@pss" for particle settings. Dictionary.Add throws on a repeated key, so
            // at most one component of each kind can be written per object.
            IObjectCustomization[] customizationComponents = behaviour.GetComponents<IObjectCustomization>();
            foreach (IObjectCustomization customizationComponent in customizationComponents)
            {
                CustomColorsAbstract customColor = customizationComponent as CustomColorsAbstract;
                if (customColor != null)
                {
                    values.Add("@c", customColor.serialize());
                }

                CustomSize customSize = customizationComponent as CustomSize;
                if (customSize != null)
                {
                    values.Add("@s", customSize.serialize());
                }

                CustomParticleSystemSettings customPSS = customizationComponent as CustomParticleSystemSettings;
                if (customPSS != null)
                {
                    values.Add("@pss", customPSS.serialize());
                }
            }
        }

        IList<ReflectionCache.MemberReflectionCache> memberInfos = typeCache.getSerializedMembers();

        // The beforeSerialize hook runs before any member is written, so it can prepare state
        // those members read. It also receives the dictionary and may add entries itself.
        if (serializedObject is IBeforeSerialize iBeforeSerialize)
        {
            iBeforeSerialize.beforeSerialize(context, values);
        }

        for (int i = 0; i < memberInfos.Count; i++)
        {
            serializeFieldOrProperty(context, serializedObject, values, memberInfos[i]);
        }

        // The object's own serialize runs last, after every reflected member is in values, so it
        // sees and can extend the finished dictionary.
        serializedObject.serialize(context, values);
        return values;
    }

    /// <summary>
    /// Writes one member into values under its key, choosing the form by the runtime type of the
    /// member's value: reference id, nested dictionary, reference name, list, dictionary or simple
    /// value. Members without a Serialized attribute, blocked by a constraint, or holding null are
    /// left out, so on load they keep whatever value the instance already has.
    /// </summary>
    private static void serializeFieldOrProperty(SerializationContext context, ISerialized serializedObject,
        Dictionary<string, object> values, ReflectionCache.MemberReflectionCache memberInfoCache)
    {
        MemberInfo memberInfo = memberInfoCache.memberInfo;

        Serialized serializedAttribute =
            (Serialized)memberInfoCache.attributeReflectionCache.getCustomAttribute(typeof(Serialized));
        if (serializedAttribute == null)
        {
            return;
        }

        object memberValue = null;

        if (memberInfo is PropertyInfo propertyInfo)
        {
            memberValue = propertyInfo.GetValue(serializedObject, null);
        }
        else if (memberInfo is FieldInfo fieldInfo)
        {
            memberValue = fieldInfo.GetValue(serializedObject);
        }

        IList<Attribute> attributes = memberInfoCache.attributeReflectionCache
            .getCustomAttributes(typeof(SerializationConstraintAttribute));
        // Every SerializationConstraintAttribute on the member must agree; the first one that
        // refuses drops the member entirely.
        for (int i = 0; i < attributes.Count; i++)
        {
            if (!((SerializationConstraintAttribute)attributes[i]).shouldSerialize(context, memberValue))
            {
                return;
            }
        }

        // The Equals(null) check also catches Unity objects that were destroyed but are still
        // referenced, since those compare equal to null.
        if (memberValue == null || memberValue.Equals(null))
        {
            return;
        }

        // An empty name on the Serialized attribute means the member's own name is the key.
        // deserializeFieldOrProperty derives the key the same way, so both sides depend on this
        // rule.
        string valueKey = memberInfo.Name;
        if (serializedAttribute.name != String.Empty)
        {
            valueKey = serializedAttribute.name;
        }


        if (memberValue is ISerialized serializedMemberValue)
        {
            // MonoBehaviours and members marked SerializedReference are stored by id only. If the
            // object cannot be referenced, nothing at all is written for it.
            if (serializedMemberValue is SerializedMonoBehaviour || serializedAttribute is SerializedReference)
            {
                if (serializedMemberValue.canBeReferenced())
                {
                    values.Add(valueKey, serializedMemberValue.getId());
                    return;
                }

                return;
            }
            else
            {
                // Passing memberInfoCache lets serialize omit "@type" when the member is marked
                // DontInstantiateNewWhenDeserializing.
                values.Add(valueKey, serialize(context, serializedMemberValue, memberInfoCache));
                return;
            }
        }
        else if (memberValue is ReferenceableMonoBehaviour refBehaviour)
        {
            // Referenceable behaviours are saved by reference name and looked up through
            // AssetManager on load.
            values.Add(valueKey, refBehaviour.getReferenceName());
            return;
        }
        else if (memberValue is IList memberAsList)
        {
            if (serializedAttribute is SerializedReference)
            {
                // The element type comes from the array's element type or from the first generic
                // argument, e.g. List<Foo> gives Foo.
                Type type = memberValue.GetType();
                Type listContentType = null;
                if (type.IsArray)
                {
                    listContentType = type.GetElementType();
                }
                else
                {
                    Type[] genericArguments = type.GetGenericArguments();
                    if (genericArguments.Length > 0)
                    {
                        listContentType = genericArguments[0];
                    }
                }

                if (listContentType == null || !typeof(ISerialized).IsAssignableFrom(listContentType))
                {
                    Debug.LogError("List content has to be of type ISerialized!");
                    return;
                }

                //serialize as ISerialized
                String[] stringValues = new string[memberAsList.Count];
                // Null or destroyed entries stay null in the id array, so each id keeps the index
                // of its item. The reference handler on load relies on this for arrays.
                for (int i = 0; i < memberAsList.Count; i++)
                {
                    if (memberAsList[i] != null && !memberAsList[i].Equals(null))
                    {
                        stringValues[i] = ((ISerialized)memberAsList[i]).getId();
                    }
                }

                values.Add(valueKey, stringValues);
                return;
            }

            //serialize as value
            values.Add(valueKey,
                memberAsList.Cast<object>().Select(serializedRef => serializeSimpleType(context, serializedRef))
                    .ToArray());

            return;
        }
        else if (memberValue is IDictionary memberAsDict && serializedAttribute is SerializedObjectDictionary)
        {
            // An empty dictionary is not written at all, so on load the member keeps its current
            // value.
            if (memberAsDict.Count == 0)
            {
                return;
            }

            Type[] genericArguments = memberValue.GetType().GetGenericArguments();
            // Keys must be strings because they become the keys of the saved dictionary. A type
            // without a second generic argument is rejected the same way.
            if (genericArguments.Length <= 1 || !typeof(string).IsAssignableFrom(genericArguments[0]))
            {
                Debug.LogError("Dictionary key has to be of type string!");
                return;
            }

            Dictionary<string, object> serializedDictionaryValues = new Dictionary<string, object>();

            foreach (DictionaryEntry dictionaryEntry in memberAsDict)
            {
                // Null values are skipped, so those keys are absent after a round trip.
                if (dictionaryEntry.Value != null && !dictionaryEntry.Value.Equals(null))
                {
                    object serializedValue;

                    // For object-valued dictionaries each entry picks its own form: an id for
                    // referenceable ISerialized values, otherwise a "@type" dictionary so the
                    // concrete type survives.
                    if (typeof(object) == genericArguments[1])
                    {
                        //handle objects that can be referenced only by id
                        if (dictionaryEntry.Value is ISerialized serializedDictObj &&
                            serializedDictObj.canBeReferenced())
                        {
                            serializedValue = serializedDictObj.getId();
                        }
                        else
                        {
                            serializedValue = serializeWithTypeInfo(context, dictionaryEntry.Value);
                        }
                    }
                    else
                    {
                        serializedValue = serializeSimpleType(context, dictionaryEntry.Value);
                    }

                    serializedDictionaryValues.Add((string)dictionaryEntry.Key, serializedValue);
                }
            }

            values.Add(valueKey, serializedDictionaryValues);
            return;
        }

        //serialize as simple type
        values.Add(valueKey, serializeSimpleType(context, memberValue));
    }

    /// <summary>
    /// Converts a value into a saveable form. Unity math types become float arrays, ISerialized
    /// objects become nested dictionaries, lists become object arrays, and string-keyed
    /// dictionaries become dictionaries. Anything else, e.g. an int or a string, is returned
    /// unchanged.
    /// </summary>
    public static object serializeSimpleType(SerializationContext context, object value)
    {
        if (value is Vector3)
        {
            return makeSerializable((Vector3)value);
        }

        if (value is Vector2)
        {
            return makeSerializable((Vector2)value);
        }

        if (value is Quaternion)
        {
            return makeSerializable((Quaternion)value);
        }

        if (value is Color)
        {
            return makeSerializable((Color)value);
        }

        if (value is ISerialized)
        {
            return serialize(context, (ISerialized)value);
        }

        if (value is IList valueAsList)
        {
            value.GetType().GetGenericArguments();

            object[] serializedArray = new object[valueAsList.Count];
            for (int i = 0; i < valueAsList.Count; i++)
            {
                object itemInList = valueAsList[i];
                object serializedListItem;

                //handle objects that can be referenced only by id
                if (itemInList is ISerialized itemAsSerialized && itemAsSerialized.canBeReferenced())
                {
                    // Referenceable items are written as their id string; every other item is
                    // wrapped with type information by serializeWithTypeInfo.
                    serializedListItem = itemAsSerialized.getId();
                }
                else
                {
                    serializedListItem = serializeWithTypeInfo(context, itemInList);
                }

                serializedArray[i] = serializedListItem;
            }

            return serializedArray;
        }
        else if (value is IDictionary valueAsDict)
        {
            // Dictionaries whose value type is primitive, such as Dictionary<string, int>, are
            // returned as they are, before the empty and key-type checks below.
            if (value.GetType().GetGenericArguments()[1].IsPrimitive)
            {
                return value;
            }

            if (valueAsDict.Count == 0)
            {
                // An empty non-primitive dictionary becomes null here, unlike the member path,
                // which leaves it out.
                return null;
            }

            Type[] genericArguments = value.GetType().GetGenericArguments();
            if (genericArguments.Length <= 1 || !typeof(string).IsAssignableFrom(genericArguments[0]))
            {
                Debug.LogError("Dictionary key has to be of type string!");
                return null;
            }

            Dictionary<string, object> serializedDictionaryValues = new Dictionary<string, object>();
            foreach (DictionaryEntry dictionaryEntry in valueAsDict)
            {
                object serializedValue;

                //handle objects that can be referenced only by id
                if (dictionaryEntry.Value is ISerialized objAsSerialized && objAsSerialized.canBeReferenced())
                {
                    serializedValue = objAsSerialized.getId();
                }
                else
                {
                    serializedValue = serializeWithTypeInfo(context, dictionaryEntry.Value);
                }

                serializedDictionaryValues.Add((string)dictionaryEntry.Key, serializedValue);
            }

            return serializedDictionaryValues;
        }

        return value;
    }

    public static Dictionary<string, object> serializeWithTypeInfo(SerializationContext context, object obj,
        ReflectionCache.MemberReflectionCache memberInfoCache = null)
    {
        if (obj is ISerialized serializedObject)
        {
            return serialize(context, serializedObject, memberInfoCache);
        }

        Dictionary<string, object> saveValues = new Dictionary<string, object>();

        string typeString;
        Type objectType = obj.GetType();
        //mods can't be referenced in the game's assembly, so they load it from the mod's assembly instead
        if (objectType.Assembly == Assembly.GetExecutingAssembly())
        {
            // A bare full name resolves on load only for types in this assembly, because
            // Type.GetType searches the calling assembly.
            typeString = objectType.FullName;
        }
        else
        {
            typeString = objectType.AssemblyQualifiedName;
        }

        saveValues.Add("@type", typeString);
        saveValues.Add("@value", serializeSimpleType(context, obj));

        return saveValues;
    }

    /// <summary>
    /// Call this for all ISerializedObjects.
    /// </summary>
    public static void deserialize(SerializationContext context, ISerialized serializedObject,
        Dictionary<string, object> values)
    {
        // Fills an existing instance from values in a fixed order: transform, beforeDeserialize
        // hook, reflected members, the object's own deserialize, the deserialized flag, id
        // registration and finally customization components.
        ReflectionCache.TypeReflectionCache typeCache = ReflectionCache.getTypeCache(serializedObject.GetType());

        //since serializedObject can both be a MonoBehaviour or a RawObject we have to check
        if (serializedObject is SerializedMonoBehaviour)
        {
            SerializedMonoBehaviour behaviour = (SerializedMonoBehaviour)serializedObject;

            SerializedPosition positionAttribute =
                (SerializedPosition)typeCache.attributeReflectionCache.getCustomAttribute(typeof(SerializedPosition));
            if (positionAttribute != null)
            {
                string positionAttributeName = positionAttribute.name;
                // Position and rotation are applied only when their keys are present, so data
                // saved without them leaves the transform unchanged.
                if (values.TryGetValue(positionAttributeName, out object position))
                {
                    behaviour.gameObject.transform.position = deserializeVector3(position);
                }
            }

            SerializedRotation rotationAttribute =
                (SerializedRotation)typeCache.attributeReflectionCache.getCustomAttribute(typeof(SerializedRotation));
            if (rotationAttribute != null)
            {
                string rotationAttributeName = rotationAttribute.name;
                if (values.TryGetValue(rotationAttributeName, out object rotation))
                {
                    behaviour.gameObject.transform.rotation = deserializeQuaternion(rotation);
                }
            }
        }

        IList<ReflectionCache.MemberReflectionCache> memberInfos = typeCache.getSerializedMembers();

        // The hook sees the raw values before any member is assigned.
        if (serializedObject is IBeforeDeserialize iBeforeDeserialize)
        {
            iBeforeDeserialize.beforeDeserialize(context, values);
        }

        for (int i = 0; i < memberInfos.Count; i++)
        {
            deserializeFieldOrProperty(context, serializedObject, values, memberInfos[i]);
        }

        // All members are assigned before the object's own deserialize runs, but references queued
        // as handlers are still unresolved at this point.
        serializedObject.deserialize(context, values);

        serializedObject.setIsDeserialized(true);

        // Only objects that are referenceable and have a saved "@id" are registered, which lets
        // queued reference handlers find them by that id.
        if (serializedObject.canBeReferenced() && values.TryGetValue("@id", out object refId))
        {
            Deserializer.Instance.addReferenceableObject(serializedObject, (String)refId);
        }

        //notify customizables
        if (serializedObject is SerializedMonoBehaviour serializedMonoBehaviour)
        {
            // Each customization block goes to the first component of its kind found by
            // GetComponent; data with no matching component is ignored.
            if (values.TryGetValue("@c", out object customColorData))
            {
                CustomColorsAbstract customColors = serializedMonoBehaviour.GetComponent<CustomColorsAbstract>();
                if (customColors != null)
                {
                    customColors.deserialize(context, customColorData);
                }
            }

            if (values.TryGetValue("@s", out object customSizeData))
            {
                CustomSize customSizes = serializedMonoBehaviour.GetComponent<CustomSize>();
                if (customSizes != null)
                {
                    customSizes.deserialize(context, customSizeData);
                }
            }

            if (values.TryGetValue("@pss", out object customParticleSettingsData))
            {
                CustomParticleSystemSettings customParticleSystemSettings = serializedMonoBehaviour.GetComponent<CustomParticleSystemSettings>();
                if (customParticleSystemSettings != null)
                {
                    customParticleSystemSettings.deserialize(context, customParticleSettingsData);
                }
            }
        }
    }

    /// <summary>
    /// Reads one member back from values and assigns it, choosing the path by the member's declared
    /// type rather than by the stored data. A member whose key is missing, or whose context
    /// constraint rejects the current context, is left untouched. Reference-typed members are set
    /// later by queued handlers, and lists and dictionaries may be filled into the existing
    /// instance when marked DontInstantiateNewWhenDeserializing.
    /// </summary>
    private static void deserializeFieldOrProperty(SerializationContext context, ISerialized serializedObject,
        Dictionary<string, object> values, ReflectionCache.MemberReflectionCache memberInfoCache)
    {
        MemberInfo memberInfo = memberInfoCache.memberInfo;

        Serialized serializedAttribute =
            (Serialized)memberInfoCache.attributeReflectionCache.getCustomAttribute(typeof(Serialized));
        if (serializedAttribute == null)
        {
            return;
        }

        SerializationContextConstraintAttribute contextConstraintAttribute =
            (SerializationContextConstraintAttribute)memberInfoCache.attributeReflectionCache
                .getCustomAttribute(typeof(SerializationContextConstraintAttribute));
        // Only the single SerializationContextConstraintAttribute found is consulted, and the
        // member is skipped when it rejects the context.
        if (contextConstraintAttribute != null && !contextConstraintAttribute.isValidContext(context))
        {
            return;
        }

        String valueKey = memberInfo.Name;
        if (serializedAttribute.name != String.Empty)
        {
            valueKey = serializedAttribute.name;
        }

        object value = null;
        // A missing key keeps the member's current value, e.g. the default from a field
        // initializer.
        if (!values.TryGetValue(valueKey, out value))
        {
            return;
        }

        Type objectType = null;

        if (memberInfo is PropertyInfo propertyInfo)
        {
            objectType = propertyInfo.PropertyType;
        }
        else if (memberInfo is FieldInfo fieldInfo)
        {
            objectType = fieldInfo.FieldType;
        }

        if (objectType == null)
        {
            return;
        }

        // ISerialized members take one of three paths and return here without reaching the common
        // assignment at the end.
        if (typeof(ISerialized).IsAssignableFrom(objectType))
        {
            if (typeof(SerializedMonoBehaviour).IsAssignableFrom(objectType) ||
                serializedAttribute is SerializedReference)
            {
                //resolve at the end, because referenced objects may not be instantiated yet
                Deserializer.Instance.addResolveReferenceHandler(new Deserializer.ResolveReference(delegate
                {
                    // The captured value is reassigned from the id string to the resolved object
                    // before it is set. This runs only when the handler fires, after this method
                    // has returned.
                    value = Deserializer.Instance.resolveReference<ISerialized>((string)value);
                    if (memberInfo is PropertyInfo info)
                    {
                        info.SetValue(serializedObject, value);
                    }
                    else if (memberInfo is FieldInfo fieldInfo)
                    {
                        fieldInfo.SetValue(serializedObject, value);
                    }
                }));
            }
            else if (Attribute.IsDefined(memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
            {
                // The existing instance is reused and filled in place, matching serialize, which
                // leaves out "@type" for such members.
                if (memberInfo is PropertyInfo info)
                {
                    ISerialized attribute = (ISerialized)info.GetValue(serializedObject);

                    deserialize(context, attribute, (Dictionary<string, object>)value);
                }
                else if (memberInfo is FieldInfo fieldInfo)
                {
                    ISerialized attribute = (ISerialized)fieldInfo.GetValue(serializedObject);

                    deserialize(context, attribute, (Dictionary<string, object>)value);
                }
            }
            else
            {
                // Otherwise a new instance is created from the saved "@type" and replaces the
                // member's value.
                value = deserializeWithTypeInfo(context, (Dictionary<string, object>)value);

                if (memberInfo is PropertyInfo info)
                {
                    info.SetValue(serializedObject, value);
                }
                else if (memberInfo is FieldInfo fieldInfo)
                {
                    fieldInfo.SetValue(serializedObject, value);
                }
            }

            return;
        }

        if (typeof(ReferenceableMonoBehaviour).IsAssignableFrom(objectType))
        {
            String key = (string)value;
            // The saved reference name is looked up through AssetManager.
            value = AssetManager.Instance.getReferenceableMonoBehaviour<ReferenceableMonoBehaviour>(key);
        }
        else if (typeof(IList).IsAssignableFrom(objectType))
        {
            if (serializedAttribute is SerializedReference)
            {
                //resolve references at the end, because IList references may not have been instantiated yet
                IList valueObject = null;
                // For reference lists, the member's current list or array is filled in place. If
                // it is null, no handler is queued and the member stays null.
                if (memberInfo is PropertyInfo info)
                {
                    valueObject = (IList)info.GetValue(serializedObject);
                }
                else if (memberInfo is FieldInfo fieldInfo)
                {
                    valueObject = (IList)fieldInfo.GetValue(serializedObject);
                }

                if (valueObject != null)
                {
                    Deserializer.Instance.addResolveReferenceHandler(new Deserializer.ResolveReference(delegate
                    {
                        List<object> valueList = (List<object>)value;
                        for (int i = 0; i < valueList.Count; i++)
                        {
                            string refId = (string)valueList[i];
                            ISerialized retrievedValue = null;
                            // A null id, saved from a null slot, stores null. An id that resolves
                            // to nothing logs a warning and is skipped.
                            if (refId != null)
                            {
                                retrievedValue = Deserializer.Instance.resolveReference<ISerialized>(refId);
                                if (retrievedValue == null)
                                {
                                    Debug.LogWarning("The object with id " + refId + " referenced by list \"" +
                                                     valueKey + "\" doesn't exist. Skipping.");
                                    continue;
                                }
                            }

                            //Handle array or list differently
                            if (objectType.IsArray)
                            {
                                // Arrays are written by index, so the existing array must already
                                // be at least as long as the saved id list. Lists are appended to,
                                // after whatever they already hold.
                                valueObject[i] = retrievedValue;
                            }
                            else
                            {
                                valueObject.Add(retrievedValue);
                            }
                        }
                    }));
                }

                return;
            }

            if (objectType.IsArray)
            {
                List<object> serializedList = (List<object>)value;
                Type arrayTypeInList = objectType.GetElementType();
                // Arrays are rebuilt at the saved length, and each element is converted by
                // deserializeSimpleType using the array's element type.
                Array deserializedArrayValues = Array.CreateInstance(arrayTypeInList, serializedList.Count);

                for (int i = 0; i < deserializedArrayValues.Length; i++)
                {
                    deserializedArrayValues.SetValue(
                        deserializeSimpleType(context, serializedList[i], arrayTypeInList), i);
                }

                value = deserializedArrayValues;
            }
            else
            {
                Type genericListType = objectType.GetGenericArguments()[0];
                IList deserializedListValues = null;

                // With DontInstantiateNewWhenDeserializing, the current list is reused and new
                // items are appended to it; otherwise a new List of the generic argument type is
                // created.
                if (Attribute.IsDefined(memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
                {
                    if (memberInfo is PropertyInfo)
                    {
                        deserializedListValues = (IList)((PropertyInfo)memberInfo).GetValue(serializedObject);
                    }
                    else if (memberInfo is FieldInfo)
                    {
                        deserializedListValues = (IList)((FieldInfo)memberInfo).GetValue(serializedObject);
                    }
                }
                else
                {
                    deserializedListValues = createGenericList(genericListType);
                }

                foreach (object serializedListValue in (List<object>)value)
                {
                    object deserializedListObject = deserializeSimpleType(context, serializedListValue, genericListType);

                    // Items that convert to null are dropped, so the loaded list can be shorter
                    // than the saved one.
                    if (deserializedListObject != null)
                    {
                        deserializedListValues.Add(deserializedListObject);
                    }
                }

                value = deserializedListValues;
            }
        }
        else if (typeof(IDictionary).IsAssignableFrom(objectType))
        {
            // Assumes a generic dictionary with key and value type arguments; the saved form
            // always has string keys.
            Type genericDictionaryKeyType = objectType.GetGenericArguments()[0];
            Type genericDictionaryValueType = objectType.GetGenericArguments()[1];

            IDictionary deserializedDictionaryValues = null;

            if (Attribute.IsDefined(memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
            {
                if (memberInfo is PropertyInfo)
                {
                    deserializedDictionaryValues = (IDictionary)((PropertyInfo)memberInfo).GetValue(serializedObject);
                }
                else if (memberInfo is FieldInfo)
                {
                    deserializedDictionaryValues = (IDictionary)((FieldInfo)memberInfo).GetValue(serializedObject);
                }
            }
            else
            {
                deserializedDictionaryValues = createGenericDictionary(genericDictionaryKeyType,
                    genericDictionaryValueType);
            }

            foreach (KeyValuePair<string, object> dictionaryEntry in (Dictionary<string, object>)value)
            {
                // Object-valued dictionaries hold either id strings, resolved later, or "@type"
                // dictionaries, built now. Entries of any other saved form are skipped.
                if (typeof(object) == genericDictionaryValueType)
                {
                    if (dictionaryEntry.Value is string)
                    {
                        Deserializer.Instance.addResolveReferenceHandler(new Deserializer.ResolveReference(
                            delegate
                            {
                                ISerialized serialized =
                                    Deserializer.Instance.resolveReference<ISerialized>((String)dictionaryEntry.Value);
                                if (serialized == null)
                                {
                                    Debug.LogWarning("The object with id " + dictionaryEntry.Value +
                                                     " referenced by dictionary \"" + valueKey +
                                                     "\" doesn't exist. Skipping.");
                                }

                                // Runs when the handler fires and adds the key even when the
                                // reference was not found, so that entry holds null. It writes
                                // into the same dictionary instance that was assigned to the
                                // member.
                                deserializedDictionaryValues.Add(dictionaryEntry.Key, serialized);
                            }));
                    }
                    else if (dictionaryEntry.Value is Dictionary<string, object> dictionaryValue)
                    {
                        deserializedDictionaryValues.Add(dictionaryEntry.Key,
                            deserializeWithTypeInfo(context, dictionaryValue));
                    }
                }
                else
                {
                    // Typed dictionaries convert both key and value. For example, a saved number 5
                    // for an int value type comes back as 5 through Convert.ChangeType.
                    deserializedDictionaryValues.Add(
                        deserializeSimpleType(context, dictionaryEntry.Key, genericDictionaryKeyType),
                        deserializeSimpleType(context, dictionaryEntry.Value, genericDictionaryValueType));
                }
            }

            value = deserializedDictionaryValues;
        }
        else
        {
            value = deserializeSimpleType(context, value, objectType);
        }

        // Every path that did not return above assigns the converted value here, replacing the
        // member's previous value.
        if (memberInfo is PropertyInfo)
        {
            ((PropertyInfo)memberInfo).SetValue(serializedObject, value);
        }
        else if (memberInfo is FieldInfo)
        {
            ((FieldInfo)memberInfo).SetValue(serializedObject, value);
        }
    }

    /// <summary>
    /// Converts saved data to the given type by checking cases in order: Unity math types, enums,
    /// non-MonoBehaviour ISerialized objects, IConvertible values, lists, dictionaries, then the
    /// raw value. The order matters, because any IConvertible value such as a number or string is
    /// converted before the list and dictionary cases are reached.
    /// </summary>
    public static object deserializeSimpleType(SerializationContext context, object value, Type type)
    {
        if (typeof(Vector3).IsAssignableFrom(type))
        {
            return deserializeVector3(value);
        }

        if (typeof(Vector2).IsAssignableFrom(type))
        {
            return deserializeVector2(value);
        }

        if (typeof(Quaternion).IsAssignableFrom(type))
        {
            return deserializeQuaternion(value);
        }

        if (typeof(Color).IsAssignableFrom(type))
        {
            return deserializeColor(value);
        }

        if (type.IsEnum)
        {
            // Enums are saved by name. A name not defined on the enum logs a warning and yields
            // the enum's zero value, e.g. an unknown name for an enum with members A = 0 and B = 1
            // gives A.
            if (!Enum.IsDefined(type, (string)value))
            {
                object defaultEnumValue = Activator.CreateInstance(type);
                Debug.LogWarning("Enum value " + value + " doesn't exist for type " + type + " - returning default value of " + defaultEnumValue + " instead");
                return defaultEnumValue;
            }

            return Enum.Parse(type, (string)value);
        }

        // MonoBehaviour types are excluded here because they are restored through prefabs and
        // references, not through deserializeWithTypeInfo.
        if (value != null && typeof(ISerialized).IsAssignableFrom(type) && !typeof(SerializedMonoBehaviour).IsAssignableFrom(type))
        {
            return deserializeWithTypeInfo(context, (Dictionary<string, object>)value);
        }

        if (value != null && value is IConvertible)
        {
            // Convert.ChangeType turns numbers into the target numeric type, e.g. a saved 3.0 for
            // an int gives 3. Strings and bools pass through the same call.
            return Convert.ChangeType(value, type);
        }

        if (typeof(IList).IsAssignableFrom(type))
        {
            if (type.IsArray)
            {
                // Array entries must each be a "@type" dictionary; id strings are only handled for
                // lists below.
                List<object> serializedList = (List<object>)value;
                Array deserializedArrayValues = Array.CreateInstance(type.GetElementType(), serializedList.Count);

                for (int i = 0; i < deserializedArrayValues.Length; i++)
                {
                    deserializedArrayValues.SetValue(
                        deserializeWithTypeInfo(context, (Dictionary<string, object>)serializedList[i]), i);
                }

                return deserializedArrayValues;
            }
            else
            {
                Type genericListType = type.GetGenericArguments()[0];
                IList deserializedListValues = createGenericList(genericListType);

                foreach (object serializedListObject in (List<object>)value)
                {
                    // Strings in a list of ISerialized elements are ids, resolved by a queued
                    // handler that appends to the list later. Those items therefore land after the
                    // ones built immediately, and missing ids add null.
                    if (typeof(ISerialized).IsAssignableFrom(genericListType) &&
                        serializedListObject is string)
                    {
                        Deserializer.Instance.addResolveReferenceHandler(new Deserializer.ResolveReference(
                            delegate
                            {
                                ISerialized serialized = Deserializer.Instance.resolveReference<ISerialized>(
                                    (string)serializedListObject);
                                if (serialized == null)
                                {
                                    Debug.LogWarning("The object with id " + serializedListObject +
                                                     " referenced by a list doesn't exist. Skipping.");
                                }

                                deserializedListValues.Add(serialized);
                            }));
                    }
                    else
                    {
                        deserializedListValues.Add(
                            deserializeWithTypeInfo(context, (Dictionary<string, object>)serializedListObject));
                    }
                }

                return deserializedListValues;
            }
        }
        else if (typeof(IDictionary).IsAssignableFrom(type) &&
                 !type.GetGenericArguments()[1].IsPrimitive)
        {
            // Each saved value must be a "@type" dictionary. Primitive-valued dictionaries skip
            // this branch and are returned in their saved form below.
            Type genericDictionaryKeyType = type.GetGenericArguments()[0];
            Type genericDictionaryValueType = type.GetGenericArguments()[1];

            IDictionary deserializedDictionaryValues = createGenericDictionary(genericDictionaryKeyType, genericDictionaryValueType);

            foreach (KeyValuePair<string, object> dictionaryEntry in (Dictionary<string, object>)value)
            {
                deserializedDictionaryValues.Add(dictionaryEntry.Key,
                    deserializeWithTypeInfo(context, (Dictionary<string, object>)dictionaryEntry.Value));
            }

            return deserializedDictionaryValues;
        }
        else if (value != null)
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Creates an empty List&lt;T&gt; for a runtime element type, e.g. typeof(int) gives a new
    /// List&lt;int&gt; viewed as IList.
    /// </summary>
    private static IList createGenericList(Type typeInList)
    {
        return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeInList));
    }

    /// <summary>
    /// Creates an empty Dictionary&lt;TKey, TValue&gt; for runtime key and value types, viewed as
    /// IDictionary.
    /// </summary>
    private static IDictionary createGenericDictionary(Type dictionaryKeyType, Type dictionaryValueType)
    {
        return (IDictionary)Activator.CreateInstance(
            typeof(Dictionary<,>).MakeGenericType(dictionaryKeyType, dictionaryValueType));
    }

    /// <summary>
    /// Returns the next id as a decimal string. The counter is incremented first, so the first id
    /// is "1". While a save is in progress, a MonoBehaviour asking for an id is also registered
    /// once with GameController.
    /// </summary>
    public static string nextId(ISerialized forItem)
    {
        if (GameController.Instance.isSavingGame && forItem is SerializedMonoBehaviour && 
            !GameController.Instance.hasSerializedObject((SerializedMonoBehaviour)forItem))
        {
            GameController.Instance.addSerializedObject((SerializedMonoBehaviour)forItem);
        }

        id++;
        return id.ToString();
    }
}
