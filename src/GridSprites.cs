/*
 * Holds the sprite layers and extra objects that belong to one grid cell: base, ice, flash and
 * other layers, plus the big-grid transform, portals, transporter and fruit exit. DestoryLayers
 * destroys the GameObject behind each reference that is still set and clears that field. Fields
 * are public and filled elsewhere, so any subset may be null when it is called.
 */
using System;
using UnityEngine;

public class GridSprites
{
	public UISprite layer0;

	public UISprite layerIce;

	public UISprite layerFlash;

	public UISprite layer1;

	public Transform bigGrid;

	public UISprite layer4;

	public UISprite layerTranspoter;

	public GameObject portal;

	public GameObject portal2;

	public GameObject transporter;

	public GameObject fruitExit;

	/// <summary>
	/// Each field is null-checked and then cleared, so a second call or a call on a partly filled
	/// cell skips the entries already removed.
	/// </summary>
	public void DestoryLayers()
	{
		if (this.layer0 != null)
		{
			UnityEngine.Object.Destroy(this.layer0.gameObject);
			this.layer0 = null;
		}
		if (this.layerIce != null)
		{
			UnityEngine.Object.Destroy(this.layerIce.gameObject);
			this.layerIce = null;
		}
		if (this.layer1 != null)
		{
			UnityEngine.Object.Destroy(this.layer1.gameObject);
			this.layer1 = null;
		}
		if (this.bigGrid != null)
		{
			UnityEngine.Object.Destroy(this.bigGrid.gameObject);
			this.bigGrid = null;
		}
		if (this.layer4 != null)
		{
			UnityEngine.Object.Destroy(this.layer4.gameObject);
			this.layer4 = null;
		}
		if (this.layerFlash != null)
		{
			UnityEngine.Object.Destroy(this.layerFlash.gameObject);
			this.layerFlash = null;
		}
		if (this.portal != null)
		{
			// For GameObject fields, .gameObject returns the same object, so the object itself is
			// destroyed.
			UnityEngine.Object.Destroy(this.portal.gameObject);
			this.portal = null;
		}
		if (this.portal2 != null)
		{
			UnityEngine.Object.Destroy(this.portal2.gameObject);
			this.portal2 = null;
		}
		if (this.layerTranspoter != null)
		{
			UnityEngine.Object.Destroy(this.layerTranspoter.gameObject);
			this.layerTranspoter = null;
		}
		if (this.transporter != null)
		{
			UnityEngine.Object.Destroy(this.transporter.gameObject);
			this.transporter = null;
		}
		if (this.fruitExit != null)
		{
			UnityEngine.Object.Destroy(this.fruitExit.gameObject);
			this.fruitExit = null;
		}
	}
}
