/// <summary>
/// Derives from SoundListenerProxy and adds no members of its own.
/// </summary>
class SoundListener : SoundListenerProxy
{
}
