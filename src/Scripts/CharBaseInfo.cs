using UnityEngine;

// What CharInfo and SupporterInfo share: a card of a character (RewardItemRec.charBaseInfo holds either).
public class CharBaseInfo : MonoBehaviour
{
	public int charInfoId;
	public int charUniqueNameId;
	public int kingdomNameId;
	public int defaultQuality;
	public int maxQuality;
	public int rare;
	public int hideAssetRule;
	public ResourcesLoadedInlineTexture2D headIconRef = new ResourcesLoadedInlineTexture2D();
	public Texture2D nameVGraph;
	public Texture2D cardGraphic;

	public Texture2D headIcon
	{
		get { return headIconRef.getResLoaded(); }
	}

	public int MaxQuality
	{
		get { return maxQuality; }
	}
}
