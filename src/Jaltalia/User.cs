/*
 * Serializable user profile that stores itself as JSON in PlayerPrefs under the key "user". save
 * overwrites that entry, and load copies fields from the stored copy onto this instance and
 * reports whether an entry existed.
 */
using System;
using UnityEngine;

namespace Jaltalia
{
    [Serializable]
    public class User
    {

        public string name;
        public string name_kana;
        public string school;
        public int grade;
        public bool provisional;
        public string classroom;
        public bool drill_planet_enabled;

        public void save()
        {
            string json = JsonUtility.ToJson(this);
            PlayerPrefs.SetString("user", json);
        }

        /// <summary>
        /// Returns false and leaves every field untouched when no "user" key exists.
        /// </summary>
        public bool load()
        {
            if (PlayerPrefs.HasKey("user"))
            {
                string json = PlayerPrefs.GetString("user");
                User u = JsonUtility.FromJson<User>(json);
                this.name = u.name;
                this.name_kana = u.name_kana;
                this.school = u.school;
                this.grade = u.grade;
                this.classroom = u.classroom;
                this.provisional = u.provisional;

                return true;
            }
            return false;
        }
    }
}
