using UnityEngine;

/// <summary>
/// フレンド選択メニュー : マーキー表示タイプA.
/// </summary>
public class MenuFriend_FriendPanel_C : MenuFriend_FriendPanel
{
}
