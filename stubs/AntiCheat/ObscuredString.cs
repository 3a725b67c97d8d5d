// Stand-in for CodeStage Anti-Cheat's ObscuredString: a string kept XOR-ed with a key in memory, same text outside.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public sealed class ObscuredString
    {
        /// <summary>
        /// Every instance shares this fixed key, while the library's ObscuredString keeps a key per
        /// instance that can be changed.
        /// </summary>
        const string cryptoKey = "k7Qz";

        readonly char[] hiddenValue;

        ObscuredString(string value)
        {
            hiddenValue = Xor(value);
        }

        static char[] Xor(string text)
        {
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ cryptoKey[i % cryptoKey.Length]);
            return chars;
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);
        public static implicit operator string(ObscuredString value) => value == null ? null : new string(Xor(new string(value.hiddenValue)));

        public override string ToString() => this;
        public override bool Equals(object obj) => obj is ObscuredString o ? (string)o == (string)this : obj is string s && s == (string)this;
        public override int GetHashCode() => ((string)this).GetHashCode();
    }
}
