/*
 * Stores a 3D grid in one flat array, with x as the outermost index and z as the innermost. For
 * saving, the array is written with protobuf-net and stored as a Base64 string under the key
 * "data". It cannot be referenced and has no id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FlatArray3D<T> : ISerialized
{
        private T[] data;

        [Serialized] public int xSize { get; private set; }

        [Serialized] public int ySize { get; private set; }

        [Serialized] public int zSize { get; private set; }

        /// <summary>
        /// Leaves data null until deserialize fills it.
        /// </summary>
        public FlatArray3D()
        {
        }

        public FlatArray3D(int xSize, int ySize, int zSize)
        {
                this.xSize = xSize;
                this.ySize = ySize;
                this.zSize = zSize;
                data = new T[xSize * ySize * zSize];
        }

        public T this[int x, int y, int z]
        {
                // Example: with ySize 3 and zSize 4, [1, 2, 3] maps to 12+8+3 = 23. Only the flat
                // index is range-checked.
                get => data[x * ySize * zSize + y * zSize + z];
                set => data[x * ySize * zSize + y * zSize + z] = value;
        }

        public void copyFrom(FlatArray3D<T> other)
        {
                // Copies the whole of other's array, so this array must be at least as long as
                // other's.
                Array.Copy(other.data, data, other.data.Length);
        }

        public void serialize(SerializationContext context, Dictionary<string, object> values)
        {
                using (var _movestream = new MemoryStream())
                {
                        ProtoBuf.Serializer.Serialize(_movestream, data);
                        _movestream.Flush();
                        _movestream.Position = 0;
                        values.Add("data", System.Convert.ToBase64String(_movestream.ToArray()));
                }
        }

        public void deserialize(SerializationContext context, Dictionary<string, object> values)
        {
                // Only the array is restored here; this method leaves the three sizes untouched.
                using (var _moveastreamdata = new MemoryStream(System.Convert.FromBase64String((string) values["data"])))
                {
                        _moveastreamdata.Seek(0, SeekOrigin.Begin);
                        data = ProtoBuf.Serializer.Deserialize<T[]>(_moveastreamdata);
                }
        }

        public bool canBeReferenced()
        {
                return false;
        }

        public string getReferenceName()
        {
                return GetType().ToString();
        }

        public string getId()
        {
                return string.Empty;
        }

        public void setIsDeserialized(bool value)
        {
        }
}
