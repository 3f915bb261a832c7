using UnityEngine;

/// <summary>
/// フレンド選択メニュー : マーキー表示タイプＢ.
/// </summary>
public class MenuFriend_FriendPanel_D : MenuFriend_FriendPanel
{
}
