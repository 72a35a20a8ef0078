/*
 * Saves the token as JSON under the PlayerPrefs key "token". load copies the stored fields in only
 * when the saved expiry is still in the future, exists checks only that the key is present, and
 * delete removes the entry.
 */
using System;

namespace Jaltalia
{
    [Serializable]
    public class AccessToken{
        public string access_token; // アクセストークン。また、各種リクエストに必要なトークン
        public string uuid; // ユーザー固有のユニークなキー。主キー
        public string expired_at; // 2020-09-04T22:35:26+09:00のようなISO 8601形式。このトークンの有効期限。この日時を過ぎたものはアクセス不可。

        public void save(){
            string json = UnityEngine.JsonUtility.ToJson(this);
            UnityEngine.PlayerPrefs.SetString("token", json);
        }

        /// <summary>
        /// Returns false and leaves the fields unchanged when nothing is stored or the token has
        /// expired. DateTime.Parse throws if expired_at is null or malformed.
        /// </summary>
        public bool load(){
            if (UnityEngine.PlayerPrefs.HasKey("token"))
            {
                AccessToken data = UnityEngine.JsonUtility.FromJson<AccessToken>(
                    UnityEngine.PlayerPrefs.GetString("token"));
                
                // もし保存されているトークンの期限が切れていたら-> exit (サインインへ)
                DateTime a = DateTime.Parse(data.expired_at);
                // Parse converts the offset timestamp to local time, so comparing it with
                // DateTime.Now uses the same zone.
                DateTime now = DateTime.Now;
                if(a < now) return false;
                
                // 正常なトークンが見つかったらメンバに代入する
                access_token = data.access_token;
                uuid = data.uuid;
                expired_at = data.expired_at;
                return true;
            }
            return false;
        }

        // アクセストークンを読み込んでプロフィールが表示できるかを判定する
        // 返り値が真ならプロフィールを表示
        // 返り値が偽ならサインイン表示
        public bool exists(){
            if (UnityEngine.PlayerPrefs.HasKey("token"))
            {
                return true;
            }

            return false;
        }

        public void delete(){
            UnityEngine.PlayerPrefs.DeleteKey("token");
        }
    }
}
