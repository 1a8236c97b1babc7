// Stand-in for the FullInspector editor extension: declarations only, so that the vendored fragments in
// src/FullInspector compile. Nothing in the game calls them.
using System;
using UnityEngine;

namespace FullInspector
{
    public class BinaryFormatterSerializer
    {
    }

    public abstract class BaseBehavior<TSerializer> : MonoBehaviour
    {
    }

    public abstract class BaseScriptableObject<TSerializer>
    {
    }

    public interface fiILoadedSerializers
    {
        Type DefaultSerializerProvider { get; }
        Type[] AllLoadedSerializerProviders { get; }
    }
}

namespace FullInspector.Serializers.Formatter
{
    public class BinaryFormatterMetadata
    {
    }
}

namespace FullInspector.Serializers.FullSerializer
{
    public class FullSerializerMetadata
    {
    }
}

namespace FullInspector.Serializers.ProtoBufNet
{
    public class ProtoBufNetMetadata
    {
    }
}
