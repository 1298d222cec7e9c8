// Stand-in for UnityEngine.Hash128 (headless: a 128-bit value parsed from and printed as 32 hex digits).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        [SerializeField] ulong u64_0;
        [SerializeField] ulong u64_1;

        public bool isValid
        {
            get { return u64_0 != 0 || u64_1 != 0; }
        }

        public static Hash128 Parse(string hashString)
        {
            var result = new Hash128();
            if (string.IsNullOrEmpty(hashString)) return result;
            var hex = hashString.Trim();
            if (hex.Length > 32) hex = hex.Substring(0, 32);
            hex = hex.PadRight(32, '0');
            var bytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                byte b;
                bytes[i] = byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b) ? b : (byte)0;
            }
            result.u64_0 = BitConverter.ToUInt64(bytes, 0);
            result.u64_1 = BitConverter.ToUInt64(bytes, 8);
            return result;
        }

        public override string ToString()
        {
            var bytes = new byte[16];
            Array.Copy(BitConverter.GetBytes(u64_0), 0, bytes, 0, 8);
            Array.Copy(BitConverter.GetBytes(u64_1), 0, bytes, 8, 8);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public bool Equals(Hash128 other)
        {
            return u64_0 == other.u64_0 && u64_1 == other.u64_1;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 && Equals((Hash128)obj);
        }

        public override int GetHashCode()
        {
            return u64_0.GetHashCode() ^ u64_1.GetHashCode();
        }

        public static bool operator ==(Hash128 a, Hash128 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Hash128 a, Hash128 b)
        {
            return !a.Equals(b);
        }
    }
}
