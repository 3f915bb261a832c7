using UnityEngine;

/// <summary>
/// 自分のステータス表示.
/// </summary>
public class MenuFriend_FriendPanel_A : MenuFriend_FriendPanel
{
}
