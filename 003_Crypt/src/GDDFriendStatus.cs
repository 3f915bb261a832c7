/// <summary>
/// Holds a not-received flag and a new-application count in Crypt wrappers. HasNewCheck is true
/// when either one is set, but only while MenuBug enables the Frined menu button.
/// </summary>
public class GDDFriendStatus
{
	Crypt.cbool m_HasNotReceive = new Crypt.cbool(false);
	Crypt.cuint m_has_new_friend_apply = new Crypt.cuint(0);

	public bool HasNotReceive
	{
		get { return this.m_HasNotReceive.Value; }
		set { this.m_HasNotReceive.Value = value; }
	}

	public uint HasNewFriendApplyNum
	{
		get { return this.m_has_new_friend_apply.Value; }
		set { this.m_has_new_friend_apply.Value = value; }
	}
	
	public bool HasNewCheck
	{
		get
		{
			return (HasNotReceive || (HasNewFriendApplyNum>0)) && MenuBug.IsEnableButtonFlag(MenuBug.MenuButtonType.Frined);
		}
	}
}
