/*
 * Caches reflection lookups for the lifetime of the process, with nothing ever removed. A lazily
 * created singleton maps each Type to a TypeReflectionCache, which lists that type's properties
 * and fields marked with the Serialized attribute. Each type and listed member owns an
 * AttributeReflectionCache that remembers attribute queries by attribute type. All of this is
 * built on first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class ReflectionCache
{
    private static ReflectionCache __instance;

    private Dictionary<Type, ReflectionCache.TypeReflectionCache> typeCache = new Dictionary<Type, ReflectionCache.TypeReflectionCache>();

    private ReflectionCache()
    {
    }

    public static ReflectionCache.TypeReflectionCache getTypeCache(Type type)
    {
        if (ReflectionCache.__instance == null)
        {
            ReflectionCache.__instance = new ReflectionCache();
        }
        if (!ReflectionCache.__instance.typeCache.ContainsKey(type))
        {
            ReflectionCache.__instance.typeCache.Add(type, new ReflectionCache.TypeReflectionCache(type));
        }
        return ReflectionCache.__instance.typeCache[type];
    }

    private static IEnumerable<FieldInfo> GetAllFields(Type t)
    {
        if (t == null)
        {
            return Enumerable.Empty<FieldInfo>();
        }
        // DeclaredOnly plus recursion over BaseType returns each level's own members once,
        // including private base-class fields that one GetFields call on the derived type leaves
        // out. Derived members come first, and the walk ends when BaseType is null.
        BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
        return t.GetFields(bindingAttr).Concat(ReflectionCache.GetAllFields(t.BaseType));
    }

    private static IEnumerable<PropertyInfo> GetAllProperties(Type t)
    {
        if (t == null)
        {
            return Enumerable.Empty<PropertyInfo>();
        }
        BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
        return t.GetProperties(bindingAttr).Concat(ReflectionCache.GetAllProperties(t.BaseType));
    }

    public class TypeReflectionCache
    {
        public TypeReflectionCache(Type type)
        {
            this.type = type;
            // Type derives from MemberInfo, so the type's own attributes are cached just like a
            // member's.
            this.attributeReflectionCache = new ReflectionCache.AttributeReflectionCache(type);
        }

        public ReflectionCache.AttributeReflectionCache attributeReflectionCache { get; private set; }

        public IList<ReflectionCache.MemberReflectionCache> getSerializedMembers()
        {
            // Built on the first call and reused afterwards, with properties listed before fields.
            // An auto-property marked [Serialized], such as RandomState._seed1, appears once,
            // because the attribute sits on the property and not on its backing field.
            if (this.serializedMembers == null)
            {
                this.serializedMembers = new List<ReflectionCache.MemberReflectionCache>();
                foreach (PropertyInfo memberInfo in ReflectionCache.GetAllProperties(this.type))
                {
                    this.addToSerializedMembersList(memberInfo);
                }
                foreach (FieldInfo memberInfo2 in ReflectionCache.GetAllFields(this.type))
                {
                    this.addToSerializedMembersList(memberInfo2);
                }
            }
            return this.serializedMembers;
        }

        private void addToSerializedMembersList(MemberInfo memberInfo)
        {
            if (!Attribute.IsDefined(memberInfo, typeof(Serialized)))
            {
                return;
            }
            this.serializedMembers.Add(new ReflectionCache.MemberReflectionCache(memberInfo));
        }

        private List<ReflectionCache.MemberReflectionCache> serializedMembers;

        private Type type;
    }

    public class MemberReflectionCache
    {
        public MemberReflectionCache(MemberInfo memberInfo)
        {
            this.memberInfo = memberInfo;
            this.attributeReflectionCache = new ReflectionCache.AttributeReflectionCache(memberInfo);
        }

        public MemberInfo memberInfo { get; private set; }

        public ReflectionCache.AttributeReflectionCache attributeReflectionCache { get; private set; }
    }

    public class AttributeReflectionCache
    {
        public AttributeReflectionCache(MemberInfo memberInfo)
        {
            this.memberInfo = memberInfo;
        }

        public Attribute[] getCustomAttributes(Type type)
        {
            return this.getCachedAttributes(type);
        }

        public Attribute getCustomAttribute(Type type)
        {
            Attribute[] cachedAttributes = this.getCachedAttributes(type);
            if (cachedAttributes.Length != 0)
            {
                return cachedAttributes[0];
            }
            return null;
        }

        private Attribute[] getCachedAttributes(Type type)
        {
            // Absent attributes are cached as an empty array, so IsDefined runs once per attribute
            // type. Callers receive the cached array itself, so changing its items changes later
            // results.
            if (!this.attributeCache.ContainsKey(type))
            {
                if (Attribute.IsDefined(this.memberInfo, type))
                {
                    this.attributeCache.Add(type, Attribute.GetCustomAttributes(this.memberInfo, type));
                }
                else
                {
                    this.attributeCache.Add(type, new Attribute[0]);
                }
            }
            return this.attributeCache[type];
        }

        private MemberInfo memberInfo;

        private Dictionary<Type, Attribute[]> attributeCache = new Dictionary<Type, Attribute[]>();
    }
}
