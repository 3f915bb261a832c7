	/// <summary>
	/// Abstract named sound group with a reference count starting at zero.
	/// </summary>
	public abstract class SoundSet
	{
		public abstract string GetSoundSetName();

		public SoundSet()
		{
			RefCound = 0;
		}

		public int RefCound { get; set; }
	}
