// Stand-in for CodeStage Anti-Cheat's ObscuredFloat: a float whose bits are kept XOR-ed with a key, same value outside.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredFloat
    {
        static int cryptoKey = 230887;

        [SerializeField] int currentCryptoKey;
        [SerializeField] int hiddenValue;

        ObscuredFloat(float value, int key)
        {
            currentCryptoKey = key;
            hiddenValue = BitConverter.ToInt32(BitConverter.GetBytes(value), 0) ^ key;
        }

        float Value => BitConverter.ToSingle(BitConverter.GetBytes(hiddenValue ^ currentCryptoKey), 0);

        /// <summary>Re-hides the value under a new random key; the value stays.</summary>
        public void RandomizeCryptoKey()
        {
            this = new ObscuredFloat(Value, UnityEngine.Random.Range(100000, 999999));
        }

        /// <summary>Re-hides the value under the type's current key; the value stays.</summary>
        public void ApplyNewCryptoKey()
        {
            this = new ObscuredFloat(Value, cryptoKey);
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value, cryptoKey);
        public static implicit operator float(ObscuredFloat value) => value.Value;

        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is ObscuredFloat o ? o.Value.Equals(Value) : obj is float f && f.Equals(Value);
        public override int GetHashCode() => Value.GetHashCode();
    }
}
