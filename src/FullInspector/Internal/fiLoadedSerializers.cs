using System;
using FullInspector.Serializers.FullSerializer;
using FullInspector.Serializers.Formatter;
using FullInspector.Serializers.ProtoBufNet;

namespace FullInspector.Internal {
    public class fiLoadedSerializers : fiILoadedSerializers {
        /// <summary>
        /// The default serializer (eg, the first in the AllLoadedSerializerProviders list)
        /// </summary>
        public Type DefaultSerializerProvider {
            get {
                // Keep this equal to the first entry of AllLoadedSerializerProviders.
                return typeof(BinaryFormatterMetadata);
            }
        }

        /// <summary>
        /// List of all serializers that we want to use. This list should be ordered so that the
        /// more reliable ones come first.
        /// </summary>
        public Type[] AllLoadedSerializerProviders {
            get {
                // A fresh array is returned on each read, so changes by callers never affect later
                // reads.
                return new Type[] {
                    typeof(BinaryFormatterMetadata),
                    typeof(FullSerializerMetadata),
                    typeof(ProtoBufNetMetadata)
                };
            }
        }
    }
}
