/// <summary>
/// Abstract audio context identity that exposes a name and an integer ID.
/// </summary>
public abstract class AUDIO_CTX_INTERNAL {
	public abstract string GetName();
	public abstract int GetID();
}
