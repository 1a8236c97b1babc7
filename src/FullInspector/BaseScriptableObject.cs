/*
 * Fixes the generic BaseScriptableObject's serializer type argument to BinaryFormatterSerializer
 * for subclasses.
 */
using UnityEngine;

namespace FullInspector {
    public abstract class BaseScriptableObject : BaseScriptableObject<BinaryFormatterSerializer> {
    }
}
