/*
 * Declares JSON contracts: strategies that skip fields or classes, per-type serializers and
 * deserializers, and contexts for nested values. Thanks to the variance markers, a serializer for
 * a base type also serves derived types. A deserializer for a derived type also serves where one
 * for its base is expected.
 */
using System;

namespace com.google.gson
{
    public interface ExclusionStrategy
    {
        bool ShouldSkipField(FieldAttributes f);
        bool ShouldSkipClass(Type clazz);
    }

    public interface JsonDeserializationContext
    {
        object Deserialize(JsonElement json, Type typeOfT);
    }

    public interface JsonDeserializer<out T>
    {
        T Deserialize(JsonElement json, Type typeOfT, JsonDeserializationContext context);
    }

    public interface JsonSerializationContext
    {
        JsonElement Serialize(object src);
        JsonElement Serialize(object src, Type typeOfSrc);
    }

    public interface JsonSerializer<in T>
    {
        JsonElement Serialize(T src, Type typeOfSrc, JsonSerializationContext context);
    }
}
