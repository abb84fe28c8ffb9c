// Stand-in for Mirror, written from this tree's callers: the event raised for every message the
// server sends, with the size the message would have on the wire.
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Reports the messages the server sends.
    /// </summary>
    public static class NetworkDiagnostics
    {
        /// <summary>One send: a message, how large it is and to how many connections it went.</summary>
        public readonly struct MessageInfo
        {
            /// <summary>The size of one copy of the message, in bytes.</summary>
            public readonly int bytes;

            /// <summary>How many connections the message went to.</summary>
            public readonly int count;

            internal MessageInfo(int bytes, int count)
            {
                this.bytes = bytes;
                this.count = count;
            }
        }

        /// <summary>Raised for every message the server sends.</summary>
        public static event Action<MessageInfo> OutMessageEvent;

        /// <summary>Raises <see cref="OutMessageEvent"/> for a message sent to *count* connections.</summary>
        internal static void OnSend(object message, int count)
        {
            Action<MessageInfo> listeners = OutMessageEvent;
            if (listeners == null || count <= 0) return;
            listeners(new MessageInfo(SizeOf(message), count));
        }

        /// <summary>
        /// The bytes a message takes when written field by field: a two-byte message id, then each
        /// public field (numbers at their width, strings as a length and their UTF-8 bytes, arrays
        /// as a count and their elements, nested structs field by field, networked objects by id).
        /// </summary>
        internal static int SizeOf(object message)
        {
            return 2 + SizeOfValue(message, 0);
        }

        private static int SizeOfValue(object value, int depth)
        {
            if (value == null) return 1;
            if (depth > 8) return 0;
            Type type = value.GetType();
            if (type.IsEnum) type = Enum.GetUnderlyingType(type);
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte)) return 1;
            if (type == typeof(short) || type == typeof(ushort) || type == typeof(char)) return 2;
            if (type == typeof(int) || type == typeof(uint) || type == typeof(float)) return 4;
            if (type == typeof(long) || type == typeof(ulong) || type == typeof(double)) return 8;
            if (type == typeof(decimal)) return 16;
            if (type == typeof(string)) return 4 + Encoding.UTF8.GetByteCount((string)value);
            if (value is NetworkIdentity) return 4;
            if (value is UnityEngine.Object) return 4;
            if (value is IEnumerable items)
            {
                int total = 4;
                foreach (object item in items) total += SizeOfValue(item, depth + 1);
                return total;
            }
            int size = 0;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                size += SizeOfValue(field.GetValue(value), depth + 1);
            return size;
        }
    }
}
