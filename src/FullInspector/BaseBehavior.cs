/*
 * Fixes the generic BaseBehavior's serializer type argument to BinaryFormatterSerializer for
 * subclasses.
 */
using UnityEngine;

namespace FullInspector {
    public abstract class BaseBehavior : BaseBehavior<BinaryFormatterSerializer> {
    }
}
