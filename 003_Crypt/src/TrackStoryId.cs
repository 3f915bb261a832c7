/*
 * Story tracking ids whose numbers are set explicitly, so reordering the members does not change
 * them.
 */
using UnityEngine;

public enum TrackStoryId
{
	PostInstall			= 130,
	PostCharaMake		= 140,
}
