using UnityEngine;

/// <summary>
/// フレンド選択メニュー : 申請を受けた人表示用.
/// </summary>
public class MenuFriend_FriendPanel_B : MenuFriend_FriendPanel
{
}
