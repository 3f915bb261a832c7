// Stand-in for the Unity engine (not Unity): a placeholder while the stand-in is written.
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
	}
}
