/*
 * Stores a 2D grid in one flat array, with x as the outer index and y as the inner index. For
 * saving, the array is written with protobuf-net and stored as a Base64 string under the key
 * "data". It cannot be referenced and has no id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FlatArray2D<T> : ISerialized
{
        private T[] data;

        [Serialized] public int xSize { get; private set; }

        [Serialized] public int ySize { get; private set; }

        /// <summary>
        /// Leaves data null until deserialize fills it.
        /// </summary>
        public FlatArray2D()
        {
        }

        public FlatArray2D(int xSize, int ySize)
        {
                this.xSize = xSize;
                this.ySize = ySize;
                data = new T[xSize * ySize];
        }

        public FlatArray2D(FlatArray2D<T> copyFrom)
        {
                xSize = copyFrom.xSize;
                ySize = copyFrom.ySize;
                data = new T[xSize * ySize];
                this.copyFrom(copyFrom);
        }

        /// <summary>
        /// Copies xSize * ySize elements, so the source array must hold at least that many.
        /// </summary>
        public void copyFrom(FlatArray2D<T> copyFrom)
        {
                Array.Copy(copyFrom.data, data, xSize * ySize);
        }

        public T this[int x, int y]
        {
                // Example: with ySize 4, [2, 1] maps to 2*4+1 = 9. Only the flat index is
                // range-checked, so [0, 4] silently reaches the same cell as [1, 0].
                get => data[x * ySize + y];
                set => data[x * ySize + y] = value;
        }

        public void serialize(SerializationContext context, Dictionary<string, object> values)
        {
                using (var _movestream = new MemoryStream())
                {
                        // protobuf-net writes the array into the stream, and ToArray takes all of
                        // its bytes regardless of the stream position.
                        ProtoBuf.Serializer.Serialize(_movestream, data);
                        _movestream.Flush();
                        _movestream.Position = 0;
                        values.Add("data", System.Convert.ToBase64String(_movestream.ToArray()));
                }
        }

        /// <summary>
        /// Only the array is restored here; this method leaves xSize and ySize untouched.
        /// </summary>
        public void deserialize(SerializationContext context, Dictionary<string, object> values)
        {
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
