namespace Jaltalia
{
    public class Announce
    {
        public string announce_id; // お知らせID
        public string title; // お知らせのタイトル
        public string sender; // お知らせの送信者
        public string description; // お知らせ本文
        public string updated_at; // お知らせ最終編集日時
        public string released_at; // お知らせ発信日時
        public string closed_at; // お知らせ停止日時
        public bool check; // 確認
    }
}
