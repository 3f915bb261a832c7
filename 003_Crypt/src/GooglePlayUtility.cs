/*
 * Exposes sign-in state and achievement operations as static members, with achievements identified
 * by the Achievement enum. Two in-progress flags, one for authenticating and one for unlocking,
 * feed IsBusy, and the single-argument unlock forwards to the overload that takes a completion
 * callback.
 */
using UnityEngine;

public class GooglePlayUtility {
  
    //-------------------------------------
    // CONST
	public enum Achievement {
		CLEAR_CHAPTER_1,
		CLEAR_CHAPTER_2,
		CLEAR_CHAPTER_3,
		SUBJUGATE_BOSS_10,
		WIN_BATTLE_100,
		SUCESS_CRAFT_20,
		CLEAR_QUEST_50,
		FIRST_JOB_CHANGE,
		CLEAR_DUNGEON_150,
		WIN_TURTLERACE_10,
        //--
        __NUM,
    }

    //-------------------------------------
    // STATIC
    private static bool m_authenticating = false;
    public static bool IsAuthenticating
    {
        get { return m_authenticating; }
    }
    private static bool m_unlocking = false;
    public static bool IsUnlocking
    {
        get { return m_unlocking; }
    }
    public static bool IsAuthenticated
    {
        get
        {
            return false;
        }
    }
    
    public static bool IsBusy
    {
        get
        {
            // True while either flag is set, and false only when neither operation is pending.
            return IsAuthenticating || IsUnlocking;
        }
    }


    //-------------------------------------
    // STATIC method
    public static void Initialize()
    {
    }


    public static void Authenticate()
    {
    }

    public static void SignOut()
    {
    }
    public static bool IsUnlockedAchievement(Achievement _type)
	{
		return false;
    }
    public static void UnlockAchievement(Achievement _type)
	{
        // Passes a callback that ignores the result, so the overload below always receives a
        // non-null delegate from this path.
        UnlockAchievement(_type, (bool success) => { });
    }

    public static void UnlockAchievement(Achievement _type, System.Action<bool> _callback)
	{
    }
    
    // 実績を開く
    public static void ShowAchievements()
    {
    }

    private static System.Action<bool> m_unlock_callback;
    private static System.Action<bool> m_authenticate_callback;
}
