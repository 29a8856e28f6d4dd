/*
 * Parses and slices URL strings: two query-string splitters build key/value dictionaries, one
 * extracts the part after the host, and one opens a URL in an Android web view. The methods share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static class URLUtils
{
	/// <summary>
	/// Turns a HTTP request string into a dictionary of key <-> value values
	/// </summary>
	/// <returns>The string to dictionary.</returns>
	/// <param name="requestString">Request string.</param>
	public static IDictionary<string, string> RequestStringToDictionary(string requestString)
	{
		// IndexOf returns -1 when there is no '?', so adding one gives 0 and the whole string is
		// treated as arguments; for "a?x=1" it gives 2.
		int indexOfQuerySymbol = requestString.IndexOf('?') + 1;
		string argsOnly = requestString.Substring(indexOfQuerySymbol, requestString.Length - indexOfQuerySymbol);
		string[] stringArray = argsOnly.Split(new[] { '&' });
		// ToDictionary throws on a repeated key, unlike SplitQueryString; a pair without '=' maps
		// to an empty value, and a trailing '&' yields an empty key.
		var dict = stringArray
			.Select(str => str.Split(new[] { '=' }))
			.ToDictionary(kvp => kvp.Length > 0 ? kvp[0] : string.Empty, kvp => kvp.Length > 1 ? kvp[1] : string.Empty);
		return dict;
	}

	public static string GetRelativeURI(string uri)
	{
		if (!uri.StartsWith("http://") && !uri.StartsWith("https://")) throw new InvalidOperationException(string.Format("Trying to get relative URI from {0} but it doesn't begin with http://", uri));
		int index = 0;
		int slashCount = 0;
		for (; index < uri.Length; index++)
		{
			if (uri[index] == '/')
				slashCount++;

			if (slashCount == 3)
				break;
		}

		if (slashCount != 3) throw new InvalidOperationException(string.Format("Trying to get relative URI from {0} but it does not contain enough slashes", uri));

		return uri.Substring(index);
	}

	public static void OpenURL(string url)
	{
		EtceteraAndroid.showWebView(url);
	}
	
	public static Dictionary<string, string> SplitQueryString(string url)
	{
		Uri validURL = new Uri(url);
		var returnDict = new Dictionary<string, string>();

		string queryString = validURL.Query;
		if (string.IsNullOrEmpty(queryString))
			return returnDict;

		if (queryString == "?")
			return returnDict;

		queryString = queryString.Substring(1);
		string[] arrVariables = queryString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string pair in arrVariables)
		{
			string[] keyValue = pair.Split(new char[] { '=' });
			// A pair with no '=' has one element and maps to an empty value; a repeated key keeps its
			// last value.
			returnDict[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
		}

		return returnDict;
	}
}
