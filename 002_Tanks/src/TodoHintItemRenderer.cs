/*
 * Shows one reward entry of a hint row: the bonus image plus a level marker, where the level sets
 * the background opacity and whether an arrow badge is shown, flipped and tinted.
 */
using Tanks;
using UnityEngine;

public class TodoHintItemRenderer : MonoBehaviour
{
	private const int NONE = 0;

	private const int LOWER = 1;

	private const int NORMAL = 2;

	private const int HIGHER = 3;

	private const int HIGH = 4;

	public UISprite arrowIcon;

	public UISprite itemIcon;

	public UISprite itemBg;

	public UISprite arrowBg;

	public void SetData(Bonus bonus)
	{
		itemIcon.spriteName = Bonus.GetBonusImage(bonus.type);
		// Level 0 dims the background to 0.2 alpha and hides the arrow, level 2 also hides it, and
		// levels 1, 3 and 4 show it with only level 1 flipped vertically; any other value changes
		// nothing but the icon.
		switch (bonus.lvl)
		{
		case NONE:
			itemBg.alpha = 0.2f;
			arrowBg.gameObject.SetActive(false);
			break;
		case LOWER:
			itemBg.alpha = 1f;
			arrowBg.gameObject.SetActive(true);
			arrowIcon.flip = UIBasicSprite.Flip.Vertically;
			arrowIcon.color = new Color32(byte.MaxValue, 43, 31, byte.MaxValue);
			break;
		case NORMAL:
			itemBg.alpha = 1f;
			arrowBg.gameObject.SetActive(false);
			arrowIcon.flip = UIBasicSprite.Flip.Nothing;
			break;
		case HIGHER:
			itemBg.alpha = 1f;
			arrowBg.gameObject.SetActive(true);
			arrowIcon.flip = UIBasicSprite.Flip.Nothing;
			arrowIcon.color = new Color32(176, 250, 249, byte.MaxValue);
			break;
		case HIGH:
			itemBg.alpha = 1f;
			arrowBg.gameObject.SetActive(true);
			arrowIcon.flip = UIBasicSprite.Flip.Nothing;
			arrowIcon.color = new Color32(byte.MaxValue, 182, 74, byte.MaxValue);
			break;
		}
	}
}
