// Stand-in for CodeStage Anti-Cheat's ObscuredPrefs: PlayerPrefs entries whose keys and values are stored XOR-ed and Base64-coded.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        const string cryptoKey = "Rb3tW9";

        static string Encode(string text)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
        }

        static string Decode(string coded)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(coded)));
        }

        static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)cryptoKey[i % cryptoKey.Length];
            return bytes;
        }

        /// <summary>An entry under the key, stored obscured or as a plain PlayerPrefs entry.</summary>
        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(Encode(key)) || PlayerPrefs.HasKey(key);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(Encode(key));
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(Encode(key), Encode(value));
        }

        /// <summary>
        /// A plain PlayerPrefs entry under the key is not read here and gives defaultValue; the
        /// library's ObscuredPrefs reads such an unobscured entry.
        /// </summary>
        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.HasKey(Encode(key)) ? Decode(PlayerPrefs.GetString(Encode(key))) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            SetString(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return HasKey(key) ? float.Parse(GetString(key), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
