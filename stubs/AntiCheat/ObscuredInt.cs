// Stand-in for CodeStage Anti-Cheat's ObscuredInt: an int kept XOR-ed with a key in memory, same value outside.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        /// <summary>
        /// Every value is hidden under this one key; unlike the library's ObscuredInt, this stub
        /// has no RandomizeCryptoKey to re-key an instance.
        /// </summary>
        static int cryptoKey = 618203;

        [SerializeField] int currentCryptoKey;
        [SerializeField] int hiddenValue;

        ObscuredInt(int value, int key)
        {
            currentCryptoKey = key;
            hiddenValue = value ^ key;
        }

        int Value => hiddenValue ^ currentCryptoKey;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value, cryptoKey);
        public static implicit operator int(ObscuredInt value) => value.Value;

        public override string ToString() => Value.ToString();
        public string ToString(string format) => Value.ToString(format);
        public override bool Equals(object obj) => obj is ObscuredInt o ? o.Value == Value : obj is int i && i == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
