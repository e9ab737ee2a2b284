/*
 * Asset holding an icon, title, linked text sections and a loadedLayout flag.
 */
using System;
using UnityEditor;
using UnityEngine;

public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;

	[Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
}
