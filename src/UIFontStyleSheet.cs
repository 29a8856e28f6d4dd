/*
 * A style sheet asset holds named font styles, and a self-instantiating singleton merges every
 * sheet loaded from the StyleSheets resources folder into one dictionary keyed by name. The
 * constructor loads the sheets, which are then cached. StyleSheetChanged rebuilds the dictionary
 * from the cached assets and passes each style of the changed sheet to each UILabel found in the
 * scene.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFontStyleSheet : ScriptableObject, IEnumerable
{
	[System.Serializable]
	public class UIFontStyle
	{
		public string _Name;
		public UIFont _Font;
		public float _Size;
		public bool _ConvertToUpperCase;
	}

	public List<UIFontStyle> _Styles = new List<UIFontStyle>();

	public IEnumerator GetEnumerator ()
	{
		return _Styles.GetEnumerator();
	}
}

public class UIFontStyleSheetManager : SelfInstantiatingSingleton<UIFontStyleSheetManager>, ISelfInstantiatingSingleton
{
    private Dictionary<string, UIFontStyleSheet.UIFontStyle> _styles;
    
    private Object[] loadedStyleSheets;

	public UIFontStyleSheetManager ()
	{
		LoadStyleSheets();
	}

	public void OnAwake () {}
	public void OnDestroy ()
	{
		_styles.Clear();
		loadedStyleSheets = null;
	}

	public void LoadStyleSheets()
	{	
		if(loadedStyleSheets == null)
		{
            loadedStyleSheets = Resources.LoadAll("StyleSheets");
		}
		
        // Cast throws if any loaded asset is not a UIFontStyleSheet. Add throws on a style name
        // repeated within one sheet or across sheets.
        UIFontStyleSheet[] formattedStyleSheets = loadedStyleSheets.Cast<UIFontStyleSheet>().ToArray();
        _styles = new Dictionary<string, UIFontStyleSheet.UIFontStyle>(formattedStyleSheets.Length);
        foreach(UIFontStyleSheet styleSheet in formattedStyleSheets)
        {
            styleSheet._Styles.ForEach( (style) => {
               this._styles.Add(style._Name, style); 
            });
        }
	}

	public void StyleSheetChanged (UIFontStyleSheet sheet)
	{
		LoadStyleSheets();
		
		var labels = (UILabel[])Object.FindObjectsOfType( typeof(UILabel) );
		foreach(var label in labels)
		{
			foreach(UIFontStyleSheet.UIFontStyle style in sheet)
			{
				label.StyleChanged(style);
			}
		}
	}
	
	public IEnumerable<string> GetStyleNames()
	{
        return _styles.Keys.ToArray();
	}
	
	/// <summary>
	/// Returns null for an unknown name instead of throwing.
	/// </summary>
	public UIFontStyleSheet.UIFontStyle GetStyle(string name)
	{
        UIFontStyleSheet.UIFontStyle result;
        _styles.TryGetValue(name, out result);
        return result;
	}
}
