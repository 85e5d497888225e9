/*
 * Stretches the scene's backdrop sprites to the tk2d camera's target resolution once at start. The
 * gradient and pattern cover the full width and height, the header gets only its width changed,
 * and an optional money bar is set 60 units narrower than the screen. Update does nothing, so
 * later resolution changes are not followed.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
	private int screenWidth;
	private int screenHeight;
	
	private tk2dBaseSprite gradient;
	private tk2dBaseSprite pattern;
	private tk2dBaseSprite header;
	private tk2dBaseSprite moneyBar;
	
	public void Start()
	{
		gradient = GameObject.Find("Background").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		pattern = GameObject.Find("Pattern").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		header = GameObject.Find("Header").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		// Not every scene has a MoneyBar, so it is looked up first; moneyBar stays null otherwise
		// and its resize below is skipped.
		if(GameObject.Find("MoneyBar")) moneyBar = GameObject.Find("MoneyBar").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		
		// Target resolution is truncated to int, e.g. a width of 640.7 becomes 640.
		screenWidth = (int)(((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x);
		screenHeight = (int)(((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.y);
		
		Vector3 gradientSize = gradient.visibleSize;
		gradientSize.x = screenWidth;
		gradientSize.y = screenHeight;
		gradient.visibleSize = gradientSize;
		
		Vector3 patternSize = pattern.visibleSize;
		patternSize.x = screenWidth;
		patternSize.y = screenHeight;
		pattern.visibleSize = patternSize;
		
		Vector3 headerSize = header.visibleSize;
		headerSize.x = screenWidth;
		header.visibleSize = headerSize;
		
		if(moneyBar)
		{
			Vector3 moneyBarSize = moneyBar.visibleSize;
			moneyBarSize.x = (float)screenWidth - 60;
			moneyBar.visibleSize = moneyBarSize;
		}
	}
	
	public void Update()
	{
		
	}
}
