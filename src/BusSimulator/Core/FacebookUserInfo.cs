/*
 * Holds a player's Facebook profile fields and moves them between three stores: PlayFab user data
 * under FB_ keys, Unity PlayerPrefs, and JSON. GetKeys defines the key order that GetDictionary
 * and ConvertFromDictionary both index by position. Because of that, the first five keys must stay
 * aligned with Name, Gender, Locale, Email and Birthday. Reset clears the fields and can also
 * remove the locally saved profile picture.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.IO;
using BusSimulator.BackendController;

// Encapsulation for PlayerData
namespace BusSimulator.Core
{
    [System.Serializable]
    public class FacebookUserInfo : IPlayerData<FacebookUserInfo>
    {
        public const string prefix = "FB_";

        public string Name;
        public string Gender;
        public string Locale;
        public string Email;
        public string Birthday;

        /// <summary>
        /// Starts every field as an empty string, so a fresh instance has no null fields.
        /// </summary>
        public FacebookUserInfo()
        {
            this.Name = string.Empty;
            this.Gender = string.Empty;
            this.Locale = string.Empty;
            this.Email = string.Empty;
            this.Birthday = string.Empty;
        }

        public FacebookUserInfo(string name, string gender, string locale, string picturePath, string email, string birthday)
        {
            Debug.Log("set facebook data");

            this.Name = name;
            this.Gender = gender;
            this.Locale = locale;
            this.Email = email;
            this.Birthday = birthday;

            if (AccountController.Instance.PlayerName.Equals(AccountController.Instance.DefaultPlayerName))
            {
            }
            else
            {
                Debug.Log("tidak set nama dari fb");
            }
        }

        /// <summary>
        /// Logout
        /// Reset all data
        /// </summary>
        public void Reset(bool deletePicture)
        {
            Debug.Log("Reset FB data");

            Name = string.Empty;
            Gender = string.Empty;
            Locale = string.Empty;
            Email = string.Empty;
            Birthday = string.Empty;

            // With deletePicture set, the UI is sent a null picture, and ProfilePicture.png under
            // persistentDataPath is deleted. File.Delete does not throw when the file is already
            // gone.
            if (deletePicture)
            {
                EventManager.TriggerEvent<UIEvent.SetProfilePictureFromFB>(new UIEvent.SetProfilePictureFromFB(null));
                string filePath = Application.persistentDataPath + "/ProfilePicture.png";
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Writes the five fields under their own PlayerPrefs keys, which differ from the FB_ user
        /// data keys, and flushes them to disk with Save.
        /// </summary>
        public void SaveToPlayerPref()
        {
            PlayerPrefs.SetString("FBname", Name);
            PlayerPrefs.SetString("FBgender", Gender);
            PlayerPrefs.SetString("FBlocale", Locale);
            PlayerPrefs.SetString("FBemail", Email);
            PlayerPrefs.SetString("FBbirthday", Birthday);
            PlayerPrefs.Save();
        }

        public void DeletePlayerPref()
        {
            PlayerPrefs.DeleteKey("FBname");
            PlayerPrefs.DeleteKey("FBgender");
            PlayerPrefs.DeleteKey("FBlocale");
            PlayerPrefs.DeleteKey("FBemail");
            PlayerPrefs.DeleteKey("FBbirthday");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Missing PlayerPrefs keys fall back to empty strings, so loading after DeletePlayerPref
        /// yields a blank profile.
        /// </summary>
        public void LoadFromPlayerPref()
        {
            Name = PlayerPrefs.GetString("FBname", string.Empty);
            Gender = PlayerPrefs.GetString("FBgender", string.Empty);
            Locale = PlayerPrefs.GetString("FBlocale", string.Empty);
            Email = PlayerPrefs.GetString("FBemail", string.Empty);
            Birthday = PlayerPrefs.GetString("FBbirthday", string.Empty);
        }

        /// <summary>
        /// Maps only the first five keys of GetKeys to the fields, and the last four keys are not
        /// written. Dictionary.Add throws on a duplicate key, so the key list must stay distinct.
        /// </summary>
        public Dictionary<string, string> GetDictionary()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            List<string> keys = GetKeys();

            data.Add(keys[0], Name);
            data.Add(keys[1], Gender);
            data.Add(keys[2], Locale);
            data.Add(keys[3], Email);
            data.Add(keys[4], Birthday);

            return data;
        }

        /// <summary>
        /// Returns null as soon as any of the nine keys from GetKeys is missing. Otherwise it fills
        /// a new instance from the first five records and leaves this instance unchanged.
        /// </summary>
        public FacebookUserInfo ConvertFromDictionary(Dictionary<string, UserDataRecord> data)
        {
            FacebookUserInfo info = new FacebookUserInfo();
            List<string> keys = GetKeys();

            foreach (string key in keys)
            {
                if (!data.ContainsKey(key))
                    return null;
            }

            info.Name = data[keys[0]].Value;
            info.Gender = data[keys[1]].Value;
            info.Locale = data[keys[2]].Value;
            info.Email = data[keys[3]].Value;
            info.Birthday = data[keys[4]].Value;

            return info;
        }


        /// <summary>
        /// Builds a new instance from JSON, such as the facebookData string stored by
        /// SaveFacebookData, and does not change this instance.
        /// </summary>
        public FacebookUserInfo ConvertFromJson(string jsonData)
        {
            var info = JsonUtility.FromJson<FacebookUserInfo>(jsonData);

            return info;
        }

        /// <summary>
        /// Builds a new list on every call, so callers such as DeleteFacebookData can append to it
        /// without affecting other callers.
        /// </summary>
        public List<string> GetKeys()
        {
            List<string> list = new List<string>()
            {
                "FB_Name",
                "FB_Gender",
                "FB_Locale",
                "FB_Email",
                "FB_Birthday",
                "FB_AgeRangeMax",
                "FB_AgeRangeMin",
                "FB_FirstName",
                "FB_LastName",
            };

            return list;
        }
    }
}
