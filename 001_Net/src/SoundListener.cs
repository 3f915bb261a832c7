/// <summary>
/// Concrete listener that adds no members; all its behaviour comes from SoundListenerProxy.
/// </summary>
class SoundListener : SoundListenerProxy {
}
